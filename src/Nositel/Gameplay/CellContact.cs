/*
 * Passes every trigger contact between this cell and another cell to GameController.TryReproduce,
 * which decides the outcome.
 */
using UnityEngine;

namespace Nositel.Gameplay
{
    [RequireComponent(typeof(Cell))]
    public sealed class CellContact : MonoBehaviour
    {
        private GameController _game;
        private Cell _cell;

        public void Initialize(GameController game)
        {
            _game = game;
            _cell = GetComponent<Cell>();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Contacts before Initialize are ignored, since both references are set there.
            if (_game == null || _cell == null) return;
            if (!other.TryGetComponent<Cell>(out var otherCell)) return;

            // Reproduction is handled by GameController.
            _game.TryReproduce(_cell, otherCell);
        }
    }
}
