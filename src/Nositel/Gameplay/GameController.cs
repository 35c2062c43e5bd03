/*
 * Runs one round of the cell simulation. StartNewRun clears the previous round, spawns the carrier
 * at once and ramps cells in over three seconds of real time. Update drives the alternating
 * antibody phase and checks the win fraction. Cells report their own type transitions through
 * StateChanged, which keeps the antibody list and the per-type counters current. The public Try
 * methods are the entry points for reproduction, corpse collection, mutant feeding and lifetime
 * purchases. Counter changes are announced through StatsChanged, and Biomass carries over between
 * rounds because cleanup never resets it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Nositel.Gameplay
{
    public sealed class GameController : MonoBehaviour
    {
        /// <summary>
        /// Handle of the running SpawnCellsGradually coroutine. It is null once the ramp has
        /// finished or been stopped, so each stop site tests it before calling StopCoroutine.
        /// </summary>
        private Coroutine _spawnCo;

        [Header("Refs")]
        [SerializeField] private GameConfig _config;
        [SerializeField] private InfectionSystem _infection;
        [SerializeField] private Spawner _spawner;
        [SerializeField] private WorldBounds _bounds;
        [SerializeField] private GameplayVfx _vfx;

        [Header("Runtime (Upgrades)")]
        [SerializeField] private RuntimeConfig _runtime;

        /// <summary>
        /// Every cell registered this round, including dead ones and corpses that were only
        /// deactivated. Entries leave only in CleanupRunObjectsOnly, and Count is also the figure
        /// checked against maxCells in TryReproduce.
        /// </summary>
        private readonly List<Cell> _cells = new List<Cell>();
        /// <summary>
        /// Candidates for antibody kills. A cell is added without duplicates when it turns Infected
        /// or Mutated, and AntibodiesTick prunes it once it is null or has left those states.
        /// </summary>
        private readonly List<Cell> _infectedOrMutated = new List<Cell>();

        private Carrier _carrier;
        private bool _isRunning;
        private bool _antibodiesActive;
        /// <summary>
        /// Set by EndGame and cleared only by StartNewRun. It makes EndGame act once and stops the
        /// spawn coroutine between two spawns in the same frame.
        /// </summary>
        private bool _hasEnded;
        /// <summary>
        /// Both are Time.time stamps, and only the one for the current phase is meaningful: the
        /// next start while antibodies are off, the end while they are on.
        /// </summary>
        private float _nextAntibodiesAt;
        private float _antibodiesEndAt;

        public event Action StatsChanged;
        public event Action<bool> AntibodiesChanged;
        public event Action GameEnded;
        public event Action BiomassCollected;

        public int HealthyCount { get; private set; }
        public int InfectedCount { get; private set; }
        public int MutatedCount { get; private set; }
        public int DeadCount { get; private set; }
        public int TotalCount { get; private set; }
        public int Biomass { get; private set; }
        public int Infections { get; private set; }
        public int Mutations { get; private set; }
        public float GameTime { get; private set; }

        public bool AntibodiesActive => _antibodiesActive;
        public bool IsRunning => _isRunning;
        public Carrier Carrier => _carrier;

        private void Update()
        {
            if (!_isRunning)
                return;

            GameTime += Time.deltaTime;

            // Phase switches compare against scaled Time.time, and GameTime grows by scaled
            // deltaTime, so both halt while timeScale is zero.
            if (!_antibodiesActive && Time.time >= _nextAntibodiesAt)
                SetAntibodies(true);

            if (_antibodiesActive && Time.time >= _antibodiesEndAt)
                SetAntibodies(false);

            if (_antibodiesActive)
                AntibodiesTick();

            // The round ends when the dead share reaches deadFractionToWin. With 50 cells
            // registered and a threshold of 0.6, the 30th death ends it. Collected corpses stay in
            // the list and still count as dead, and the TotalCount test avoids dividing by zero
            // before any cell exists.
            if (TotalCount > 0 && (float)DeadCount / TotalCount >= _config.deadFractionToWin)
                EndGame();
        }

        private void FixedUpdate()
        {
            if (!_isRunning)
                return;

            // Without a WorldBounds reference a fixed rectangle is used, spanning x from -8 to 8
            // and y from -4.5 to 4.5.
            Rect bounds = _bounds != null ? _bounds.Bounds : new Rect(-8f, -4.5f, 16f, 9f);

            if (_carrier != null)
                _carrier.BounceIn(bounds);

            for (int i = 0; i < _cells.Count; i++)
            {
                Cell cell = _cells[i];
                // Collected or eaten corpses are deactivated but stay in the list, so inactive
                // cells are skipped rather than bounced.
                if (cell == null || !cell.gameObject.activeInHierarchy)
                    continue;
                cell.BounceIn(bounds);
            }
        }

        public void SetBiomass(int biomass)
        {
            // Negative input is stored as 0, and listeners are notified even when the value does
            // not change.
            Biomass = Mathf.Max(0, biomass);
            StatsChanged?.Invoke();
        }

        public void StartNewRun()
        {
            // Releases the previous round's cells and carrier first. Biomass is not reset, so the
            // start bonus below adds to what is already held: 40 held plus a bonus of 10 starts
            // the round at 50.
            CleanupRunObjectsOnly();

            _hasEnded = false;
            _isRunning = true;
            _antibodiesActive = false;

            Infections = 0;
            Mutations = 0;
            GameTime = 0f;
            SetBiomass(Biomass + (_runtime != null ? _runtime.startBiomassBonus : 0));

            if (_spawnCo != null)
            {
                StopCoroutine(_spawnCo);
                _spawnCo = null;
            }

            // The spawner is bound before any spawn call. The carrier is created right away, while
            // cells arrive later through the coroutine.
            _spawner.Bind(this, _infection);
            _carrier = _spawner.SpawnCarrierOnly(_config);

            TotalCount = 0;
            RecountAll();

            // The first antibody phase comes one full interval after the start, and listeners are
            // told the phase is off before any cells appear.
            _nextAntibodiesAt = Time.time + _config.antibodiesInterval;
            AntibodiesChanged?.Invoke(false);
            StatsChanged?.Invoke();

            _spawnCo = StartCoroutine(SpawnCellsGradually());
        }

        /// <summary>
        /// Ramps the population linearly over 3 seconds of unscaled time, spawning each frame as
        /// many cells as the elapsed share calls for. With cellCount 60, at 1.5 s the progress is
        /// 0.5 and the total reaches 30. Unscaled time keeps the ramp moving while timeScale is
        /// zero.
        /// </summary>
        private IEnumerator SpawnCellsGradually()
        {
            float start = Time.unscaledTime;
            int spawned = 0;
            // A negative cellCount is treated as zero, so the loop is skipped and only the final
            // recount runs.
            int target = Mathf.Max(0, _config.cellCount);

            while (spawned < target)
            {
                if (!_isRunning || _hasEnded)
                    yield break;

                float progress = Mathf.Clamp01((Time.unscaledTime - start) / 3f);
                int shouldHave = Mathf.FloorToInt(target * progress);

                while (spawned < shouldHave)
                {
                    if (!_isRunning || _hasEnded)
                        yield break;

                    Cell cell = _spawner.SpawnOneFromPool(_config);
                    RegisterSpawnedCell(cell);
                    spawned++;
                }

                StatsChanged?.Invoke();
                yield return null;
            }

            // A last recount and notice follow the final spawn. Clearing the handle afterwards
            // tells the stop sites that no coroutine is running.
            RecountAll();
            StatsChanged?.Invoke();
            _spawnCo = null;
        }

        public void RegisterInfection()
        {
            Infections++;
            StatsChanged?.Invoke();
        }

        public void RegisterMutation()
        {
            Mutations++;
            StatsChanged?.Invoke();
        }

        public bool TrySpendBiomass(int amount)
        {
            // Zero or negative amounts succeed without changing Biomass or raising StatsChanged.
            // Otherwise the whole amount is taken or nothing is: with 10 held, a cost of 15
            // returns false and leaves 10.
            if (amount <= 0)
                return true;

            if (Biomass < amount)
                return false;

            Biomass -= amount;
            StatsChanged?.Invoke();
            return true;
        }

        public bool TryExtendLifetime(Cell target, float addSeconds, int biomassCost)
        {
            // Every check comes before TrySpendBiomass, so a stopped round, a healthy or dead
            // target or a non-positive duration costs nothing.
            if (!_isRunning || target == null)
                return false;

            if (target.Type != CellType.Infected && target.Type != CellType.Mutated)
                return false;

            if (addSeconds <= 0f)
                return false;

            if (!TrySpendBiomass(biomassCost))
                return false;

            target.AddLifetime(addSeconds);
            StatsChanged?.Invoke();
            return true;
        }

        public void ForceDisableAntibodies()
        {
            // Ending the phase early through SetAntibodies also schedules the next phase a full
            // interval from now.
            if (_antibodiesActive)
                SetAntibodies(false);
        }

        /// <summary>
        /// Two distinct healthy cells, both able to reproduce and at least reproduceMinSize, each
        /// give up half their size to spawn one healthy cell at their midpoint.
        /// </summary>
        public void TryReproduce(Cell a, Cell b)
        {
            if (!_isRunning)
                return;

            if (a == null || b == null || a == b)
                return;

            if (a.Type != CellType.Healthy || b.Type != CellType.Healthy)
                return;

            // The cap counts every cell registered this round, dead and collected ones included.
            if (_cells.Count >= _config.maxCells)
                return;

            if (!a.CanReproduce || !b.CanReproduce)
                return;

            if (a.Size < _config.reproduceMinSize || b.Size < _config.reproduceMinSize)
                return;

            Vector3 spawn = (a.transform.position + b.transform.position) * 0.5f;

            // Sizes 1.0 and 1.2 become 0.5 and 0.6, with the config's minimum and maximum passed
            // to SetSize. Both parents then receive reproduceCooldown through MarkReproduced.
            a.SetSize(a.Size * 0.5f, _config.minCellSize, _config.maxCellSize);
            b.SetSize(b.Size * 0.5f, _config.minCellSize, _config.maxCellSize);
            a.MarkReproduced(_config.reproduceCooldown);
            b.MarkReproduced(_config.reproduceCooldown);

            Cell newCell = _spawner.SpawnSingleHealthy(_config, spawn);
            RegisterSpawnedCell(newCell);

            if (_vfx != null)
                _vfx.Play(VfxId.Reproduce, spawn);

            RecountAll();
            StatsChanged?.Invoke();
        }

        private void RegisterSpawnedCell(Cell cell)
        {
            // Null results from the spawner are ignored. Each registered cell adds to TotalCount
            // and is watched through StateChanged until cleanup unsubscribes it. Its CellContact,
            // when present, is given this controller.
            if (cell == null)
                return;

            _cells.Add(cell);
            TotalCount++;
            cell.StateChanged += OnCellStateChanged;

            if (cell.TryGetComponent(out CellContact contact))
                contact.Initialize(this);
        }

        /// <summary>
        /// Called by a registered cell on each type change. Infected and mutated cells join the
        /// antibody list, and a new corpse becomes collectable and plays the death effect. The
        /// counters are then rebuilt from scratch rather than adjusted using from and to.
        /// </summary>
        private void OnCellStateChanged(Cell cell, CellType from, CellType to)
        {
            if (to == CellType.Infected || to == CellType.Mutated)
                TrackInfected(cell);

            if (to == CellType.Dead)
            {
                cell.EnableCollection();
                if (_vfx != null)
                    _vfx.Play(VfxId.Death, cell.transform.position);
            }

            RecountAll();
            StatsChanged?.Invoke();
        }

        private void TrackInfected(Cell cell)
        {
            if (!_infectedOrMutated.Contains(cell))
                _infectedOrMutated.Add(cell);
        }

        private void AntibodiesTick()
        {
            // The per-second kill rate becomes a per-frame chance: a rate of 0.5 with multiplier 1
            // at 60 fps gives about 0.0083 per cell per frame. The runtime multiplier is floored
            // at 0.05.
            float multiplier = _runtime != null ? Mathf.Max(0.05f, _runtime.antibodiesKillRateMultiplier) : 1f;
            float killProbability = _config.antibodiesKillRatePerSecond * multiplier * Time.deltaTime;

            // Iterates backwards so RemoveAt does not skip the entry that slides into the freed
            // index.
            for (int i = _infectedOrMutated.Count - 1; i >= 0; i--)
            {
                Cell cell = _infectedOrMutated[i];
                if (cell == null ||
                    (cell.Type != CellType.Infected && cell.Type != CellType.Mutated))
                {
                    _infectedOrMutated.RemoveAt(i);
                    continue;
                }

                // A killed cell is not removed here. The null-or-type check above drops it on a
                // later tick once it has left the infected and mutated states.
                if (UnityEngine.Random.value < killProbability)
                {
                    if (_vfx != null)
                        _vfx.Play(VfxId.AntibodiesKill, cell.transform.position);
                    cell.Kill(DeathCause.Antibodies);
                }
            }

            StatsChanged?.Invoke();
        }

        /// <summary>
        /// Each switch schedules the opposite one from the current time. With interval 20 and
        /// duration 5, a round started at 0 has antibodies from 20 to 25 and again from 45.
        /// </summary>
        private void SetAntibodies(bool active)
        {
            _antibodiesActive = active;

            if (active)
                _antibodiesEndAt = Time.time + _config.antibodiesDuration;
            else
                _nextAntibodiesAt = Time.time + _config.antibodiesInterval;

            AntibodiesChanged?.Invoke(active);
        }

        private void EndGame()
        {
            // The guard keeps repeated win checks from ending the round twice. Stats and GameEnded
            // are raised while the cells are still registered, so listeners read the final counts
            // before cleanup zeroes them.
            if (_hasEnded)
                return;

            _hasEnded = true;
            _isRunning = false;

            if (_spawnCo != null)
            {
                StopCoroutine(_spawnCo);
                _spawnCo = null;
            }

            RecountAll();
            StatsChanged?.Invoke();
            GameEnded?.Invoke();

            CleanupRunObjectsOnly();
        }

        /// <summary>
        /// Rebuilds the four per-type counters from the list. TotalCount is left alone, and null
        /// entries and any other type are not counted.
        /// </summary>
        private void RecountAll()
        {
            HealthyCount = 0;
            InfectedCount = 0;
            MutatedCount = 0;
            DeadCount = 0;

            for (int i = 0; i < _cells.Count; i++)
            {
                Cell cell = _cells[i];
                if (cell == null)
                    continue;

                switch (cell.Type)
                {
                    case CellType.Healthy:
                        HealthyCount++;
                        break;
                    case CellType.Infected:
                        InfectedCount++;
                        break;
                    case CellType.Mutated:
                        MutatedCount++;
                        break;
                    case CellType.Dead:
                        DeadCount++;
                        break;
                }
            }
        }

        /// <summary>
        /// Unsubscribes each cell before handing it back to the spawner's pool and clears its
        /// pool-release binding, so a reused cell no longer reports to this round. The carrier is
        /// destroyed instead of pooled. Biomass, Infections, Mutations and GameTime are not touched
        /// here.
        /// </summary>
        private void CleanupRunObjectsOnly()
        {
            if (_spawnCo != null)
            {
                StopCoroutine(_spawnCo);
                _spawnCo = null;
            }

            for (int i = 0; i < _cells.Count; i++)
            {
                Cell cell = _cells[i];
                if (cell == null)
                    continue;

                cell.StateChanged -= OnCellStateChanged;
                cell.BindPoolRelease(null);
                _spawner.ReleaseCell(cell);
            }

            _cells.Clear();
            _infectedOrMutated.Clear();

            if (_carrier != null)
            {
                Destroy(_carrier.gameObject);
                _carrier = null;
            }

            TotalCount = 0;
            HealthyCount = 0;
            InfectedCount = 0;
            MutatedCount = 0;
            DeadCount = 0;
        }

        /// <summary>
        /// A corpse yields biomass once, since TryConsumeCollection refuses repeats. The gain is
        /// biomassPerCorpse times the multiplier, rounded: a base of 10 with multiplier 1.3 gives
        /// 13. The corpse is only deactivated, so it keeps counting toward the dead fraction.
        /// </summary>
        public void TryCollectCorpse(Cell cell)
        {
            if (!_isRunning || cell == null)
                return;

            if (cell.Type != CellType.Dead)
                return;

            if (!cell.TryConsumeCollection())
                return;

            int baseGain = Mathf.Max(0, _config.biomassPerCorpse);
            float multiplier = _runtime != null ? Mathf.Max(0f, _runtime.biomassGainMultiplier) : 1f;
            Biomass += Mathf.RoundToInt(baseGain * multiplier);
            BiomassCollected?.Invoke();
            StatsChanged?.Invoke();

            cell.gameObject.SetActive(false);
        }

        /// <summary>
        /// A mutant consumes a corpse, which is deactivated but still counted as dead. The mutant
        /// is reset with a random heading at cellSpeed and the config's size and growth values, and
        /// a healthy cell appears 0.2 units away. No biomass is added, though BiomassCollected is
        /// still raised.
        /// </summary>
        public void TryMutantEatCorpse(Cell mutant, Cell corpse)
        {
            if (!_isRunning)
                return;

            if (mutant == null || corpse == null)
                return;

            if (mutant.Type != CellType.Mutated)
                return;

            if (corpse.Type != CellType.Dead)
                return;

            if (!corpse.TryConsumeCollection())
                return;

            corpse.gameObject.SetActive(false);

            Vector2 dir = UnityEngine.Random.insideUnitCircle;
            // insideUnitCircle can return a near-zero vector that cannot be normalised, so such a
            // draw falls back to the right.
            if (dir.sqrMagnitude < 0.0001f)
                dir = Vector2.right;
            dir.Normalize();

            mutant.Initialize(dir * _config.cellSpeed, _config.minCellSize, _config.minCellSize, _config.maxCellSize, _config.healthyGrowPerSecond);

            Vector3 spawn = mutant.transform.position + (Vector3)(UnityEngine.Random.insideUnitCircle.normalized * 0.2f);

            Cell cell = _spawner.SpawnSingleHealthy(_config, spawn);
            RegisterSpawnedCell(cell);

            RecountAll();
            StatsChanged?.Invoke();

            BiomassCollected?.Invoke();
        }
    }
}
