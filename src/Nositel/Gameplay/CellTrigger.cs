/*
 * Handles this cell's trigger contacts with other cells, with each action limited by its own
 * cooldown. A Mutated cell asks GameController to eat a collectable corpse. An Infected or Mutated
 * cell infects Healthy ones: Infected sources pass on a plain infection with the infected
 * lifetime, and Mutated sources pass on mutation with the mutated lifetime. Initialize must supply
 * the infection system and game controller first; without them contacts only log an error.
 */
using UnityEngine;

namespace Nositel.Gameplay
{
    [RequireComponent(typeof(Cell))]
    public sealed class CellTrigger : MonoBehaviour
    {
        [Header("Cooldowns")]
        [SerializeField, Min(0f)] private float _infectCooldown = 0.2f;
        [SerializeField, Min(0f)] private float _eatCorpseCooldown = 0.25f;

        private InfectionSystem _infection;
        private GameController _game;
        private GameplayVfx _vfx;

        private Cell _cell;

        private float _nextInfectAt;
        private float _nextEatAt;

        public void Initialize(InfectionSystem infection, GameController game, GameplayVfx vfx)
        {
            _infection = infection;
            _game = game;
            _vfx = vfx;
        }

        private void Awake()
        {
            _cell = GetComponent<Cell>();
        }

        private void OnEnable()
        {
            // Cleared on enable so that a re-enabled cell starts with no pending cooldown.
            _nextInfectAt = 0f;
            _nextEatAt = 0f;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (_cell.Type == CellType.Dead) return;
            if (_infection == null || _game == null)
            {
                Debug.LogError("CellTrigger is not initialized (infection/game is null).", this);
                return;
            }
            if (!other.TryGetComponent<Cell>(out var otherCell)) return;

            // Mutated cell can consume a corpse.
            if (_cell.Type == CellType.Mutated && otherCell.Type == CellType.Dead && otherCell.CanBeCollected)
            {
                // The eat cooldown is set before the call, so a failed attempt still blocks the
                // next one for 0.25 s by default.
                if (Time.time < _nextEatAt) return;
                _nextEatAt = Time.time + _eatCorpseCooldown;
                _game.TryMutantEatCorpse(_cell, otherCell);
                return;
            }

            // Only healthy cells can be infected.
            if (otherCell.Type == CellType.Dead) return;

            // The infect cooldown also starts when the target isn't Healthy or this cell is
            // Healthy, because TryInfect checks the types only afterwards; further contacts within
            // 0.2 s are then skipped.
            if (Time.time < _nextInfectAt) return;
            _nextInfectAt = Time.time + _infectCooldown;

            TryInfect(_cell, otherCell);
        }

        private void TryInfect(Cell source, Cell target)
        {
            if (target.Type != CellType.Healthy) return;

            if (source.Type == CellType.Infected)
            {
                target.Infect(_infection.InfectedLifetime(), mutated: false, infectedByCarrier: false);
                _vfx?.Play(VfxId.Infect, target.transform.position);
                _game.RegisterInfection();
                return;
            }

            if (source.Type == CellType.Mutated)
            {
                target.Infect(_infection.MutatedLifetime(), mutated: true, infectedByCarrier: false);
                _vfx?.Play(VfxId.Infect, target.transform.position);
                _game.RegisterInfection();
            }
        }
    }
}
