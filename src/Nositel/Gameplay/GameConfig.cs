/*
 * Editable asset that groups the game's tuning numbers: population, corpse biomass, speeds,
 * mutation chance, lifetimes, win fraction, antibody timing, points, and healthy growth.
 */
using UnityEngine;

namespace Nositel.Gameplay
{
    [CreateAssetMenu(menuName = "Nositel/Game Config")]
    public sealed class GameConfig : ScriptableObject
    {
        [Header("Population")]
        [Min(1)] public int cellCount = 150;

        [Header("Biomass From Corpses")]
        [Min(0.5f)] public float corpseLifetime = 6f;
        [Min(0)] public int biomassPerCorpse = 50;

        [Header("Movement (units/sec)")]
        [Min(0f)] public float cellSpeed = 2.0f;
        [Min(0f)] public float carrierSpeed = 2.5f;

        [Header("Mutation")]
        [Range(0f, 1f)] public float mutationChance = 0.3f;

        [Header("Lifetime (seconds)")]
        public Vector2 infectedLifetime = new Vector2(6f, 12f);
        public Vector2 mutatedLifetime = new Vector2(3f, 6f);

        [Header("Win Condition")]
        [Range(0f, 1f)] public float deadFractionToWin = 0.5f;

        [Header("Antibodies")]
        [Min(0.1f)] public float antibodiesInterval = 8f;
        [Min(0.1f)] public float antibodiesDuration = 3f;
        [Range(0f, 1f)] public float antibodiesKillRatePerSecond = 0.15f;

        [Header("Points")]
        [Min(0)] public int pointsPerInfection = 10;
        [Min(0)] public int pointsPerMutation = 25;
        [Min(0)] public int pointsPerDeath = 50;
        [Min(0)] public int pointsPerAntibodiesKill = 20;

        [Header("Healthy Growth & Reproduction")]
        public float minCellSize = 0.5f;
        public float maxCellSize = 1f;
        public Vector2 startHealthySize = new Vector2(0.5f, 1f);
        public float healthyGrowPerSecond = 0.06f;
        public float reproduceMinSize = 0.95f;
        public float reproduceCooldown = 5f;
        public int maxCells = 250;
    }
}
