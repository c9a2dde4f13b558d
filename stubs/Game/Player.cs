// Stand-in for the game's wizard: GameplayPlayer, its identity, motor, health and stats, the damage
// info its spells send, and the FireVisualizer that shows it burning.
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.VFX;

public class GameplayPlayer : NetworkBehaviour
{
    public PlayerHealthContainer HealthContainer => GetComponent<PlayerHealthContainer>();
}

public class GameplayPlayerIdentity : NetworkBehaviour
{
    public PlayerStats stats;
}

// Moves nothing by itself here: a ghost is a wizard that is down.
public class PlayerMotor : NetworkBehaviour
{
    public bool isGhost;
}

public class HealthContainer : NetworkBehaviour
{
    public float maxHealth = 100f;
    public float MaxHealth { get; set; } = 100f;
    public float CurrentHealth { get; set; } = 100f;

    internal void Lower(float amount) => CurrentHealth = Mathf.Max(0f, CurrentHealth - Mathf.Max(0f, amount));
}

public class PlayerHealthContainer : HealthContainer
{
    private static readonly IntPtr NativeMethodInfoPtr_TakeDamage_Public_Void_Single_0 = Il2CppInterop.Runtime.Runtime.StandInNative.MethodInfo(96);
    private static readonly IntPtr NativeMethodInfoPtr_RemoveHealthOnOwner_Public_Void_Single_0 = Il2CppInterop.Runtime.Runtime.StandInNative.MethodInfo(80);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(float damage)
    {
        if (CurrentHealth > 0f) RemoveHealthOnOwner(damage);
    }

    // A wizard at 0 HP turns into a ghost.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveHealthOnOwner(float amount)
    {
        Lower(amount);
        if (CurrentHealth <= 0f && GetComponent<PlayerMotor>() is { } motor) motor.isGhost = true;
    }
}

public enum StatCalculationType { Add, Multiply }

public class PlayerStat : Il2CppSystem.Object
{
    public PlayerStat(StatType type, StatCalculationType calculation, float baseValue) =>
        (StatType, StatCalculationType, BaseValue) = (type, calculation, baseValue);

    public StatType StatType { get; }
    public StatCalculationType StatCalculationType { get; }
    public float BaseValue { get; }
    public Il2CppSystem.Collections.Generic.List<float> modifiers = new();

    public float GetSumOfModifiers() { float s = 0f; foreach (var m in modifiers) s += m; return s; }
    // Multiply stats are percentages: 50 = +50%.
    public float GetValue() => BaseValue + GetSumOfModifiers();
}

// Interop wraps the game's stats interface as a class made from the object's pointer.
public class IPlayerStats : Il2CppSystem.Object
{
    public IPlayerStats(IntPtr pointer) : base(pointer) { }
}

public class PlayerStats : NetworkBehaviour
{
    public Il2CppSystem.Collections.Generic.List<PlayerStat> stats = new();
    public Il2CppSystem.Collections.Generic.List<SpellType> equippedSpells = new();

    public Il2CppSystem.Collections.Generic.List<PlayerStat> GetPlayerStats() => stats;
    public Il2CppSystem.Collections.Generic.List<SpellType> GetEquippedSpells() => equippedSpells;

    public PlayerStat Get(StatType type)
    {
        foreach (var s in stats) if (s.StatType == type) return s;
        return null;
    }

    public void AddModifier(StatType type, float value)
    {
        var s = Get(type);
        if (s == null) stats.Add(s = new PlayerStat(type, StatCalculationType.Add, 0f));
        s.modifiers.Add(value);
    }
}

public class PlayerSpellDamageInfo : Il2CppSystem.Object
{
    // Who cast it, which spell and (for crits) the caster's stats: nothing here reads them.
    public PlayerSpellDamageInfo(ulong ownerClientId, SpellType spellType) { }
    public PlayerSpellDamageInfo(ulong ownerClientId, SpellType spellType, IPlayerStats stats) { }

    public float Damage { get; set; }
    public ElementType Element { get; set; }
}

public enum FireTheme { Fire, FireDouble }

// The fire a burning wizard wears: PlayEffect lights its effect object, StopEffect puts it out.
public class FireVisualizer : MonoBehaviour
{
    public GameObject effect;
    public bool burning;

    public void PlayEffect(FireTheme fireTheme)
    {
        burning = true;
        if (effect != null) effect.SetActive(true);
    }

    public void StopEffect() => burning = false;
}

namespace UnityEngine.VFX
{
    // Stand-in for the engine's VFX Graph component: the mod finds the fire's effect object by it.
    public class VisualEffect : Behaviour { }
}
