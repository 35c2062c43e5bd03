/*
 * Checks cell state timers and the upgrade shop's pricing, tier limits and effects without loading
 * a scene, building cells and shops directly on GameObjects and advancing time with
 * EngineHost.Frame. Each test starts from a reset host. A shop test pairs an UpgradeShop with a
 * GameController, which holds the biomass it spends, and a RuntimeConfig, which receives the
 * bought effects.
 */
using System.Collections.Generic;
using Nositel.Gameplay;
using Nositel.Upgrades;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nositel.Tests
{
    /// <summary>Rules that need no scene, through the game's own classes on the stand-in's frames.</summary>
    public class CellAndShopTests
    {
        /// <summary>
        /// Clears the objects and time the previous test left in the host before this test builds
        /// its own.
        /// </summary>
        public CellAndShopTests() => EngineHost.Reset();

        private static Cell NewCell()
        {
            // The Rigidbody2D and CircleCollider2D are added when the object is created, so they
            // are already there when the Cell component is added and initialized.
            var go = new GameObject("Cell", typeof(Rigidbody2D), typeof(CircleCollider2D));
            var cell = go.AddComponent<Cell>();
            cell.Initialize(Vector2.right, 0.5f, 0.5f, 1f, 0f);
            return cell;
        }

        /// <summary>
        /// Advances the host by n frames, so these tests measure time in frames rather than in
        /// seconds.
        /// </summary>
        private static void Frames(int n)
        {
            for (int i = 0; i < n; i++) EngineHost.Frame();
        }

        [Fact]
        public void InfectedTimerEndsInDeathAndMutatedInRecovery()
        {
            Cell infected = NewCell(), mutated = NewCell();
            var changes = new List<(CellType, CellType)>();
            infected.StateChanged += (_, from, to) => changes.Add((from, to));
            mutated.StateChanged += (_, from, to) => changes.Add((from, to));

            // Both timers are 0.5 s. The mutated flag alone decides what happens when the timer
            // runs out: an infected cell dies, and a mutated one recovers to Healthy.
            infected.Infect(0.5f, mutated: false, infectedByCarrier: false);
            mutated.Infect(0.5f, mutated: true, infectedByCarrier: false);
            // Twenty frames do not use up a 0.5 s timer and thirty do, so the two checks bracket
            // the moment it expires.
            Frames(20);
            Assert.Equal(CellType.Infected, infected.Type);
            Assert.Equal(CellType.Mutated, mutated.Type);

            Frames(10);
            Assert.Equal(CellType.Dead, infected.Type);
            Assert.Equal(DeathCause.Natural, infected.LastDeathCause);
            Assert.Equal(CellType.Healthy, mutated.Type);
            // The listeners record changes in the order they fire. This checks that each cell
            // raises one event per change and that the infected cell's death is recorded before
            // the mutated cell's recovery.
            Assert.Equal(new[]
            {
                (CellType.Healthy, CellType.Infected), (CellType.Healthy, CellType.Mutated),
                (CellType.Infected, CellType.Dead), (CellType.Mutated, CellType.Healthy),
            }, changes);
        }

        private static (UpgradeShop, GameController, RuntimeConfig) NewShop()
        {
            var runtime = ScriptableObject.CreateInstance<RuntimeConfig>();
            var go = new GameObject("Shop");
            // Puts the RuntimeConfig into the shop's _runtime field and returns the shop, so
            // bought effects land in an object the test can read.
            var shop = Nositel.Host.Assets.Set(go.AddComponent<UpgradeShop>(), "_runtime", runtime);
            return (shop, go.AddComponent<GameController>(), runtime);
        }

        /// <summary>
        /// Builds an upgrade definition in code, with the tier cap defaulting to 3.
        /// </summary>
        private static UpgradeDefinition Def(UpgradeId id, UpgradePriceMode price, UpgradeApplyMode apply, float value, int maxTier = 3)
        {
            var def = ScriptableObject.CreateInstance<UpgradeDefinition>();
            def.id = id;
            def.priceMode = price;
            def.applyMode = apply;
            def.value = value;
            def.maxTier = maxTier;
            return def;
        }

        [Fact]
        public void PricesGrowPerModeWithTheTier()
        {
            var (shop, game, _) = NewShop();
            // This is enough biomass for all six purchases (210 + 280 = 470), so no buy is refused
            // for lack of funds.
            game.SetBiomass(1000);
            var linear = Def(UpgradeId.BiomassGain, UpgradePriceMode.Linear, UpgradeApplyMode.Add, 0.1f);
            var doubling = Def(UpgradeId.CarrierControl, UpgradePriceMode.DoubleEachTier, UpgradeApplyMode.Add, 0.1f);

            var linearPrices = new List<int>();
            var doublingPrices = new List<int>();
            for (int i = 0; i < 3; i++)
            {
                linearPrices.Add(shop.GetPrice(linear));
                doublingPrices.Add(shop.GetPrice(doubling));
                Assert.True(shop.TryBuy(game, linear));
                Assert.True(shop.TryBuy(game, doubling));
            }

            // Linear adds 30 per tier from a base of 40 (40, 70, 100, summing to 210), while
            // DoubleEachTier doubles the price each tier (40, 80, 160, summing to 280). Each price
            // is read before its buy, so these are the prices for tiers 0, 1 and 2.
            Assert.Equal(new[] { 40, 70, 100 }, linearPrices);
            Assert.Equal(new[] { 40, 80, 160 }, doublingPrices);
            Assert.Equal(1000 - 210 - 280, game.Biomass);
        }

        [Fact]
        public void MaxedUpgradeCannotBeBoughtAndMaxTierBelowOneStillAllowsOne()
        {
            var (shop, game, _) = NewShop();
            game.SetBiomass(1000);
            // A maxTier of 0 still acts as a cap of one tier rather than locking the upgrade.
            var single = Def(UpgradeId.MutationChance, UpgradePriceMode.Linear, UpgradeApplyMode.Add, 0.1f, maxTier: 0);

            Assert.False(shop.IsMaxed(single));
            Assert.True(shop.TryBuy(game, single));
            Assert.True(shop.IsMaxed(single));
            Assert.False(shop.CanBuy(game, single));
            Assert.False(shop.TryBuy(game, single));
            // One buy at the tier-0 price of 40 leaves 960, and the refused buys take nothing.
            Assert.Equal(960, game.Biomass);
        }

        [Fact]
        public void TryBuySpendsBiomassAppliesTheEffectAndClamps()
        {
            var (shop, game, runtime) = NewShop();
            var gain = Def(UpgradeId.BiomassGain, UpgradePriceMode.Linear, UpgradeApplyMode.Multiply, 0.25f);
            var chance = Def(UpgradeId.MutationChance, UpgradePriceMode.Linear, UpgradeApplyMode.Add, 0.5f);
            var start = Def(UpgradeId.StartBiomass, UpgradePriceMode.Linear, UpgradeApplyMode.Add, 49.6f);

            // This is one short of the 40 first-tier price, so the buy fails and neither the tier
            // nor the multiplier changes.
            game.SetBiomass(39);
            Assert.False(shop.TryBuy(game, gain));
            Assert.Equal(0, shop.GetTier(UpgradeId.BiomassGain));
            Assert.Equal(1f, runtime.biomassGainMultiplier);

            game.SetBiomass(1000);
            Assert.True(shop.TryBuy(game, gain));
            Assert.True(shop.TryBuy(game, gain));
            // Multiply compounds the effect: 1 × 1.25 × 1.25 = 1.5625, compared to four decimal
            // places.
            Assert.Equal(1.5625f, runtime.biomassGainMultiplier, 4);
            Assert.Equal(2, shop.GetTier(UpgradeId.BiomassGain));

            Assert.True(shop.TryBuy(game, chance));
            Assert.True(shop.TryBuy(game, chance));
            // Adding 0.5 twice would give 1.0, but the bonus is clamped at 0.75.
            Assert.Equal(0.75f, runtime.mutationChanceBonus);

            Assert.True(shop.TryBuy(game, start));
            // Adding 49.6 to the integer bonus gives 50, so the value is rounded, not truncated.
            Assert.Equal(50, runtime.startBiomassBonus);
            // The gain upgrade costs 40 then 70, the chance upgrade 40 then 70, and the start
            // upgrade 40: 1000 − 110 − 110 − 40 = 740.
            Assert.Equal(1000 - 110 - 110 - 40, game.Biomass);
        }
    }
}
