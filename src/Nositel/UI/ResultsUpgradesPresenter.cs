/*
 * Fills the results screen's upgrade cards. ShowNewOffers rolls up to three distinct upgrades from
 * the pool and binds them. After that, each StatsChanged or Purchased event only re-binds the same
 * offers, so prices, tiers and buy availability update while the choice stays fixed until the next
 * ShowNewOffers.
 */
using System.Collections.Generic;
using Nositel.Gameplay;
using Nositel.Upgrades;
using TMPro;
using UnityEngine;

namespace Nositel.UI
{
    public sealed class ResultsUpgradesPresenter : MonoBehaviour
    {
        [Header("Refs")]
        [SerializeField] private GameController _game;
        [SerializeField] private UpgradeShop _shop;

        [Header("UI")]
        [SerializeField] private TMP_Text _biomassValue;
        [SerializeField] private UpgradeCardView[] _cards = new UpgradeCardView[3];

        [Header("Upgrades Pool")]
        [SerializeField] private UpgradeDefinition[] _pool;

        /// <summary>
        /// Cards are matched to offers by index: card i shows _offers[i], and cards past the end
        /// are hidden.
        /// </summary>
        private readonly List<UpgradeDefinition> _offers = new(3);
        
        private void OnEnable()
        {
            if (_game != null) _game.StatsChanged += Refresh;
            if (_shop != null) _shop.Purchased += Refresh;
        }

        private void OnDisable()
        {
            if (_game != null) _game.StatsChanged -= Refresh;
            if (_shop != null) _shop.Purchased -= Refresh;
        }

        public void ShowNewOffers()
        {
            BuildOffers(3);
            Refresh();
        }

        private void BuildOffers(int count)
        {
            _offers.Clear();
            if (_pool == null || _pool.Length == 0) return;

            var candidates = new List<UpgradeDefinition>(_pool.Length);

            for (int i = 0; i < _pool.Length; i++)
            {
                var d = _pool[i];
                if (d == null) continue;
                // Upgrades at their max tier are left out. Without a shop, every non-null entry
                // counts as a candidate.
                if (_shop != null && _shop.IsMaxed(d)) continue;
                candidates.Add(d);
            }

            // When every entry is maxed or null, the first count pool slots are offered as they
            // are, skipping nulls, so fewer cards may show.
            if (candidates.Count == 0)
            {
                for (int i = 0; i < Mathf.Min(count, _pool.Length); i++)
                    if (_pool[i] != null) _offers.Add(_pool[i]);
                return;
            }

            // Picks are drawn without replacement, since each one is removed from candidates. With
            // only two candidates, just two offers are made.
            for (int i = 0; i < count; i++)
            {
                if (candidates.Count == 0) break;
                int idx = Random.Range(0, candidates.Count);
                _offers.Add(candidates[idx]);
                candidates.RemoveAt(idx);
            }
        }
        
        private void Refresh()
        {
            // Prices and tiers need both references. Without either one, nothing is updated, not
            // even the biomass text.
            if (_game == null || _shop == null) return;

            if (_biomassValue != null)
                _biomassValue.text = _game.Biomass.ToString();

            for (int i = 0; i < _cards.Length; i++)
            {
                var view = _cards[i];
                if (view == null) continue;

                if (i >= _offers.Count || _offers[i] == null)
                {
                    view.gameObject.SetActive(false);
                    continue;
                }

                view.gameObject.SetActive(true);

                UpgradeDefinition def = _offers[i];

                int tier = _shop.GetTier(def.id);
                // The displayed tier limit is at least 1, so a definition with maxTier 0 shows as
                // "x/1".
                int maxTier = Mathf.Max(1, def.maxTier);

                int price = _shop.GetPrice(def);
                bool canBuy = _shop.CanBuy(_game, def);
                bool isMaxed = _shop.IsMaxed(def);

                // The buy callback captures this card's own definition, so clicking the card buys
                // exactly the upgrade it displays.
                view.Bind(
                    icon: def.icon,
                    title: def.title,
                    description: def.description,
                    price: price,
                    tier: tier,
                    maxTier: maxTier,
                    canBuy: canBuy,
                    isMaxed: isMaxed,
                    onBuy: () => _shop.TryBuy(_game, def)
                );
            }
        }
    }
}
