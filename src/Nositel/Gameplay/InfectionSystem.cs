/*
 * Draws per-cell lifetimes and mutation rolls from GameConfig ranges, adjusted by the runtime
 * upgrade values when a RuntimeConfig is assigned.
 */
using UnityEngine;

namespace Nositel.Gameplay
{
    public sealed class InfectionSystem : MonoBehaviour
    {
        [SerializeField] private GameConfig _config;

        [Header("Runtime (Upgrades)")]
        [SerializeField] private RuntimeConfig _runtime;

        /// <summary>
        /// A uniform draw between infectedLifetime's x and y, scaled by a multiplier floored at
        /// 0.1. A range of 4 to 8 with multiplier 1.5 yields 6 to 12.
        /// </summary>
        public float InfectedLifetime()
        {
            float baseValue = Random.Range(_config.infectedLifetime.x, _config.infectedLifetime.y);
            float multiplier = _runtime != null ? Mathf.Max(0.1f, _runtime.infectedLifetimeMultiplier) : 1f;
            return baseValue * multiplier;
        }

        public float MutatedLifetime()
        {
            float baseValue = Random.Range(_config.mutatedLifetime.x, _config.mutatedLifetime.y);
            float multiplier = _runtime != null ? Mathf.Max(0.1f, _runtime.mutatedLifetimeMultiplier) : 1f;
            return baseValue * multiplier;
        }

        /// <summary>
        /// The bonus is added to the base chance and the sum is clamped to 0–1, so 0.2 plus 0.9 is
        /// treated as a chance of 1.
        /// </summary>
        public bool RollMutation()
        {
            float bonus = _runtime != null ? _runtime.mutationChanceBonus : 0f;
            float chance = Mathf.Clamp01(_config.mutationChance + bonus);
            return Random.value < chance;
        }
    }
}
