/*
 * Results panel shown when a run ends. It starts hidden in Awake and is shown or hidden by
 * toggling a CanvasGroup rather than the GameObject, so the object stays active. Show fills the
 * primary and secondary stat widgets from the values it is passed, asks the upgrades presenter to
 * roll a new set of offers, then reveals the panel.
 */
using TMPro;
using UnityEngine;

namespace Nositel.UI
{
    public sealed class GameOverView : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _cg;
        [SerializeField] private UiIcons _icons;

        [Header("Primary (Most Important)")]
        [SerializeField] private StatItem _biomass;
        [SerializeField] private StatItem _time;

        [Header("Secondary")]
        [SerializeField] private StatItem _deadOverTotal;
        [SerializeField] private StatItem _infections;
        [SerializeField] private StatItem _mutations;

        [SerializeField] private ResultsUpgradesPresenter _resultsUpgradesPresenter;

        private void Awake()
        {
            ApplyIcons();
            SetVisible(false);
        }

        /// <summary>
        /// The view reads nothing from the game itself; callers supply every value. dead and total
        /// are shown as a pair, so 12 and 40 give "12/40".
        /// </summary>
        public void Show(
            int biomass,
            float gameTimeSeconds,
            int total,
            int dead,
            int infections,
            int mutations)
        {
            if (_biomass != null) _biomass.SetValue(biomass);
            if (_time != null) _time.SetText(FormatTime(gameTimeSeconds));

            if (_deadOverTotal != null) _deadOverTotal.SetText($"{dead}/{total}");
            if (_infections != null) _infections.SetValue(infections);
            if (_mutations != null) _mutations.SetValue(mutations);
            
            if (_resultsUpgradesPresenter != null) _resultsUpgradesPresenter.ShowNewOffers();

            SetVisible(true);
        }

        public void Hide()
        {
            SetVisible(false);
        }

        private void ApplyIcons()
        {
            if (_icons == null) return;

            if (_biomass != null) _biomass.SetIcon(_icons.biomass);
            // The time icon is optional in the asset. When it is unset, the widget keeps whatever
            // sprite it already has.
            if (_time != null && _icons.time != null) _time.SetIcon(_icons.time);

            if (_deadOverTotal != null) _deadOverTotal.SetIcon(_icons.dead);
            if (_infections != null) _infections.SetIcon(_icons.infected);
            if (_mutations != null) _mutations.SetIcon(_icons.mutated);
        }

        /// <summary>
        /// Formats whole seconds as mm:ss, clamping negatives to zero and dropping fractions. For
        /// example, 125.7 becomes 125 s, which is 2 min 5 s, giving "02:05". Minutes are not
        /// capped, so 6000 s gives "100:00".
        /// </summary>
        private static string FormatTime(float seconds)
        {
            if (seconds < 0f) seconds = 0f;
            int s = Mathf.FloorToInt(seconds);
            int m = s / 60;
            int r = s % 60;

            return $"{m:00}:{r:00}";
        }

        private void SetVisible(bool visible)
        {
            if (_cg == null) return;

            // Alpha alone would hide the panel but leave its buttons clickable. Setting
            // interactable and blocksRaycasts keeps input in step with visibility.
            _cg.alpha = visible ? 1f : 0f;
            _cg.interactable = visible;
            _cg.blocksRaycasts = visible;
        }
    }
}
