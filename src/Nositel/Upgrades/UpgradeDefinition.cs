/*
 * Asset for one purchasable upgrade: which runtime value it changes, how it changes it, its tier
 * cap, and how its price grows per tier.
 */
using UnityEngine;

namespace Nositel.Upgrades
{
    [CreateAssetMenu(menuName = "Nositel/Upgrade", fileName = "Upgrade_")]
    public sealed class UpgradeDefinition : ScriptableObject
    {
        public UpgradeId id;

        [Header("UI")] public string title;
        [TextArea] public string description;
        public Sprite icon;

        public UpgradePriceMode priceMode;

        [Header("Effect")] public UpgradeApplyMode applyMode;

        [Header("Progression")]
        [Min(1)] public int maxTier = 3;

        [Min(0)] public int baseCost = 40;

        [Tooltip("Used only for Linear mode")]
        [Min(0)] public int linearStep = 30;

        /// <summary>
        /// In Multiply mode the target is scaled by 1 + value, so 0.25 means +25%; otherwise the
        /// value is added.
        /// </summary>
        public float value = 0.25f;
    }
}
