/*
 * Places one carrier and a configured number of healthy cells at random points inside a padded
 * world rectangle. Cells come from a CellPool when one is assigned; otherwise they are
 * instantiated from the prefab. Bind should run before spawning, because cell contact and trigger
 * wiring is skipped while the game controller is null. Every spawned cell receives ReleaseCell as
 * its release callback, which returns it to the pool or destroys it. The rectangle comes from
 * WorldBounds, or from a fixed 16x9 fallback centred on the origin.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Nositel.Gameplay
{
    /// <summary>
    /// Спавнит клетки и носителя, пулит Cell (когда CellPool назначен), инициализирует триггеры клеток и носителя.
    /// </summary>
    public sealed class Spawner : MonoBehaviour
    {
        [Header("Scene")]
        [SerializeField] private WorldBounds _bounds;

        [Header("Prefabs")]
        [SerializeField] private Cell _cellPrefab;
        [SerializeField] private Carrier _carrierPrefab;

        [Header("Hierarchy (optional)")]
        [SerializeField] private Transform _cellsRoot;
        [SerializeField] private Transform _carrierRoot;

        [Header("Spawn")]
        [SerializeField, Min(0f)] private float _spawnPadding = 0.25f;

        [SerializeField] private GameplayVfx _vfx;
        /// <summary>
        /// When null, cells are instantiated from _cellPrefab and destroyed on release instead of
        /// being pooled.
        /// </summary>
        [SerializeField] private CellPool _cellPool;

        /// <summary>
        /// Set only by Bind; while null, SpawnCell leaves CellContact and CellTrigger
        /// uninitialized.
        /// </summary>
        private GameController _game;
        private InfectionSystem _infection;

        public void Bind(GameController game, InfectionSystem infection)
        {
            _game = game;
            _infection = infection;
        }

        /// <summary>
        /// The carrier is created before the cells; a zero or negative cellCount yields an empty
        /// list, and entries are null if neither a pool nor a prefab is assigned.
        /// </summary>
        public void Spawn(GameConfig config, out List<Cell> spawnedCells, out Carrier carrier)
        {
            // Mathf.Max keeps the capacity non-negative, since List throws on a negative capacity.
            spawnedCells = new List<Cell>(Mathf.Max(0, config.cellCount));
            carrier = SpawnCarrierOnly(config);

            for (int i = 0; i < config.cellCount; i++)
            {
                Cell c = SpawnOneFromPool(config);
                spawnedCells.Add(c);
            }
        }

        /// <summary>Только носитель в случайной точке.</summary>
        public Carrier SpawnCarrierOnly(GameConfig config)
        {
            Rect rect = GetBoundsRect();
            return SpawnCarrier(config, rect);
        }

        /// <summary>Одна случайная здоровая клетка из пула.</summary>
        public Cell SpawnOneFromPool(GameConfig config)
        {
            Rect rect = GetBoundsRect();
            Vector3 p = RandomPointInside(rect);
            return SpawnCell(config, p);
        }

        /// <summary>Одна здоровая клетка в указанной точке (минимальный размер).</summary>
        public Cell SpawnSingleHealthy(GameConfig config, Vector3 position)
        {
            Rect rect = GetBoundsRect();
            // An out-of-bounds request is moved to the nearest padded edge, and the size is fixed
            // at minCellSize rather than drawn from startHealthySize.
            position = ClampInside(rect, position);
            return SpawnCell(config, position, config.minCellSize);
        }

        /// <summary>
        /// Null is ignored; reparenting under the cells root keeps released cells grouped before
        /// the pool takes them back.
        /// </summary>
        public void ReleaseCell(Cell c)
        {
            if (c == null) return;

            if (_cellsRoot != null)
                c.transform.SetParent(_cellsRoot, false);

            if (_cellPool != null)
                _cellPool.Release(c);
            else
                Destroy(c.gameObject);
        }

        private Rect GetBoundsRect()
        {
            // Fallback rectangle spans x from -8 to 8 and y from -4.5 to 4.5 when no WorldBounds
            // is assigned.
            return _bounds != null ? _bounds.Bounds : new Rect(-8f, -4.5f, 16f, 9f);
        }

        private Cell SpawnCell(GameConfig config, Vector3 position, float? startSizeOverride = null)
        {
            if (_cellPool == null && _cellPrefab == null)
            {
                Debug.LogError("Spawner: Cell prefab and CellPool are not assigned.", this);
                return null;
            }

            // The pool takes priority over the prefab whenever both are assigned.
            Cell cell = _cellPool != null ? _cellPool.Get() : Instantiate(_cellPrefab);
            if (_cellsRoot != null)
                cell.transform.SetParent(_cellsRoot, false);

            cell.transform.SetPositionAndRotation(position, Quaternion.identity);
            // Lets the cell hand itself back through ReleaseCell, so pooled and instantiated cells
            // share one release path.
            cell.BindPoolRelease(ReleaseCell);

            Vector2 v = RandomVelocity(config.cellSpeed);
            // Example: with startHealthySize (0.5, 1.0) and no override, the size is a random
            // float between 0.5 and 1.0.
            float size = startSizeOverride ?? Random.Range(config.startHealthySize.x, config.startHealthySize.y);
            cell.Initialize(v, size, config.minCellSize, config.maxCellSize, config.healthyGrowPerSecond);

            if (_game != null)
            {
                if (cell.TryGetComponent(out CellContact cc))
                    cc.Initialize(_game);

                // includeInactive is true so a trigger on a disabled child is still found and
                // initialized.
                CellTrigger trig = cell.GetComponentInChildren<CellTrigger>(true);
                if (trig != null && _infection != null)
                    trig.Initialize(_infection, _game, _vfx);
            }

            return cell;
        }

        private Carrier SpawnCarrier(GameConfig config, Rect rect)
        {
            if (_carrierPrefab == null)
            {
                Debug.LogError("Spawner: Carrier prefab is not assigned.", this);
                return null;
            }

            Vector3 p = RandomPointInside(rect);
            // Parenting happens at creation; a null _carrierRoot leaves the carrier at the scene
            // root.
            Carrier carrier = Instantiate(_carrierPrefab, p, Quaternion.identity, _carrierRoot);
            Vector2 v = RandomVelocity(config.carrierSpeed);
            carrier.Initialize(v);

            CarrierTrigger trig = carrier.GetComponentInChildren<CarrierTrigger>(true);
            if (trig != null)
                trig.Initialize(_infection, _game, _vfx);

            return carrier;
        }

        private Vector3 RandomPointInside(Rect rect)
        {
            // z is fixed at 0 so every spawn stays on the XY plane that WorldBounds describes.
            float x = Random.Range(rect.xMin + _spawnPadding, rect.xMax - _spawnPadding);
            float y = Random.Range(rect.yMin + _spawnPadding, rect.yMax - _spawnPadding);
            return new Vector3(x, y, 0f);
        }

        private Vector3 ClampInside(Rect rect, Vector3 p)
        {
            float x = Mathf.Clamp(p.x, rect.xMin + _spawnPadding, rect.xMax - _spawnPadding);
            float y = Mathf.Clamp(p.y, rect.yMin + _spawnPadding, rect.yMax - _spawnPadding);
            return new Vector3(x, y, 0f);
        }

        /// <summary>
        /// Speed is floored at 0.01, so 0 gives a 0.01-magnitude velocity; a near-zero random
        /// direction falls back to Vector2.right so normalizing never divides by zero.
        /// </summary>
        private static Vector2 RandomVelocity(float speed)
        {
            speed = Mathf.Max(0.01f, speed);
            Vector2 dir = Random.insideUnitCircle;
            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.right;
            return dir.normalized * speed;
        }
    }
}
