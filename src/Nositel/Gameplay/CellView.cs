/*
 * Restyles a cell from CellVisuals whenever its state changes and sets its scale every frame.
 * While enabled it listens to Cell.StateChanged and applies the sprite, tint, sorting order and
 * scale factor for the new type. Animate multiplies the cell's size by that factor and adds a sine
 * pulse for Infected and Mutated cells.
 */
using UnityEngine;

namespace Nositel.Gameplay
{
    [RequireComponent(typeof(Cell))]
    [RequireComponent(typeof(SpriteRenderer))]
    public sealed class CellView : MonoBehaviour
    {
        [Header("Visuals")]
        [SerializeField] private CellVisuals _visuals;

        [Header("Pulse")]
        [SerializeField, Min(0f)] private float _infectedPulse = 0.08f;
        [SerializeField, Min(0f)] private float _mutatedPulse = 0.15f;
        [SerializeField, Min(0.1f)] private float _pulseSpeed = 4f;

        private int _baseSortingOrder;
        private Cell _cell;
        private SpriteRenderer _sr;
        private float _typeScale = 1f;
        private float _pulsePhase;

        private void Awake()
        {
            _cell = GetComponent<Cell>();
            _sr = GetComponent<SpriteRenderer>();
            // Captured once, so each Apply restores the prefab's order before dropping corpses one
            // step lower.
            _baseSortingOrder = _sr.sortingOrder;
            _pulsePhase = Random.value * 10f;
            // Styles the current type right away, before any StateChanged arrives.
            Apply(_cell.Type);
        }

        private void OnEnable()
        {
            _cell.StateChanged += OnStateChanged;
        }

        private void OnDisable()
        {
            _cell.StateChanged -= OnStateChanged;
        }

        private void Update()
        {
            Animate();
        }

        private void OnStateChanged(Cell cell, CellType from, CellType to)
        {
            Apply(to);
        }

        private void Apply(CellType type)
        {
            if (_visuals == null) return;
            if (!_visuals.TryGet(type, out var sprite, out var tint, out var scale)) return;

            if (sprite != null) _sr.sprite = sprite;
            _sr.sortingOrder = _baseSortingOrder;
            if (type == CellType.Dead) _sr.sortingOrder -= 1; // corpse behind living cells
            _sr.color = tint;
            _typeScale = scale;
            _pulsePhase = Random.value * 10f;
        }

        private void Animate()
        {
            // This overwrites the scale that Cell.SetSize wrote, so the displayed scale is the
            // size times the entry's scale factor.
            float baseScale = _cell.Size * _typeScale;

            float pulse = 0f;
            if (_cell.Type == CellType.Infected)
                pulse = _infectedPulse;
            else if (_cell.Type == CellType.Mutated)
                pulse = _mutatedPulse;
            else
            {
                transform.localScale = Vector3.one * baseScale;
                return;
            }

            _pulsePhase += Time.deltaTime * _pulseSpeed;
            // With the default mutated pulse of 0.15, the scale swings between 0.85 and 1.15 times
            // the base. At a pulse speed of 4, one cycle takes about 1.57 s.
            float s = 1f + Mathf.Sin(_pulsePhase) * pulse;
            transform.localScale = Vector3.one * (baseScale * s);
        }
    }
}
