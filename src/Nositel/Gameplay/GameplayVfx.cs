/*
 * Plays particle effects by id from reusable instances parented under this object. Awake builds
 * and prewarms one pool per id from the Inspector entries. Play rate-limits each id, then takes an
 * instance, places it and starts it. A coroutine stops the instance and returns it to its pool
 * once the effect's duration plus its particle lifetime has passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Nositel.Gameplay
{
    /// <summary>
    /// Small pooled VFX player.
    ///
    /// Design:
    /// - Register VFX prefabs (ParticleSystem) by VfxId in Inspector.
    /// - Call Play(...) from gameplay and pass world position.
    /// - Pool is per-id and uses the same root transform.
    /// - Each spawn schedules automatic return based on main ParticleSystem duration.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class GameplayVfx : MonoBehaviour
    {
        [System.Serializable]
        public sealed class Entry
        {
            public VfxId id;

            public ParticleSystem prefab;

            /// <summary>
            /// Instances created up front in Awake, so early plays don't need to instantiate.
            /// </summary>
            [Min(0)] public int prewarm = 8;

            /// <summary>
            /// Minimum seconds between two plays of the same id; 0 disables the limit.
            /// </summary>
            [Min(0f)] public float minInterval = 0.05f;
        }

        [SerializeField] private Entry[] _entries;

        private readonly Dictionary<VfxId, Pool> _pools = new Dictionary<VfxId, Pool>();
        private readonly Dictionary<VfxId, float> _nextAllowedAt = new Dictionary<VfxId, float>();

        private void Awake()
        {
            _pools.Clear();
            _nextAllowedAt.Clear();

            if (_entries == null) return;

            for (int i = 0; i < _entries.Length; i++)
            {
                var e = _entries[i];
                if (e == null || e.prefab == null) continue;
                // When ids repeat, the first entry with a prefab builds the pool and later entries
                // are skipped.
                if (_pools.ContainsKey(e.id)) continue;

                var pool = new Pool(e.prefab, transform);
                _pools.Add(e.id, pool);
                _nextAllowedAt[e.id] = 0f;

                // All are taken before any is released, so each Get creates a new instance.
                var warm = new ParticleSystem[e.prewarm];
                for (int p = 0; p < e.prewarm; p++)
                    warm[p] = pool.Get();
                for (int p = 0; p < e.prewarm; p++)
                    pool.Release(warm[p]);
            }
        }

        public void Play(VfxId id, Vector3 worldPos)
        {
            if (!_pools.TryGetValue(id, out var pool)) return;

            float minInterval = GetMinInterval(id);
            // With 0.05, a play at 1.00 s blocks others until 1.05 s; blocked calls are dropped,
            // not queued.
            if (minInterval > 0f && Time.time < _nextAllowedAt[id]) return;
            _nextAllowedAt[id] = Time.time + minInterval;

            var ps = pool.Get();
            var t = ps.transform;
            t.SetPositionAndRotation(worldPos, Quaternion.identity);
            t.localScale = Vector3.one;
            ps.gameObject.SetActive(true);

            ps.Play(true);

            float duration = GetSystemDuration(ps);
            StartCoroutine(ReturnAfter(ps, pool, duration));
        }

        private float GetMinInterval(VfxId id)
        {
            if (_entries == null) return 0f;
            for (int i = 0; i < _entries.Length; i++)
            {
                var e = _entries[i];
                if (e != null && e.id == id) return Mathf.Max(0f, e.minInterval);
            }
            return 0f;
        }

        private static float GetSystemDuration(ParticleSystem ps)
        {
            var main = ps.main;
            // Curve modes fall back to 1 s. A duration of 1 with a lifetime between 0.5 and 0.8
            // keeps the instance out for 1.8 s.
            float life = main.startLifetime.mode switch
            {
                ParticleSystemCurveMode.Constant => main.startLifetime.constant,
                ParticleSystemCurveMode.TwoConstants => main.startLifetime.constantMax,
                _ => 1f,
            };
            return Mathf.Max(0.05f, main.duration + life);
        }

        private IEnumerator ReturnAfter(ParticleSystem ps, Pool pool, float seconds)
        {
            // WaitForSeconds follows scaled time, so returns wait while Time.timeScale is 0.
            yield return new WaitForSeconds(seconds);
            // The instance may have been destroyed while waiting; in that case it is not returned.
            if (ps == null) yield break;

            // Clearing removes leftover particles, so a reused instance starts empty.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            pool.Release(ps);
        }

        /// <summary>
        /// Unbounded stack of inactive instances for one prefab.
        /// </summary>
        private sealed class Pool
        {
            private readonly ParticleSystem _prefab;
            private readonly Transform _root;
            private readonly Stack<ParticleSystem> _stack = new Stack<ParticleSystem>();

            public Pool(ParticleSystem prefab, Transform root)
            {
                _prefab = prefab;
                _root = root;
            }

            public ParticleSystem Get()
            {
                if (_stack.Count > 0)
                {
                    var inst = _stack.Pop();
                    // A destroyed instance popped from the stack is dropped and replaced by a new
                    // one.
                    if (inst != null) return inst;
                }

                var created = Object.Instantiate(_prefab, _root);
                // New instances start inactive; Play activates them.
                created.gameObject.SetActive(false);
                return created;
            }

            public void Release(ParticleSystem ps)
            {
                if (ps == null) return;
                ps.gameObject.SetActive(false);
                // Puts the instance back under the pool root; false keeps its local values rather
                // than its world pose.
                ps.transform.SetParent(_root, false);
                _stack.Push(ps);
            }
        }
    }
}
