// Stand-in for the game's combat side: enemies with their health and hitboxes, the spell, stat and
// element enums, and the balance objects (spell configurations, fire burn, lava, meteors).
using Unity.Netcode;
using UnityEngine;

public enum StatType
{
    // Spell stats
    DAMAGE, ELEMENT_SIZE,
    // Character stats
    Damage, Range, FireRate, LifeTime, DamageTickRate, Size, MovementSpeed, Speed, MaxHealth, Luck, XPGain,
    PickupRadius, CriticalChance, CriticalDamage, Armor, Dodge, HealthRegeneration, Gold, GoldGain, DropChance,
    HealOnDodge, HealOnLevelUp, XPGainOnDamageTaken, HealthPercentageOnRevive,
}

public enum SpellType { MAGIC_MISSILE, FIRE_TRAIL }

public enum ElementType { Fire }

public class Enemy : NetworkBehaviour
{
    public static Il2CppSystem.Collections.Generic.List<Enemy> AllEnemies { get; } = new();

    public Hitbox hitbox;

    private void Awake() => AllEnemies.Add(this);
    private void OnDestroy() => AllEnemies.Remove(this);
}

public class EnemyHealthContainer : HealthContainer
{
    public bool IsBoss { get; }
}

// Takes hits for an enemy: a hit lowers its health by the damage sent.
public class Hitbox : MonoBehaviour
{
    public HealthContainer HealthContainer { get; set; }
    public Il2CppSystem.Collections.Generic.List<Collider> colliders = new();

    public void Hit(PlayerSpellDamageInfo info)
    {
        if (HealthContainer != null) HealthContainer.Lower(info.Damage);
    }
}

public class SpellStat : Il2CppSystem.Object
{
    public SpellStat(StatType stat, float value) => (Stat, Value) = (stat, value);
    public StatType Stat { get; }
    public float Value { get; }
}

public class SpellConfiguration : ScriptableObject
{
    public SpellType SpellType { get; set; }
    public Il2CppSystem.Collections.Generic.List<SpellStat> Stats { get; } = new();
}

public class FireEffectConfiguration : Il2CppSystem.Object
{
    public int NumberOfBurns { get; set; } = 3;
    public float SecondsBetweenBurns { get; } = 0.5f;
    public float BurnDamageFactor { get; set; } = 0.2f;
}

public class ElementEffectConfiguration : ScriptableObject
{
    public FireEffectConfiguration FireEffectConfiguration { get; } = new();
    public FireEffectConfiguration FireDoubleEffectConfiguration { get; } = new() { NumberOfBurns = 5, BurnDamageFactor = 0.3f };
}

public class LavaZoneConfiguration : ScriptableObject
{
    public float TimeBetweenTicks { get; } = 0.5f;
    public float BaseDamageForEnemy { get; } = 4f;
    public float BaseDamageForPlayer { get; } = 2f;

    // Lava burns hotter the longer an enemy stands in it: +10% a tick.
    public float GetEnemyDamageForEnemy(int tick) => BaseDamageForEnemy * (1f + 0.1f * Mathf.Max(0, tick - 1));
}

public class MeteorDamageArea : MonoBehaviour
{
    public int numberOfDamageTicks = 3;
    public float secondsBetweenDamageTicks = 0.25f;
    public float damageRadius = 2f;
    public float damageRadiusMultiplier = 1f;
    public float damageDivider = 3f;
}
