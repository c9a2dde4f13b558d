/*
 * Checks the pure card rules: card texts built from the tuning settings, and which cards
 * DashCards.Available offers for a DashProgress. It also covers how DashProgress counts, locks,
 * resets and signals changes, and that card art files and shop carrier stats line up for each card
 * id.
 */
using SpellBrigadeDash.Core;
using Xunit;

namespace SpellBrigadeDash.Tests;

public class CardRuleTests
{
    /// <summary>
    /// Only the HP cost and Long Stride cap vary between cases; Quick Recovery's 0.125 gives the
    /// 12.5% that the text rounds.
    /// </summary>
    static DashCardSettings Settings(float cost = 0.05f, int longStrideCap = 2) =>
        new() { HealthCostFraction = cost, QuickRecoveryPerStack = 0.125f, LongStrideMaxStacks = longStrideCap };

    [Fact]
    public void DashCards_texts_follow_the_tuning_and_caps_gate_the_offer()
    {
        var cards = DashCards.Build(Settings());
        Assert.Equal(Enum.GetValues<DashCardId>(), cards.Select(c => c.Id));
        Assert.EndsWith("each dash costs 5% of your max HP.", cards[0].Description);
        Assert.Equal("Dash charges refill 12% faster.", cards[2].Description); // 12.5 rounds to even
        Assert.Equal("Your dash travels 30% farther.", cards[3].Description);
        Assert.Equal((5f, "Epic", 1), (cards[0].Weight, cards[0].Rarity, cards[0].MaxStacks));

        var p = new DashProgress();
        var offer = DashCards.Available(cards, p);               // judged when enumerated
        // Before Dash is taken only Dash is offered. After Dash, Long Stride twice (its cap of 2)
        // and Blazing Dash once, those three drop out and the rest remain.
        Assert.Equal(new[] { DashCardId.Dash }, offer.Select(c => c.Id));
        p.Apply(DashCardId.Dash);
        p.Apply(DashCardId.LongStride);
        p.Apply(DashCardId.LongStride);
        p.Apply(DashCardId.BlazingDash);
        Assert.Equal(new[] { DashCardId.ExtraCharge, DashCardId.QuickRecovery, DashCardId.EtherealStep }, offer.Select(c => c.Id));

        // No HP cost: the Dash card says nothing of it and Ethereal Step is never offered; a negative cap hides a card.
        var free = DashCards.Build(Settings(cost: 0f, longStrideCap: -1));
        Assert.DoesNotContain("HP", free[0].Description);
        var unlocked = new DashProgress();
        unlocked.Apply(DashCardId.Dash);
        // With cost 0 Ethereal Step is gone and the -1 cap hides Long Stride, leaving three cards.
        Assert.Equal(new[] { DashCardId.ExtraCharge, DashCardId.QuickRecovery, DashCardId.BlazingDash }, DashCards.Available(free, unlocked).Select(c => c.Id));
    }

    [Fact]
    public void DashProgress_counts_stacks_locks_resets_and_reports_changes()
    {
        var p = new DashProgress();
        int changes = 0;
        p.Changed += () => changes++;
        Assert.Equal("(none)", p.ToString());
        p.Apply(DashCardId.LongStride);                         // an upgrade alone doesn't unlock
        Assert.False(p.Unlocked);
        p.Apply(DashCardId.LongStride);
        p.Apply(DashCardId.Dash);
        // Stacks are listed in card id order, not the order applied: Dash came after Long Stride.
        Assert.Equal("Dashx1, LongStridex2", p.ToString());
        // Lock clears Unlocked but keeps the stacks.
        p.Lock();
        Assert.False(p.Unlocked);
        Assert.Equal(2, p.Stacks(DashCardId.LongStride));
        p.Reset();
        p.Reset();
        // There are six Changed events: three Apply calls, one Lock and both Reset calls, so a
        // Reset of empty progress still signals.
        Assert.Equal((0, 6), (p.Stacks(DashCardId.LongStride), changes));
    }

    [Fact]
    public void Card_art_files_and_shop_carrier_stats_are_consistent()
    {
        var ids = Enum.GetValues<DashCardId>();
        // Icon names are the card id in lower snake case plus .png.
        Assert.Equal("extra_charge.png", CardArt.IconFile(DashCardId.ExtraCharge));
        Assert.Equal("dash.png", CardArt.IconFile(DashCardId.Dash));
        // Every card's art ships beside the plug-in.
        Assert.All(ids, id => Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, CardArt.IconFile(id))), CardArt.IconFile(id)));

        var rest = ids.Select(ShopCarriers.RestStat).ToList();
        // The rest stats are six distinct values, none of them an analytics or real card stat.
        Assert.Equal(6, rest.Distinct().Count());
        Assert.DoesNotContain(rest, s => ShopCarriers.AnalyticsStats.Contains(s) || ShopCarriers.RealCardStats.Contains(s));
        Assert.All(ids, id => Assert.Contains(ShopCarriers.ShopStat(id), ShopCarriers.AnalyticsStats));
        // An id outside the enum throws rather than mapping to a default stat.
        Assert.Throws<ArgumentOutOfRangeException>(() => ShopCarriers.ShopStat((DashCardId)99));
        Assert.Throws<ArgumentOutOfRangeException>(() => ShopCarriers.RestStat((DashCardId)99));
    }
}
