/*
 * Holds upgrade multipliers and bonuses as an asset that InfectionSystem and GameController read
 * when it is assigned, each applying its own floor on top. ResetToDefaults restores neutral
 * values, and Clamp forces them into fixed ranges.
 */
using UnityEngine;

namespace Nositel.Gameplay
{
    [CreateAssetMenu(menuName = "Nositel/Runtime Config", fileName = "RuntimeConfig")]
    public sealed class RuntimeConfig : ScriptableObject
    {
        [Header("Carrier")]
        [Min(0.1f)] public float carrierTurnSpeedMultiplier = 1f;

        [Header("Infection")]
        [Min(0.1f)] public float infectedLifetimeMultiplier = 1f;
        [Min(0.1f)] public float mutatedLifetimeMultiplier = 1f;
        [Tooltip("Additive bonus. Final chance = base + bonus")]
        [Range(0f, 1f)] public float mutationChanceBonus = 0f;

        [Header("Antibodies")]
        [Tooltip("Final kill rate = base * multiplier")]
        [Range(0.05f, 2f)] public float antibodiesKillRateMultiplier = 1f;

        [Header("Economy")]
        [Tooltip("Final biomass = base * multiplier")]
        [Range(0.1f, 5f)] public float biomassGainMultiplier = 1f;
        [Tooltip("Added at the start of a run")]
        [Min(0)] public int startBiomassBonus = 0;

        public void ResetToDefaults()
        {
            // Every multiplier returns to 1 and both bonuses to 0, which leaves each upgrade
            // without effect.
            carrierTurnSpeedMultiplier = 1f;
            infectedLifetimeMultiplier = 1f;
            mutatedLifetimeMultiplier = 1f;
            mutationChanceBonus = 0f;
            antibodiesKillRateMultiplier = 1f;
            biomassGainMultiplier = 1f;
            startBiomassBonus = 0;
        }

        public void Clamp()
        {
            // Clamp's ranges differ from the inspector ranges. An antibody multiplier of 0.05
            // becomes 0.1, a biomass multiplier of 0.1 becomes 0.25, and a mutation bonus of 0.9
            // is cut to 0.75.
            carrierTurnSpeedMultiplier = Mathf.Clamp(carrierTurnSpeedMultiplier, 0.3f, 3f);
            infectedLifetimeMultiplier = Mathf.Clamp(infectedLifetimeMultiplier, 0.3f, 5f);
            mutatedLifetimeMultiplier = Mathf.Clamp(mutatedLifetimeMultiplier, 0.3f, 5f);
            mutationChanceBonus = Mathf.Clamp(mutationChanceBonus, 0f, 0.75f);
            antibodiesKillRateMultiplier = Mathf.Clamp(antibodiesKillRateMultiplier, 0.1f, 2f);
            biomassGainMultiplier = Mathf.Clamp(biomassGainMultiplier, 0.25f, 5f);
            startBiomassBonus = Mathf.Max(0, startBiomassBonus);
        }
    }
}
