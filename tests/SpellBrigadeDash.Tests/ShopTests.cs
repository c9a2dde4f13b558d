using SpellBrigadeDash.Core;
using UnityEngine;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class ShopTests
{
    /// <summary>
    /// TryCast yields null for items of other types, which the null check drops; an empty card
    /// matches every "SBD_Card_" item, and "Dash" matches only that card's entries.
    /// </summary>
    static List<CharacterImprovementItem> Ours(StandInLevel l, string card = "") =>
        l.Database.items.Select(i => i.TryCast<CharacterImprovementItem>()).Where(i => i != null && i.TitleEntry.StartsWith("SBD_Card_" + card)).ToList();

    // Each template wears its shop stat while the shop is open, its rest stat otherwise.
    static void Worn(StandInLevel l, bool open) => Assert.All(Ours(l), i =>
    {
        // The range strips the 9-character "SBD_Card_" and the 6-character "_Title", so
        // "SBD_Card_LongStride_Title" becomes "LongStride".
        var id = Enum.Parse<DashCardId>(i.TitleEntry[9..^6]);
        Assert.Equal(open ? ShopCarriers.ShopStat(id) : ShopCarriers.RestStat(id), i.Stat.ToString());
    });

    // Opens the shop until it draws one of our cards, which is then picked through the game's own method.
    static void DrawAndPick(StandInLevel l, string card)
    {
        // Capped at 50 openings so a card that is never drawn fails at the end instead of looping
        // forever.
        for (int n = 0; n < 50; n++)
        {
            l.Shop.OpenShop(StoreType.LevelUp);
            EngineHost.Run(0.6f);
            var pick = l.Shop.itemsCurrentlyInStore.FirstOrDefault(i => i.TitleEntry == $"SBD_Card_{card}_Title");
            // Closes the shop so that the next OpenShop starts from a closed shop.
            if (pick == null) { l.Shop.CloseShop(); continue; }
            // The on-screen title is the English text, and BlazingDash shows as "Blazing Dash".
            Assert.Contains(l.Shop.cardTitles, t => t.text == (card == "Dash" ? "Dash" : "Blazing Dash"));
            Worn(l, open: true);
            l.Shop.ChooseShopItem(pick);
            EngineHost.Run(0.6f);
            return;
        }
        Assert.Fail("the shop never drew " + card);
    }

    [Fact]
    public void Shop_offers_the_dash_cards_applies_a_pick_and_drops_capped_ones() => Sandbox.Run(() =>
    {
        var level = Session.Start("[Debug]\nHookDelaySeconds = 0\n");
        var dash = Ours(level);
        // Before the dash is unlocked, all five templates carry the Dash card's rarity, stat and
        // title.
        Assert.Equal(5, dash.Count);
        Assert.All(dash, i => Assert.Equal((RarityType.Epic, StatType.HealOnDodge, "SBD_Card_Dash_Title"), (i.Rarity, i.Stat, i.TitleEntry)));
        Assert.Equal("Dash", level.ShopTexts.GetEntry("SBD_Card_Dash_Title").Value);
        Assert.Equal("Your dash leaves a trail of fire that burns enemies.", level.ShopTexts.GetEntry("SBD_Card_BlazingDash_Description").Value);

        DrawAndPick(level, "Dash");
        Assert.Contains("[cards] Dash (Epic) applied", Session.Log);
        Assert.Contains("Charges 1,", Session.Log);
        // After the pick no Dash entry is left, and the same five templates now stand for the
        // other cards in this order.
        Assert.Empty(Ours(level, "Dash"));
        Assert.Equal(new[] { "ExtraCharge", "QuickRecovery", "LongStride", "BlazingDash", "EtherealStep" },
            Ours(level).Select(i => i.TitleEntry[9..^6]));
        Worn(level, open: false);

        DrawAndPick(level, "BlazingDash");
        Assert.Contains("[cards] Blazing Dash (Legendary) applied", Session.Log);
        Assert.Empty(Ours(level, "BlazingDash"));
        // Blazing Dash is dropped once picked, leaving four templates.
        Assert.Equal(4, Ours(level).Count);

        // A language loaded later gets the texts at the next text check.
        var fr = UnityEngine.Localization.Tables.StringTable.StandInCreate(StoreManager.TextTable, "fr");
        EngineHost.Run(10f);
        // The "fr" table receives the English text.
        Assert.Equal("Long Stride", fr.GetEntry("SBD_Card_LongStride_Title")?.Value);
    });

    [Fact]
    public void Shop_test_mode_offers_twelve_common_dash_cards() => Sandbox.Run(() =>
    {
        var dash = Ours(Session.Start("[Debug]\nShopCardTestMode = true\n"));
        Assert.Equal(12, dash.Count(i => i.Rarity == RarityType.Common));
        Assert.Equal(12, dash.Count);
    });
}
