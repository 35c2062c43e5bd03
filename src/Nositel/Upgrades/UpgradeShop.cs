/*
 * Sells upgrade tiers for biomass and records, on this component, how many tiers of each id have
 * been bought. TryBuy checks the cap and the price, spends through GameController, and changes the
 * matching RuntimeConfig field. It then increments the tier, calls Clamp on the config and raises
 * Purchased.
 */
using System;
using System.Collections.Generic;
using Nositel.Gameplay;
using UnityEngine;

namespace Nositel.Upgrades
{
    public sealed class UpgradeShop : MonoBehaviour
    {
        [SerializeField] private RuntimeConfig _runtime;

        private readonly Dictionary<UpgradeId, int> _tiers = new Dictionary<UpgradeId, int>();

        /// <summary>
        /// Raised only after a successful purchase, once the effect and the tier are updated.
        /// </summary>
        public event Action Purchased;

        public int GetTier(UpgradeId id)
        {
            return _tiers.TryGetValue(id, out int t) ? t : 0;
        }

        public int GetPrice(UpgradeDefinition def)
        {
            if (def == null) return 0;

            // The price depends on the tier owned now. With a base of 40, doubling gives 40, 80,
            // 160, and Linear with a step of 30 gives 40, 70, 100.
            int t = GetTier(def.id);
            switch (def.priceMode)
            {
                case UpgradePriceMode.DoubleEachTier:
                    return def.baseCost * (1 << t);
                case UpgradePriceMode.Linear:
                    return def.baseCost + (t * Mathf.Max(0, def.linearStep));
                default:
                    return def.baseCost;
            }
        }

        public bool IsMaxed(UpgradeDefinition def)
        {
            if (def == null) return true;
            // A maxTier below 1 counts as 1, and a null definition counts as maxed.
            int max = Mathf.Max(1, def.maxTier);
            return GetTier(def.id) >= max;
        }

        public bool CanBuy(GameController game, UpgradeDefinition def)
        {
            if (game == null || def == null) return false;
            if (IsMaxed(def)) return false;
            return game.Biomass >= GetPrice(def);
        }

        public bool TryBuy(GameController game, UpgradeDefinition def)
        {
            if (game == null || def == null) return false;
            if (IsMaxed(def)) return false;

            int price = GetPrice(def);
            // A price of zero or less, such as one from a base cost of 0, refuses the purchase.
            if (price <= 0) return false;

            if (!game.TrySpendBiomass(price)) return false;

            // Ids with no case in Apply change nothing, yet they still cost biomass and gain a
            // tier.
            Apply(def);
            _tiers[def.id] = GetTier(def.id) + 1;

            if (_runtime != null) _runtime.Clamp();

            Purchased?.Invoke();
            return true;
        }

        private void Apply(UpgradeDefinition def)
        {
            if (_runtime == null || def == null) return;

            switch (def.id)
            {
                case UpgradeId.CarrierControl:
                    ApplyFloat(ref _runtime.carrierTurnSpeedMultiplier, def);
                    break;

                case UpgradeId.InfectionLifetime:
                    ApplyFloat(ref _runtime.infectedLifetimeMultiplier, def);
                    break;

                case UpgradeId.MutationChance:
                    ApplyFloat(ref _runtime.mutationChanceBonus, def);
                    break;

                case UpgradeId.AntibodiesWeakness:
                    ApplyFloat(ref _runtime.antibodiesKillRateMultiplier, def);
                    break;

                case UpgradeId.BiomassGain:
                    ApplyFloat(ref _runtime.biomassGainMultiplier, def);
                    break;

                case UpgradeId.StartBiomass:
                    ApplyInt(ref _runtime.startBiomassBonus, def);
                    break;
            }
        }

        /// <summary>
        /// Multiply compounds over tiers: 1.0 with a value of 0.25 becomes 1.25, then 1.5625. The
        /// other mode adds, giving 1.25, then 1.5.
        /// </summary>
        private static void ApplyFloat(ref float target, UpgradeDefinition def)
        {
            if (def.applyMode == UpgradeApplyMode.Multiply)
                target = target * (1f + def.value);
            else
                target = target + def.value;
        }

        /// <summary>
        /// Multiply rounds the product, so 40 with 0.25 gives 50; the other mode rounds the value
        /// and adds it, so 15 adds 15.
        /// </summary>
        private void ApplyInt(ref int target, UpgradeDefinition def)
        {
            if (def.applyMode == UpgradeApplyMode.Multiply)
                target = Mathf.RoundToInt(target * (1f + def.value));
            else
                target = target + Mathf.RoundToInt(def.value);
        }
    }
}
