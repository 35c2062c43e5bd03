/*
 * Asset of shared UI colours and styling values, created from the asset menu. The initialisers
 * only set starting values for a new asset. HudAnimator reads text, textMuted, danger and
 * antibodies.
 */
using TMPro;
using UnityEngine;

namespace Nositel.UI
{
    [CreateAssetMenu(menuName = "Nositel/UI Skin")]
    public sealed class UiSkin : ScriptableObject
    {
        [Header("Text")]
        public TMP_FontAsset font;

        [Header("Colors")]
        public Color background  = new Color(0.027f, 0.039f, 0.051f, 1f);
        /// <summary>
        /// Colours are RGBA in 0..1. Alpha below 1 here and on the buttons lets content behind show
        /// through, and btnDisabled is the most transparent at 0.45.
        /// </summary>
        public Color panel       = new Color(0.055f, 0.078f, 0.106f, 0.85f);

        public Color text        = new Color(0.847f, 1.000f, 0.910f, 1f);
        public Color textMuted   = new Color(0.500f, 0.630f, 0.560f, 1f);

        public Color accent      = new Color(0.223f, 1.000f, 0.533f, 1f);
        public Color danger      = new Color(1.000f, 0.302f, 0.302f, 1f);
        public Color mutation    = new Color(0.702f, 0.302f, 1.000f, 1f);
        public Color antibodies  = new Color(0.302f, 0.702f, 1.000f, 1f);

        [Min(0f)] public float outlineWidth = 0.12f;
        public Color outlineColor = new Color(0f, 0f, 0f, 0.80f);

        [Header("Buttons")]
        public Color btnNormal   = new Color(0.08f, 0.12f, 0.16f, 0.92f);
        public Color btnHover    = new Color(0.10f, 0.18f, 0.20f, 0.95f);
        public Color btnPressed  = new Color(0.06f, 0.10f, 0.12f, 0.98f);
        public Color btnDisabled = new Color(0.08f, 0.10f, 0.12f, 0.45f);
    }
}
