/*
 * Keeps inactive cell instances in a first-in, first-out queue. Awake fills the queue to the
 * prewarm count, Get hands out the oldest instance as active, and Release resets a cell and queues
 * it again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Nositel.Gameplay
{
    /// <summary>
    /// Reuses cell GameObjects instead of Instantiate/Destroy.
    /// </summary>
    public sealed class CellPool : MonoBehaviour
    {
        [SerializeField] private Cell _prefab;
        [SerializeField] private Transform _root;
        [SerializeField, Min(0)] private int _prewarm = 200;

        private readonly Queue<Cell> _pool = new Queue<Cell>();

        private void Awake()
        {
            if (_root == null) _root = transform;
            Prewarm();
        }

        private void Prewarm()
        {
            if (_prefab == null) return;
            // The loop starts from the current count, so only the shortfall up to the prewarm
            // count is created.
            for (int i = _pool.Count; i < _prewarm; i++)
            {
                var c = Instantiate(_prefab, _root);
                c.gameObject.SetActive(false);
                _pool.Enqueue(c);
            }
        }

        public Cell Get()
        {
            if (_prefab == null) return null;
            // An empty queue grows the pool with a new instance instead of failing; Get does not
            // call Initialize.
            var c = _pool.Count > 0 ? _pool.Dequeue() : Instantiate(_prefab, _root);
            c.gameObject.SetActive(true);
            return c;
        }

        public void Release(Cell c)
        {
            // Null releases are ignored.
            if (c == null) return;
            c.ResetForPool();
            c.transform.SetParent(_root);
            c.gameObject.SetActive(false);
            _pool.Enqueue(c);
        }
    }
}
