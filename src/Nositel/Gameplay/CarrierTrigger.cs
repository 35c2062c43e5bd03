using UnityEngine;

namespace Nositel.Gameplay
{
    /// <summary>
    /// Handles carrier contact with cells: it collects corpses, infects healthy cells and may
    /// mutate infected ones. Initialize must run first, or every contact logs an error.
    /// </summary>
    public sealed class CarrierTrigger : MonoBehaviour
    {
        private InfectionSystem _infection;
        private GameController _game;
        private GameplayVfx _vfx;

        public void Initialize(InfectionSystem infection, GameController game, GameplayVfx vfx)
        {
            _infection = infection;
            _game = game;
            _vfx = vfx;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            Handle(other);
        }

        /// <summary>
        /// Stay repeats the handling every physics step while cells overlap, so a corpse that
        /// becomes collectable under the carrier is still picked up. An infected cell rolls for
        /// mutation once a contact, on enter, so stay skips it.
        /// </summary>
        private void OnTriggerStay2D(Collider2D other)
        {
            if (other.TryGetComponent<Cell>(out var cell) && cell.Type == CellType.Infected) return;
            Handle(other);
        }

        private void Handle(Collider2D other)
        {
            if (!other.TryGetComponent<Cell>(out var cell)) return;

            if (_infection == null || _game == null)
            {
                Debug.LogError("CarrierTrigger is not initialized (infection/game is null).", this);
                return;
            }

            // Carrier collects corpses.
            if (cell.Type == CellType.Dead)
            {
                // A corpse that is not collectable yet is skipped. The stay callback keeps
                // retrying until EnableCollection sets the flag.
                if (!cell.CanBeCollected) return;
                _game.TryCollectCorpse(cell);
                return;
            }

            if (cell.Type == CellType.Healthy)
            {
                cell.Infect(_infection.InfectedLifetime(), mutated: false, infectedByCarrier: true);
                _game.RegisterInfection();
                _vfx?.Play(VfxId.Infect, cell.transform.position);
                return;
            }

            // Carrier can also mutate already-infected cells.
            if (cell.Type == CellType.Infected)
            {
                // Cells the carrier infected itself never roll for mutation here. Mutate also sets
                // this flag, so a cell is mutated by the carrier at most once.
                if (cell.InfectedByCarrier) return;
                if (_infection.RollMutation())
                {
                    cell.Mutate(_infection.MutatedLifetime());
                    _game.RegisterMutation();
                    _vfx?.Play(VfxId.Infect, cell.transform.position);
                }
            }
        }
    }
}
