// Stand-in for the game's level-up shop: StoreManager (open, draw, choose, close), its item
// database and inventory generator, the store items (character improvement cards) and rarities.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using StoreList = Il2CppSystem.Collections.Generic.List<StoreItem>;

public enum RarityType { Common, Rare, Epic, Legendary }

public enum StoreType { LevelUp }

public class StoreItem : Il2CppSystem.Object
{
    public string TitleEntry { get; protected set; }
    public string DescriptionEntry { get; protected set; }
}

public class ImprovementItem : StoreItem
{
    public StatType _Stat_k__BackingField;
    public StatType Stat => _Stat_k__BackingField;
    public float Value { get; protected set; }
    public RarityType Rarity { get; protected set; }
}

public class CharacterImprovementItem : ImprovementItem
{
    public CharacterImprovementItem(string titleEntry, string descriptionEntry, StatType stat, float value, RarityType rarity, Sprite icon, float statLimitForOffer)
    {
        (TitleEntry, DescriptionEntry, _Stat_k__BackingField, Value, Rarity, Icon) = (titleEntry, descriptionEntry, stat, value, rarity, icon);
        this.statLimitForOffer = statLimitForOffer;
    }

    public Sprite Icon { get; }
    // Offered only while the wizard's stat is below this.
    public float statLimitForOffer;

    public bool IsEquivalentIgnoringRarity(CharacterImprovementItem other) => other != null && other.Stat == Stat;
}

public static class CharacterImprovementBanRule
{
    // One offer never shows the same card twice.
    public static bool IsSame(CharacterImprovementItem a, CharacterImprovementItem b) =>
        a != null && b != null && a.Stat == b.Stat && a.TitleEntry == b.TitleEntry;
}

public class StoreItemDatabase : ScriptableObject
{
    public StoreList items = new();
}

public class IsStatApplicableChecker : Il2CppSystem.Object
{
    public Il2CppSystem.Collections.Generic.List<StatType> nonSpellStats = new();
}

public class StoreInventoryGeneratorFactory : Il2CppSystem.Object
{
    public ScriptableObject storeItemDatabase;
    public Il2CppSystem.Object isStatApplicableChecker;
}

public class StoreManager : NetworkSingleton<StoreManager>
{
    public const string TextTable = "StoreItems";

    private static readonly IntPtr NativeMethodInfoPtr_OpenShop_Public_Void_StoreType_0 = Il2CppInterop.Runtime.Runtime.StandInNative.MethodInfo(192);
    private static readonly IntPtr NativeMethodInfoPtr_GenerateItems_Private_Void_0 = Il2CppInterop.Runtime.Runtime.StandInNative.MethodInfo(256);
    private static readonly IntPtr NativeMethodInfoPtr_IsApplicable_Private_Boolean_StoreItem_0 = Il2CppInterop.Runtime.Runtime.StandInNative.MethodInfo(8);
    private static readonly IntPtr NativeMethodInfoPtr_RefreshShopPanel_Private_Void_0 = Il2CppInterop.Runtime.Runtime.StandInNative.MethodInfo(160);
    private static readonly IntPtr NativeMethodInfoPtr_ChooseShopItem_Public_Void_StoreItem_0 = Il2CppInterop.Runtime.Runtime.StandInNative.MethodInfo(128);
    private static readonly IntPtr NativeMethodInfoPtr_CloseShop_Public_Void_0 = Il2CppInterop.Runtime.Runtime.StandInNative.MethodInfo(96);

    public Il2CppSystem.Object storeInventoryGeneratorFactory;
    public StoreList itemsCurrentlyInStore = new();
    public StoreType CurrentStoreType { get; private set; }
    public GameObject shopPanel;
    public TextMeshProUGUI[] cardTitles = Array.Empty<TextMeshProUGUI>();
    private readonly System.Random _random = new(1);

    public bool IsShopPanelActive => shopPanel != null && shopPanel.activeSelf;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenShop(StoreType type)
    {
        CurrentStoreType = type;
        GenerateItems();
        if (shopPanel != null) shopPanel.SetActive(true);
        RefreshShopPanel();
    }

    // Draws one card per slot from the database; every copy of a card is one more chance.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GenerateItems()
    {
        itemsCurrentlyInStore.Clear();
        var db = Factory()?.storeItemDatabase?.TryCast<StoreItemDatabase>();
        if (db == null) return;
        var pool = new List<StoreItem>();
        foreach (var item in db.items) if (IsApplicable(item)) pool.Add(item);
        while (itemsCurrentlyInStore.Count < Math.Max(1, cardTitles.Length) && pool.Count > 0)
        {
            var pick = pool[_random.Next(pool.Count)];
            itemsCurrentlyInStore.Add(pick);
            pool.RemoveAll(o => o == pick || CharacterImprovementBanRule.IsSame(o.TryCast<CharacterImprovementItem>(), pick.TryCast<CharacterImprovementItem>()));
        }
    }

    // A character card is offered when the shop knows its stat and the wizard is below its limit.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsApplicable(StoreItem item)
    {
        var card = item?.TryCast<CharacterImprovementItem>();
        if (card == null) return item != null;
        var checker = Factory()?.isStatApplicableChecker?.TryCast<IsStatApplicableChecker>();
        return checker != null && checker.nonSpellStats.Contains(card.Stat) && (LocalStats()?.Get(card.Stat)?.GetValue() ?? 0f) < card.statLimitForOffer;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RefreshShopPanel()
    {
        for (var i = 0; i < cardTitles.Length; i++)
        {
            var item = i < itemsCurrentlyInStore.Count ? itemsCurrentlyInStore[i] : null;
            cardTitles[i].gameObject.SetActive(item != null);
            if (item != null) cardTitles[i].text = LocalizationSettings.StringDatabase.GetLocalizedString(TextTable, item.TitleEntry);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChooseShopItem(StoreItem item)
    {
        var improvement = item?.TryCast<ImprovementItem>();
        if (improvement != null) LocalStats()?.AddModifier(improvement.Stat, improvement.Value);
        CloseShop();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseShop()
    {
        itemsCurrentlyInStore.Clear();
        if (shopPanel != null) shopPanel.SetActive(false);
    }

    private StoreInventoryGeneratorFactory Factory() => storeInventoryGeneratorFactory?.TryCast<StoreInventoryGeneratorFactory>();

    private static PlayerStats LocalStats()
    {
        foreach (var id in FindObjectsOfType<GameplayPlayerIdentity>())
            if (id.IsOwner) return id.stats;
        return null;
    }
}
