using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using SpellBrigadeDash.Core;
using UnityEngine;
using UnityEngine.Localization.Tables;

namespace SpellBrigadeDash.Game
{
    /// <summary>
    /// The shop side of the dash progression. Every dash card we have unlocked is offered in
    /// the game's own between-trial shop as one stat upgrade, as many copies as its weight,
    /// priced by the game's own reward pipeline. Our templates carry a rest stat and wear
    /// their shop stat while the shop is open or a card is being chosen.
    /// </summary>
    internal static class CardBridge
    {
        private const string KeyPrefix = "SBD_Card_";
        private const float SyncInterval = 0.5f;
        private const float TextCheckInterval = 10f;

        /// <summary>True while the templates carry their shop stats.</summary>
        private static bool _carryingShopStat;

        public static string Status { get; private set; } = "waiting for a run";
        public static List<string> Log { get; } = new();

        /// <summary>Invoked once when the player picks one of our cards in the shop.</summary>
        public static Action<DashCardId> Picked { get; set; }

        /// <summary>True while a shop database holds at least one of our cards.</summary>
        public static bool IsActive => _db != null && OurItems.Count > 0;

        /// <summary>Our shop card template → the dash card it represents.</summary>
        private static readonly Dictionary<nint, DashCardId> OurItems = new();

        /// <summary>Our templates, kept to swap their stats and to take them out of the list again.</summary>
        private static readonly List<CharacterImprovementItem> OurList = new();

        private static StoreManager _liveManager;

        private static StoreItemDatabase _db;
        private static nint _dbList;
        private static string _signature = "";
        private static float _nextSync, _nextTextCheck;

        private static bool _realItemsLogged;

        private static bool _shopWasOpen, _hookInstalled;

        private static UnityEngine.Sprite _icon;

        private static string _textTable;

        private static void Note(string msg)
        {
            Log.Add($"{DateTime.Now:HH:mm:ss} {msg}");
            if (Log.Count > 60) Log.RemoveAt(0);
            ModLog.Info(msg);
        }

        /// <summary>
        /// The shop sync, every <see cref="SyncInterval"/>: finds the shop's item database, prepares a
        /// new one once, keeps our templates in its list in step with the cards on offer, re-checks
        /// the texts now and then and follows the shop panel.
        /// </summary>
        public static void Update(IReadOnlyList<DashCardDef> cards, DashProgress progress, float now)
        {
            if (!ModConfig.ShopCards.Value || now < _nextSync) return;
            _nextSync = now + SyncInterval;
            try
            {
                var manager = FindStoreManager();
                var db = manager != null ? FindDatabase(manager) : null;
                var list = db?.items;
                if (list == null)
                {
                    if (_db != null) Forget("the shop's item database went away");
                    return;
                }
                if (_db == null || _db.Pointer != db.Pointer || _liveManager == null || _liveManager.Pointer != manager.Pointer)
                {
                    // A new database or manager (a new run): its stats, texts and the discovery logs, once.
                    _db = db;
                    _liveManager = manager;
                    MakeStatApplicable(manager);
                    EnsureTexts(cards, list);
                    _nextTextCheck = now + TextCheckInterval;
                    if (!_realItemsLogged && ModConfig.DiscoveryEnabled.Value) ProbeEquivalence(list);
                    LogRealItems(list);
                }
                // The list itself, or its length (the game added or took items), or the cards on offer changed.
                var wanted = DashCards.Available(cards, progress).ToList();
                var ids = string.Join(",", wanted.Select(c => c.Id));
                if (list.Pointer != _dbList || _signature != $"{list.Count}|{ids}")
                {
                    Rebuild(list, wanted);
                    _dbList = list.Pointer;
                    _signature = $"{list.Count}|{ids}";
                }
                if (now >= _nextTextCheck)
                {
                    // A language change loads new string tables without our entries.
                    _nextTextCheck = now + TextCheckInterval;
                    EnsureTexts(cards, list);
                }
                WatchShop(manager);
            }
            catch (Exception e) { ModLog.ErrorThrottled("CardBridge.Update", e, now, 10f); }
        }

        /// <summary>
        /// Hooks the shop's pick method with a prefix: <c>StoreManager.ChooseShopItem</c>, or
        /// <c>ChooseCharacterImprovement</c> when the first can't be patched.
        /// </summary>
        public static void InstallPickHook()
        {
            if (_hookInstalled || ModConfig.SafeMode.Value || !ModConfig.ShopCards.Value) return;
            _hookInstalled = true;
            var prefix = new HarmonyMethod(typeof(CardBridge).GetMethod(nameof(ChooseShopItemPrefix), BindingFlags.Static | BindingFlags.NonPublic));
            foreach (var name in new[] { "ChooseShopItem", "ChooseCharacterImprovement" })
            {
                var m = typeof(StoreManager).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 1);
                if (m == null) continue;
                var label = $"StoreManager.{name}({m.GetParameters()[0].ParameterType.Name})";
                if (!NativeCode.CanPatch(m, label, out var why))
                {
                    Note("Pick hook: not patching " + label + ": " + why);
                    continue;
                }
                try
                {
                    ModLog.Step($"card pick patch: {label} ({why})");
                    Plugin.Harmony.Patch(m, prefix);
                    ModLog.Step("card pick patch ok");
                    Note($"Pick hook installed on {label} ({why}).");
                    return;
                }
                catch (Exception e) { Note("Pick hook: patching " + label + " failed: " + e.Message); }
            }
            Status = "no pick hook: dash cards can show up but picking them does nothing";
            ModLog.Warn("Dash cards: " + Status);
        }

        /// <summary>
        /// Runs before the game executes the chosen shop item: our templates wear their shop
        /// stats, and if the item is one of ours, <see cref="Picked"/> is raised.
        /// </summary>
        private static void ChooseShopItemPrefix(StoreItem __0)
        {
            try
            {
                SetCarrier(true, "card chosen");
                if (__0 == null || !OurItems.TryGetValue(__0.Pointer, out var card)) return;
                Note($"Shop: you picked the dash card {card}.");
                Picked?.Invoke(card);
            }
            catch (Exception e) { ModLog.ErrorThrottled("CardBridge.Pick", e, Time.unscaledTime, 5f); }
        }

        private static StoreManager FindStoreManager()
        {
            // The singleton first; once it has failed, look the manager up by type, at most every 3s.
            if (!_instanceBroken)
                try { return NetworkSingleton<StoreManager>.Instance; }
                catch (Exception e)
                {
                    _instanceBroken = true;
                    ModLog.Warn("Dash cards: NetworkSingleton<StoreManager>.Instance failed (" + e.Message + "); looking the manager up by type instead.");
                }
            if (_manager != null) return _manager;
            var now = Time.unscaledTime;
            if (now < _nextManagerSearch) return null;
            _nextManagerSearch = now + 3f;
            var all = UnityEngine.Object.FindObjectsOfType(Il2CppInterop.Runtime.Il2CppType.Of<StoreManager>());
            _manager = all != null && all.Length > 0 ? all[0].TryCast<StoreManager>() : null;
            return _manager;
        }

        private static bool _instanceBroken;

        private static StoreManager _manager;
        private static float _nextManagerSearch;

        private static StoreItemDatabase FindDatabase(StoreManager manager)
        {
            var factory = manager.storeInventoryGeneratorFactory?.TryCast<StoreInventoryGeneratorFactory>();
            var db = factory?.storeItemDatabase?.TryCast<StoreItemDatabase>();
            if (db == null) ModLog.InfoOnce("store-db-missing", "Dash cards: the shop's item database isn't there yet.");
            return db;
        }

        /// <summary>Once per session, with discovery on: lists the game's own character cards.</summary>
        private static void LogRealItems(Il2CppSystem.Collections.Generic.List<StoreItem> list)
        {
            if (_realItemsLogged) return;
            _realItemsLogged = true;
            if (!ModConfig.DiscoveryEnabled.Value) return;
            var note = new System.Text.StringBuilder($"Dash cards: the game's shop has {list.Count} character card(s):");
            for (var i = 0; i < list.Count; i++)
            {
                var o = list[i]?.TryCast<CharacterImprovementItem>();
                if (o == null || OurItems.ContainsKey(o.Pointer)) continue;
                note.Append($"\n    {o.TitleEntry} | {o.DescriptionEntry} | {o.Stat} {o.Value:0.###} {o.Rarity} | limit {o.statLimitForOffer:0.##} | icon {(o.Icon != null ? o.Icon.name : "-")}");
            }
            Note(note.ToString());
        }

        /// <summary>Adds our rest stats to the game's non-spell stats so the shop doesn't filter the dash cards out.</summary>
        private static void MakeStatApplicable(StoreManager manager)
        {
            try
            {
                var factory = manager.storeInventoryGeneratorFactory?.TryCast<StoreInventoryGeneratorFactory>();
                var checker = factory?.isStatApplicableChecker?.TryCast<IsStatApplicableChecker>();
                var stats = checker?.nonSpellStats;
                if (stats == null)
                {
                    Note("Shop stats: IsStatApplicableChecker.nonSpellStats not found; the dash cards may be filtered out.");
                    return;
                }
                var before = new List<string>();
                for (var i = 0; i < stats.Count; i++) before.Add(stats[i].ToString());
                var added = new List<string>();
                foreach (DashCardId id in Enum.GetValues(typeof(DashCardId)))
                {
                    var stat = RestStat(id);
                    if (stats.Contains(stat)) continue;
                    stats.Add(stat);
                    added.Add(stat.ToString());
                }
                Note($"Shop stats: the game's non-spell stats were [{string.Join(", ", before)}]; added [{string.Join(", ", added)}] so the dash cards aren't filtered out.");
            }
            catch (Exception e) { Note("Shop stats: couldn't update nonSpellStats (" + e.Message + ")."); }
        }

        /// <summary>
        /// Replaces our templates in the shop's item list with fresh ones for the wanted cards,
        /// as many copies as each card's weight.
        /// </summary>
        private static void Rebuild(Il2CppSystem.Collections.Generic.List<StoreItem> list, List<DashCardDef> wanted)
        {
            foreach (var o in OurList) list.Remove(o);
            OurList.Clear();
            OurItems.Clear();
            _icon ??= PickIcon(list);
            foreach (var card in wanted)
                for (var i = 0; i < Copies(card); i++)
                {
                    var stat = _carryingShopStat ? ShopStat(card.Id) : RestStat(card.Id);
                    var item = new CharacterImprovementItem(TitleKey(card.Id), DescriptionKey(card.Id), stat, 0f, Rarity(card), CardIcons.For(card.Id) ?? _icon, 1_000_000_000f);
                    list.Add(item);
                    OurList.Add(item);
                    OurItems[item.Pointer] = card.Id;
                }
            Status = wanted.Count == 0
                ? "active, no dash card available right now"
                : "active: " + string.Join(", ", wanted.Select(c => $"{c.Title} ({Rarity(c)} x{Copies(c)})")) + " in the shop pool" + (ModConfig.ShopCardTestMode.Value ? " [TEST MODE: Common, many copies]" : "");
            Note("Dash cards: " + Status);
        }

        /// <summary>
        /// Puts every template on its shop stat (<paramref name="shop"/>) or back on its rest stat.
        /// </summary>
        private static void SetCarrier(bool shop, string why)
        {
            if (_carryingShopStat == shop) return;
            _carryingShopStat = shop;
            foreach (var o in OurList)
            {
                try { if (OurItems.TryGetValue(o.Pointer, out var id)) o._Stat_k__BackingField = shop ? ShopStat(id) : RestStat(id); }
                catch { }
            }
            ModLog.StepOnce($"carrier-{shop}", $"cards: carrier stats -> {(shop ? "shop" : "rest")} stats ({why})");
        }

        /// <summary>
        /// Logs how the game's own equivalence and ban rules compare dash card templates with
        /// each other and with the real Dodge card.
        /// </summary>
        private static void ProbeEquivalence(Il2CppSystem.Collections.Generic.List<StoreItem> list)
        {
            try
            {
                _icon ??= PickIcon(list);
                CharacterImprovementItem realDodge = null;
                for (var i = 0; i < list.Count && realDodge == null; i++)
                {
                    var o = list[i]?.TryCast<CharacterImprovementItem>();
                    if (o != null && !OurItems.ContainsKey(o.Pointer) && o.Stat == StatType.Dodge && o.Rarity == RarityType.Common) realDodge = o;
                }
                var a = new CharacterImprovementItem("SBD_Probe_A", "SBD_Probe_A", RestStat(DashCardId.ExtraCharge), 0, RarityType.Common, _icon, 1e9f);
                var aHigh = new CharacterImprovementItem("SBD_Probe_A2", "SBD_Probe_A2", RestStat(DashCardId.ExtraCharge), 0, RarityType.Rare, _icon, 1e9f);
                var b = new CharacterImprovementItem("SBD_Probe_B", "SBD_Probe_B", RestStat(DashCardId.QuickRecovery), 0, RarityType.Common, _icon, 1e9f);
                var dodge = new CharacterImprovementItem("SBD_Probe_D", "SBD_Probe_D", StatType.Dodge, 0, RarityType.Common, _icon, 1e9f);
                var note = new System.Text.StringBuilder("Shop card comparison (game's own rules): ");
                note.Append($"two different dash cards: equivalent={a.IsEquivalentIgnoringRarity(b)}, same-for-bans={CharacterImprovementBanRule.IsSame(a, b)}");
                note.Append($"; two copies of one dash card: equivalent={a.IsEquivalentIgnoringRarity(aHigh)}, same-for-bans={CharacterImprovementBanRule.IsSame(a, aHigh)}");
                if (realDodge != null)
                    note.Append($"; a Dodge-carrying dash card vs the real Dodge card: equivalent={dodge.IsEquivalentIgnoringRarity(realDodge)}, " +
                        $"same-for-bans={CharacterImprovementBanRule.IsSame(dodge, realDodge)}");
                Note(note.ToString());
            }
            catch (Exception e) { Note("Shop card comparison failed: " + e.Message); }
        }

        /// <summary>An unset icon renders as a broken widget — borrow a real card's own art for our templates.</summary>
        private static UnityEngine.Sprite PickIcon(Il2CppSystem.Collections.Generic.List<StoreItem> list)
        {
            UnityEngine.Sprite fallback = null;
            for (var i = 0; i < list.Count; i++)
            {
                var o = list[i]?.TryCast<CharacterImprovementItem>();
                if (o?.Icon == null) continue;
                if (o.Stat == StatType.Dodge || o.Stat == StatType.Speed) return o.Icon;
                fallback ??= o.Icon;
            }
            return fallback;
        }

        /// <summary>Drops everything tied to the current shop database and manager.</summary>
        private static void Forget(string why)
        {
            _db = null; _dbList = IntPtr.Zero; _signature = "";
            _manager = null; _liveManager = null;
            _shopWasOpen = false;
            Status = "waiting for a run (" + why + ")";
        }

        private static void EnsureTexts(IReadOnlyList<DashCardDef> catalogue, Il2CppSystem.Collections.Generic.List<StoreItem> list)
        {
            string key = null;
            for (var i = 0; i < list.Count && key == null; i++)
            {
                if (list[i] is { } c && !OurItems.ContainsKey(c.Pointer)) key = c.TitleEntry;
            }
            if (string.IsNullOrEmpty(key)) return;
            var total = 0;
            var tables = 0;
            foreach (var table in Resources.FindObjectsOfTypeAll<StringTable>())
            {
                if (table == null || table.SharedData == null || !table.SharedData.Contains(key)) continue;
                tables++;
                _textTable = table.TableCollectionName + " (" + table.LocaleIdentifier.Code + ")";
                foreach (var d in catalogue)
                {
                    if (table.GetEntry(TitleKey(d.Id)) == null) { table.AddEntry(TitleKey(d.Id), d.Title); total++; }
                    if (table.GetEntry(DescriptionKey(d.Id)) == null) { table.AddEntry(DescriptionKey(d.Id), d.Description); total++; }
                }
            }
            if (total > 0) Note($"Shop text: added {total} entries to {tables} string table(s), e.g. {_textTable}.");
            else if (tables == 0) ModLog.WarnOnce("shop-text", "Shop text: no loaded string table holds the game's key '" + key + "'; dash cards will show their raw keys.");
        }

        /// <summary>
        /// Keeps the templates on their shop stats while the shop panel is active and puts them
        /// back on their rest stats once it closes. With discovery on, the stock is logged when
        /// the shop opens.
        /// </summary>
        private static void WatchShop(StoreManager manager)
        {
            bool open;
            try { open = manager.IsShopPanelActive; } catch { return; }
            if (open) SetCarrier(true, "shop open");
            else if (_carryingShopStat) SetCarrier(false, "shop closed");
            if (open && !_shopWasOpen && ModConfig.DiscoveryEnabled.Value)
            {
                var items = manager.itemsCurrentlyInStore;
                var note = new System.Text.StringBuilder($"Shop opened ({manager.CurrentStoreType}):");
                if (items != null)
                    for (var i = 0; i < items.Count; i++)
                    {
                        var it = items[i];
                        if (it == null) continue;
                        var ours = OurItems.TryGetValue(it.Pointer, out var dash);
                        var im = it.TryCast<ImprovementItem>();
                        note.Append($"\n    {(ours ? "[DASH] " + dash : it.TitleEntry)}{(im != null ? $" | {im.Stat} {im.Value:0.###} {im.Rarity}" : "")}");
                    }
                Note(note.ToString());
            }
            _shopWasOpen = open;
        }

        private static string TitleKey(DashCardId id) => KeyPrefix + id + "_Title";
        private static string DescriptionKey(DashCardId id) => KeyPrefix + id + "_Description";

        /// <summary>The stat a card carries while resting.</summary>
        private static StatType RestStat(DashCardId id) =>
            ParseStat(ShopCarriers.RestStat(id), StatType.Gold);

        /// <summary>
        /// The stat a card wears while the shop is open. A naming mistake falls back to a known stat.
        /// </summary>
        private static StatType ShopStat(DashCardId id) =>
            ParseStat(ShopCarriers.ShopStat(id), StatType.Dodge);

        private static StatType ParseStat(string name, StatType fallback)
        {
            if (Enum.TryParse(name, false, out StatType s)) return s;
            ModLog.WarnOnce("shop-stat-" + name, $"Dash cards: the game has no stat '{name}' (game update?); using {fallback}.");
            return fallback;
        }

        private static RarityType Rarity(DashCardDef card)
        {
            if (ModConfig.ShopCardTestMode.Value) return RarityType.Common;
            return Enum.TryParse(card.Rarity, true, out RarityType r) ? r : RarityType.Rare;
        }

        /// <summary>Draw weight by copies.</summary>
        private static int Copies(DashCardDef card) => ModConfig.ShopCardTestMode.Value ? 12 : Math.Max(1, (int)Math.Round(card.Weight));
    }
}
