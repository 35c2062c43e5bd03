/*
 * Drives the animated parts of the HUD: the biomass counter, the antibodies indicator and the
 * death-progress bar. Each StatsChanged event rewrites the biomass text and the death bar. A short
 * scale punch plays whenever biomass differs from the last value seen. AntibodiesChanged switches
 * the indicator's colours and label and starts or stops an endless pulse coroutine. Both
 * animations run on unscaled time, so they keep going when Time.timeScale is zero.
 */
using System.Collections;
using Nositel.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Nositel.UI
{
    public sealed class HudAnimator : MonoBehaviour
    {
        [Header("Refs")]
        [SerializeField] private GameController _game;
        [SerializeField] private GameConfig _config;
        [SerializeField] private UiSkin _skin;

        [Header("Biomass Block")]
        [SerializeField] private TMP_Text _biomassText;
        [SerializeField] private RectTransform _biomassRoot;

        [Header("Antibodies Block")]
        [SerializeField] private Image _antibodiesIcon;
        [SerializeField] private TMP_Text _antibodiesLabel;
        [SerializeField] private CanvasGroup _antibodiesPulse;
        [SerializeField] private RectTransform _centerNode;

        [Header("Death Block")]
        [SerializeField] private Image _deathFill;
        [SerializeField] private TMP_Text _deathText;

        [Header("Anim Params")]
        [SerializeField, Min(0f)] private float _biomassPunchScale = 1.12f;
        /// <summary>
        /// Duration of each half of the punch, so a full punch lasts twice this: 0.2 s at the
        /// default.
        /// </summary>
        [SerializeField, Min(0.01f)] private float _biomassPunchTime = 0.10f;

        /// <summary>
        /// Angular speed of the sine in radians per second. The default of 3 gives one full pulse
        /// about every 2.1 s.
        /// </summary>
        [SerializeField, Min(0.1f)] private float _pulseSpeed = 3.0f;
        [SerializeField, Range(0f, 1f)] private float _pulseMinAlpha = 0.25f;
        [SerializeField, Range(0f, 1f)] private float _pulseMaxAlpha = 0.90f;

        [SerializeField, Range(0f, 1f)] private float _dangerAtFractionOfWin = 0.85f;

        /// <summary>
        /// A value of -1 means no baseline has been stored yet. OnStatsChanged skips the punch
        /// until a real value exists, so the first read never animates.
        /// </summary>
        private int _prevBiomass = -1;

        private Coroutine _biomassPunchCo;
        private Coroutine _pulseCo;

        private void Awake()
        {
            ApplySkin();
            // Seeds _prevBiomass and the texts before any event arrives. OnEnable repeats this, so
            // values changed while disabled appear without a punch.
            RefreshAll();
        }

        private void OnEnable()
        {
            if (_game == null) return;

            _game.StatsChanged += OnStatsChanged;
            _game.AntibodiesChanged += OnAntibodiesChanged;

            RefreshAll();
            OnAntibodiesChanged(_game.AntibodiesActive);
        }

        private void OnDisable()
        {
            if (_game == null) return;

            _game.StatsChanged -= OnStatsChanged;
            _game.AntibodiesChanged -= OnAntibodiesChanged;

            StopPulse();

            // Deactivation ends a running punch, which would leave the biomass block enlarged.
            if (_biomassRoot != null) _biomassRoot.localScale = Vector3.one;
        }

        private void ApplySkin()
        {
            if (_skin == null) return;

            if (_biomassText != null) _biomassText.color = _skin.text;
            if (_antibodiesLabel != null) _antibodiesLabel.color = _skin.textMuted;
        }

        private void OnStatsChanged()
        {
            if (_game == null) return;

            int b = _game.Biomass;

            if (_biomassText != null)
                _biomassText.text = b.ToString();

            if (_prevBiomass >= 0 && b != _prevBiomass)
                StartBiomassPunch();

            _prevBiomass = b;
            RefreshDeath();
        }

        private void OnAntibodiesChanged(bool active)
        {
            ApplyAntibodiesVisual(active);

            if (active) StartPulse();
            else StopPulse();
        }

        private void RefreshAll()
        {
            if (_game == null) return;

            _prevBiomass = _game.Biomass;
            if (_biomassText != null)
                _biomassText.text = _prevBiomass.ToString();

            RefreshDeath();
        }

        private void RefreshDeath()
        {
            if (_deathFill == null || _config == null || _game == null) return;

            // Total is floored at 0 and dead is clamped into 0..total, so the text and fraction
            // stay in range.
            int total = Mathf.Max(0, _game.TotalCount);
            int dead = Mathf.Clamp(_game.DeadCount, 0, total);

            if (_deathText != null)
                _deathText.text = $"{dead}/{total}";

            float frac = total > 0 ? (float)dead / total : 0f;

            // The bar is normalised to the win threshold, not to the population. With 100 total,
            // 30 dead and deadFractionToWin 0.5, frac is 0.3 and the bar is 0.6 full. The 0.0001
            // floor avoids dividing by zero when the threshold is 0.
            float win = Mathf.Max(0.0001f, _config.deadFractionToWin);
            float norm = Mathf.Clamp01(frac / win);

            _deathFill.fillAmount = norm;

            if (_skin != null)
            {
                // With the same numbers and the default factor of 0.85, danger starts at a dead
                // fraction of 0.425, so 0.3 stays muted.
                float danger = _config.deadFractionToWin * _dangerAtFractionOfWin;
                _deathFill.color = (frac >= danger) ? _skin.danger : _skin.textMuted;
            }
        }

        private void ApplyAntibodiesVisual(bool active)
        {
            if (_skin != null)
            {
                if (_antibodiesIcon != null)
                    _antibodiesIcon.color = active ? _skin.antibodies : _skin.textMuted;

                if (_antibodiesLabel != null)
                    _antibodiesLabel.color = active ? _skin.text : _skin.textMuted;
            }

            if (_antibodiesLabel != null)
                _antibodiesLabel.text = active ? "ANTIBODIES" : "SAFE";

            if (_antibodiesPulse != null)
                _antibodiesPulse.alpha = active ? _pulseMaxAlpha : 0f;

            if (_centerNode != null)
                _centerNode.localScale = Vector3.one;
        }

        private void StartBiomassPunch()
        {
            if (_biomassRoot == null) return;

            // A new punch restarts rather than queues. It begins again from scale 1, so rapid
            // changes do not stack scales.
            if (_biomassPunchCo != null)
                StopCoroutine(_biomassPunchCo);

            _biomassPunchCo = StartCoroutine(BiomassPunchRoutine());
        }

        private IEnumerator BiomassPunchRoutine()
        {
            float t = 0f;
            Vector3 baseScale = Vector3.one;
            Vector3 peakScale = Vector3.one * Mathf.Max(1f, _biomassPunchScale);

            // The first half eases out from 1 to the peak and the second half eases in back to 1.
            // The final assignment lands exactly on the base scale regardless of the last frame's
            // step.
            while (t < _biomassPunchTime)
            {
                t += Time.unscaledDeltaTime;
                float k = Mathf.Clamp01(t / _biomassPunchTime);
                _biomassRoot.localScale = Vector3.Lerp(baseScale, peakScale, EaseOut(k));
                yield return null;
            }

            t = 0f;
            while (t < _biomassPunchTime)
            {
                t += Time.unscaledDeltaTime;
                float k = Mathf.Clamp01(t / _biomassPunchTime);
                _biomassRoot.localScale = Vector3.Lerp(peakScale, baseScale, EaseIn(k));
                yield return null;
            }

            _biomassRoot.localScale = baseScale;
            _biomassPunchCo = null;
        }

        private void StartPulse()
        {
            // This guard keeps a single pulse coroutine even if the event reports active several
            // times in a row.
            if (_pulseCo != null) return;
            _pulseCo = StartCoroutine(PulseRoutine());
        }

        private void StopPulse()
        {
            if (_pulseCo != null)
                StopCoroutine(_pulseCo);
            _pulseCo = null;

            if (_antibodiesPulse != null)
                _antibodiesPulse.alpha = 0f;

            if (_centerNode != null)
                _centerNode.localScale = Vector3.one;
        }

        private IEnumerator PulseRoutine()
        {
            while (true)
            {
                // The sine is remapped from -1..1 to 0..1. That value then blends alpha between
                // the min and max and the node scale between 1 and 1.08.
                float phase = (Mathf.Sin(Time.unscaledTime * _pulseSpeed) + 1f) * 0.5f;

                if (_antibodiesPulse != null)
                    _antibodiesPulse.alpha = Mathf.Lerp(_pulseMinAlpha, _pulseMaxAlpha, phase);

                if (_centerNode != null)
                {
                    float s = Mathf.Lerp(1.0f, 1.08f, phase);
                    _centerNode.localScale = new Vector3(s, s, 1f);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Quadratic easings on 0..1. EaseOut(0.5) is 0.75, giving a fast start, while EaseIn(0.5)
        /// is 0.25, giving a slow start.
        /// </summary>
        private static float EaseOut(float t) => 1f - (1f - t) * (1f - t);
        private static float EaseIn(float t) => t * t;
    }
}
