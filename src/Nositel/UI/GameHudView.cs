/*
 * Mirrors the game's live population counts and biomass into five stat widgets. Icons are copied
 * from the shared icon asset once in Awake. Values are pulled from the game controller on every
 * StatsChanged event and once more right after subscribing, so the HUD is current as soon as it is
 * enabled. A missing widget or reference is skipped.
 */
using Nositel.Gameplay;
using UnityEngine;

namespace Nositel.UI
{
    public sealed class GameHudView : MonoBehaviour
    {
        [SerializeField] private GameController _game;
        [SerializeField] private UiIcons _icons;

        [Header("Items")]
        [SerializeField] private StatItem _healthy;
        [SerializeField] private StatItem _infected;
        [SerializeField] private StatItem _mutated;
        [SerializeField] private StatItem _dead;
        [SerializeField] private StatItem _points;

        private void Awake()
        {
            ApplyIcons();
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps exactly one handler across disable
        /// and enable cycles. The immediate Refresh picks up any changes made while the component
        /// was disabled.
        /// </summary>
        private void OnEnable()
        {
            if (_game == null) return;
            _game.StatsChanged += Refresh;
            Refresh();
        }

        private void OnDisable()
        {
            if (_game == null) return;
            _game.StatsChanged -= Refresh;
        }

        private void ApplyIcons()
        {
            if (_icons == null) return;

            if (_healthy != null) _healthy.SetIcon(_icons.healthy);
            if (_infected != null) _infected.SetIcon(_icons.infected);
            if (_mutated != null) _mutated.SetIcon(_icons.mutated);
            if (_dead != null) _dead.SetIcon(_icons.dead);
            // The points widget shows Biomass in Refresh, so it takes the biomass icon.
            if (_points != null) _points.SetIcon(_icons.biomass);
        }

        private void Refresh()
        {
            if (_game == null) return;

            if (_healthy != null) _healthy.SetValue(_game.HealthyCount);
            if (_infected != null) _infected.SetValue(_game.InfectedCount);
            if (_mutated != null) _mutated.SetValue(_game.MutatedCount);
            if (_dead != null) _dead.SetValue(_game.DeadCount);
            if (_points != null) _points.SetValue(_game.Biomass);
        }
    }
}
