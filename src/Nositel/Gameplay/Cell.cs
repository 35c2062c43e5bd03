/*
 * Runs one cell: a trigger-collider physics body that wanders, spins, grows while Healthy and
 * moves between the Healthy, Infected, Mutated and Dead states. Initialize must run first, since
 * it fetches the Rigidbody2D and resets state; other components then call Infect, Mutate and Kill.
 * Update counts down the state timer, killing an Infected cell or healing a Mutated one, and each
 * transition raises StateChanged. Movement randomness comes from a per-cell System.Random seeded
 * with the instance id.
 */
using System;
using UnityEngine;

namespace Nositel.Gameplay
{
    /// <summary>
    /// Initialize makes the required CircleCollider2D a trigger, so touches arrive as OnTrigger
    /// callbacks in the contact and trigger components and bodies pass through each other.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D), typeof(CircleCollider2D))]
    public sealed class Cell : MonoBehaviour
    {
        /// <summary>
        /// The arguments are the cell, its previous type and its new type. Initialize, Infect,
        /// Mutate, Kill and RecoverToHealthy raise it; ResetForPool changes the type without
        /// raising it.
        /// </summary>
        public event Action<Cell, CellType, CellType> StateChanged;

        [Header("Movement (wander)")]
        [SerializeField, Min(0.05f)] private float _directionChangeIntervalMin = 0.45f;
        [SerializeField, Min(0.05f)] private float _directionChangeIntervalMax = 1.35f;
        [SerializeField, Min(0.1f)] private float _turnSpeed = 5f;
        /// <summary>
        /// Speed is randomly scaled by this fraction on each physics step: 0.25 gives 0.75 to 1.25
        /// times the base speed.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _speedJitter = 0.25f;

        [Header("Rotation (wander)")]
        [SerializeField] private bool _rotateHealthy = true;
        [SerializeField] private bool _rotateInfected = true;
        [SerializeField] private bool _rotateMutated = true;
        [SerializeField, Min(0.05f)] private float _angularChangeIntervalMin = 0.35f;
        [SerializeField, Min(0.05f)] private float _angularChangeIntervalMax = 1.15f;
        [SerializeField, Min(0f)] private float _angularAccel = 520f;
        [SerializeField] private Vector2 _healthyAngularSpeedRange = new Vector2(-90f, 90f);
        [SerializeField] private Vector2 _infectedAngularSpeedRange = new Vector2(-220f, 220f);
        [SerializeField] private Vector2 _mutatedAngularSpeedRange = new Vector2(-300f, 300f);

        private Rigidbody2D _rb;
        private System.Action<Cell> _releaseToPool;
        private CellType _type = CellType.Healthy;
        private bool _infectedByCarrier = false;
        private float _stateTimer;
        private bool _hasStateTimer;

        private Vector2 _desiredDirection;
        private float _baseSpeed;
        private float _nextDirectionChangeAt;

        private float _desiredAngularSpeed;
        private float _nextAngularChangeAt;

        private float _speedBoostMultiplier = 1f;
        private float _speedBoostEndAt;
        private float _size = 1f;
        private float _minSize = 0.5f;
        private float _maxSize = 1f;
        private float _healthyGrowPerSecond;
        private float _nextReproduceAt;
        private System.Random _rng;
        private bool _canBeCollected;
        private DeathCause _lastDeathCause;

        public CellType Type => _type;
        public bool InfectedByCarrier => _infectedByCarrier;
        public float Size => _size;
        public bool CanReproduce => Time.time >= _nextReproduceAt;
        public bool CanBeCollected => _canBeCollected;
        public DeathCause LastDeathCause => _lastDeathCause;

        public void Initialize(Vector2 initialVelocity, float startSize, float minSize, float maxSize, float healthyGrowPerSecond)
        {
            _rb = _rb != null ? _rb : GetComponent<Rigidbody2D>();
            _rb.gravityScale = 0f;
            _rb.freezeRotation = false;
            _rb.interpolation = RigidbodyInterpolation2D.Interpolate;

            var col = GetComponent<CircleCollider2D>();
            col.isTrigger = true;

            // The generator is reseeded from the instance id on every call, so a reused cell
            // replays the same sequence of random values after each Initialize.
            _rng = new System.Random(GetInstanceID());

            // After ResetForPool the previous type is already Healthy, so the event at the end
            // still fires as Healthy to Healthy and lets listeners reapply their look.
            var prev = _type;
            _type = CellType.Healthy;
            _infectedByCarrier = false;
            _lastDeathCause = DeathCause.Natural;
            _minSize = Mathf.Clamp(minSize, 0.01f, 100f);
            _maxSize = Mathf.Max(_minSize, maxSize);
            _healthyGrowPerSecond = Mathf.Max(0f, healthyGrowPerSecond);
            SetSize(startSize, _minSize, _maxSize);
            _hasStateTimer = false;
            _speedBoostMultiplier = 1f;
            _speedBoostEndAt = 0f;
            _canBeCollected = false;

            // Speed and heading come from the given velocity: (3, 4) gives base speed 5 and
            // direction (0.6, 0.8). A near-zero velocity gives speed 0.01 and a random heading.
            _baseSpeed = Mathf.Max(0.01f, initialVelocity.magnitude);
            _desiredDirection = initialVelocity.sqrMagnitude > 0.0001f
                ? initialVelocity.normalized
                : RandomUnit();

            _rb.linearVelocity = _desiredDirection * _baseSpeed;
            // With desync, the first change time is pulled back by up to the maximum interval, so
            // new cells don't all turn together. The time may land in the past, which triggers a
            // pick on the first physics step.
            ScheduleNextDirectionChange(desync: true);
            ScheduleNextAngularChange(desync: true);

            _nextReproduceAt = Time.time + NextFloat(0f, 0.75f);

            StateChanged?.Invoke(this, prev, _type);
        }

        public void BindPoolRelease(Action<Cell> releaseToPool)
        {
            _releaseToPool = releaseToPool;
        }

        public void Infect(float lifetimeSeconds, bool mutated, bool infectedByCarrier)
        {
            // Only a Healthy cell can be infected. Calls on any other type are ignored, so
            // repeated contacts cannot reset an existing timer.
            if (_type != CellType.Healthy) return;
            var prev = _type;
            _type = mutated ? CellType.Mutated : CellType.Infected;
            _infectedByCarrier = infectedByCarrier;
            _stateTimer = Mathf.Max(0.01f, lifetimeSeconds);
            _hasStateTimer = true;
            StateChanged?.Invoke(this, prev, _type);
        }

        public void Mutate(float lifetimeSeconds)
        {
            // This works on Infected and Mutated cells. On an already Mutated cell it replaces the
            // remaining time with the new lifetime.
            if (_type == CellType.Healthy || _type == CellType.Dead) return;
            var prev = _type;
            _type = CellType.Mutated;
            _infectedByCarrier = true;
            _stateTimer = Mathf.Max(0.01f, lifetimeSeconds);
            _hasStateTimer = true;
            StateChanged?.Invoke(this, prev, _type);
        }

        public void Kill(DeathCause cause = DeathCause.Natural)
        {
            // Death is one-way: a Dead cell ignores further kills and keeps its first death cause.
            // It leaves Dead only through Initialize or ResetForPool.
            if (_type == CellType.Dead) return;
            _lastDeathCause = cause;
            var prev = _type;
            _type = CellType.Dead;
            _hasStateTimer = false;
            _infectedByCarrier = false;
            // Motion is zeroed here because FixedUpdate returns early for Dead cells and would
            // never slow them.
            _rb.linearVelocity = Vector2.zero;
            _rb.angularVelocity = 0f;
            StateChanged?.Invoke(this, prev, _type);
        }

        public void EnableCollection()
        {
            _canBeCollected = true;
        }

        /// <summary>
        /// Returns true once per EnableCollection, so one caller claims the corpse and later claims
        /// fail.
        /// </summary>
        public bool TryConsumeCollection()
        {
            if (!_canBeCollected) return false;
            _canBeCollected = false;
            return true;
        }

        public void AddLifetime(float seconds)
        {
            if (!_hasStateTimer) return;
            _stateTimer += Mathf.Max(0f, seconds);
        }

        public void MultiplyLifetime(float multiplier)
        {
            if (!_hasStateTimer) return;
            // The factor is clamped to 0.1..10: a 4 s timer times 0.5 becomes 2 s, and times 20
            // becomes 40 s.
            _stateTimer *= Mathf.Clamp(multiplier, 0.1f, 10f);
        }

        public void BoostSpeed(float multiplier, float seconds)
        {
            // A new boost replaces the previous one instead of stacking. The multiplier is clamped
            // to 1..3 and the duration to 0.1..10 s from now.
            _speedBoostMultiplier = Mathf.Clamp(multiplier, 1f, 3f);
            _speedBoostEndAt = Time.time + Mathf.Clamp(seconds, 0.1f, 10f);
        }

        public void SetSize(float size, float min, float max)
        {
            _minSize = Mathf.Clamp(min, 0.01f, 100f);
            _maxSize = Mathf.Max(_minSize, max);
            _size = Mathf.Clamp(size, _minSize, _maxSize);
            // CellView.Animate overwrites this scale every frame when that component is present.
            transform.localScale = Vector3.one * _size;
        }

        public void MarkReproduced(float cooldownSeconds)
        {
            _nextReproduceAt = Time.time + Mathf.Max(0f, cooldownSeconds);
        }

        public void BounceIn(Rect bounds)
        {
            // Hard clamp + reflect velocity so cells stay within the playfield.
            if (_type == CellType.Dead) return;

            var pos = _rb.position;
            var v = _rb.linearVelocity;
            bool changed = false;

            // Each axis is clamped to the edge and its velocity component is forced to point
            // inward. A cell at x = -0.2 with xMin 0 and v.x = -1 moves to x = 0 with v.x = 1; a
            // velocity that already points inward keeps its sign.
            if (pos.x < bounds.xMin) { pos.x = bounds.xMin; v.x = Mathf.Abs(v.x); changed = true; }
            else if (pos.x > bounds.xMax) { pos.x = bounds.xMax; v.x = -Mathf.Abs(v.x); changed = true; }

            if (pos.y < bounds.yMin) { pos.y = bounds.yMin; v.y = Mathf.Abs(v.y); changed = true; }
            else if (pos.y > bounds.yMax) { pos.y = bounds.yMax; v.y = -Mathf.Abs(v.y); changed = true; }

            if (changed)
            {
                _rb.position = pos;
                _rb.linearVelocity = v;
            }
        }

        /// <summary>
        /// Clears state for reuse without raising StateChanged. It leaves size, scale and wander
        /// timers alone, because Initialize sets those.
        /// </summary>
        public void ResetForPool()
        {
            _type = CellType.Healthy;
            _infectedByCarrier = false;
            _hasStateTimer = false;
            _stateTimer = 0f;
            _canBeCollected = false;
            _lastDeathCause = DeathCause.Natural;
            _speedBoostMultiplier = 1f;
            _speedBoostEndAt = 0f;
            if (_rb != null)
            {
                _rb.linearVelocity = Vector2.zero;
                _rb.angularVelocity = 0f;
            }
        }

        private void Update()
        {
            if (_hasStateTimer)
            {
                _stateTimer -= Time.deltaTime;
                // When the timer expires, an Infected cell dies naturally and a Mutated cell
                // becomes Healthy. Any other type just stops the timer.
                if (_stateTimer <= 0f)
                {
                    if (_type == CellType.Infected)
                    {
                        Kill(DeathCause.Natural);
                        return;
                    }
                    if (_type == CellType.Mutated)
                    {
                        RecoverToHealthy();
                        return;
                    }
                    _hasStateTimer = false;
                }
            }
        }

        private void FixedUpdate()
        {
            if (_type == CellType.Dead) return;

            // Healthy cells slowly grow.
            if (_type == CellType.Healthy && _healthyGrowPerSecond > 0f)
                SetSize(_size + (_healthyGrowPerSecond * Time.fixedDeltaTime), _minSize, _maxSize);

            // Wander: periodically pick a new direction.
            if (Time.time >= _nextDirectionChangeAt)
            {
                PickNewDirection();
                ScheduleNextDirectionChange(desync: false);
            }

            // Smoothly turn towards wander direction.
            var currentV = _rb.linearVelocity;
            Vector2 currentDir = currentV.sqrMagnitude > 0.0001f ? currentV.normalized : _desiredDirection;
            // Lerp fraction per step: a turn speed of 5 with a 0.02 s step moves the heading 10%
            // of the way to the target on each step. Lerp clamps values above 1.
            float t = _turnSpeed * Time.fixedDeltaTime;
            var newDir = Vector2.Lerp(currentDir, _desiredDirection, t).normalized;
            float speedMul = Time.time <= _speedBoostEndAt ? _speedBoostMultiplier : 1f;
            // Jitter is re-rolled every step. The result is floored at 0.01 so the velocity never
            // drops to zero and loses its heading.
            float speed = _baseSpeed * speedMul * (1f + NextFloat(-_speedJitter, _speedJitter));
            _rb.linearVelocity = newDir * Mathf.Max(0.01f, speed);

            if (Time.time >= _nextAngularChangeAt)
            {
                PickNewAngularSpeed();
                ScheduleNextAngularChange(desync: false);
            }

            // Per-type rotation toggle: when disabled, we target 0 and accelerate down towards it.
            float target = ShouldRotate(_type) ? _desiredAngularSpeed : 0f;
            // Spin eases toward its target by at most the acceleration times the step: 520 deg/s²
            // with a 0.02 s step changes it by 10.4 deg/s per step.
            _rb.angularVelocity = Mathf.MoveTowards(
                _rb.angularVelocity,
                target,
                _angularAccel * Time.fixedDeltaTime);
        }

        private void RecoverToHealthy()
        {
            if (_type != CellType.Mutated) return;
            var prev = _type;
            _type = CellType.Healthy;
            _hasStateTimer = false;
            _infectedByCarrier = false;
            StateChanged?.Invoke(this, prev, _type);
        }

        private bool ShouldRotate(CellType type)
        {
            if (type == CellType.Healthy && _rotateHealthy) return true;
            if (type == CellType.Infected && _rotateInfected) return true;
            return type == CellType.Mutated && _rotateMutated;
        }

        private void PickNewDirection()
        {
            _desiredDirection = RandomUnit();
        }

        private void ScheduleNextDirectionChange(bool desync)
        {
            float wait = NextFloat(_directionChangeIntervalMin, _directionChangeIntervalMax);
            // extra small jitter to reduce synchronized “ticks”
            wait += NextFloat(0f, 0.2f);
            _nextDirectionChangeAt = Time.time + wait;
            if (desync)
                _nextDirectionChangeAt -= NextFloat(0f, _directionChangeIntervalMax);
        }

        private void PickNewAngularSpeed()
        {
            // The range comes from the type at the moment of the pick, so after a state change the
            // old speed persists until the next scheduled pick.
            var range = _healthyAngularSpeedRange;
            if (_type == CellType.Infected) range = _infectedAngularSpeedRange;
            else if (_type == CellType.Mutated) range = _mutatedAngularSpeedRange;
            _desiredAngularSpeed = NextFloat(range.x, range.y);
        }

        private void ScheduleNextAngularChange(bool desync)
        {
            float wait = NextFloat(_angularChangeIntervalMin, _angularChangeIntervalMax);
            wait += NextFloat(0f, 0.15f);
            _nextAngularChangeAt = Time.time + wait;
            if (desync)
                _nextAngularChangeAt -= NextFloat(0f, _angularChangeIntervalMax);
        }

        private Vector2 RandomUnit()
        {
            // Uses the per-cell RNG instead of UnityEngine.Random.
            Vector2 v = new Vector2(NextFloat(-1f, 1f), NextFloat(-1f, 1f));
            // Samples a square and normalizes the result. A rare near-zero sample falls back to
            // (1, 0).
            return v.sqrMagnitude > 0.0001f ? v.normalized : Vector2.right;
        }

        private float NextFloat(float min, float max)
        {
            // Lazily creates the generator for calls that come before Initialize.
            if (_rng == null) _rng = new System.Random(GetInstanceID());
            return (float)(_rng.NextDouble() * (max - min) + min);
        }

        /// <summary>
        /// Editor-only guard that keeps each maximum interval at least its minimum and keeps the
        /// turn speed and acceleration in range.
        /// </summary>
        private void OnValidate()
        {
            if (_directionChangeIntervalMax < _directionChangeIntervalMin)
                _directionChangeIntervalMax = _directionChangeIntervalMin;
            if (_angularChangeIntervalMax < _angularChangeIntervalMin)
                _angularChangeIntervalMax = _angularChangeIntervalMin;
            if (_turnSpeed < 0.1f) _turnSpeed = 0.1f;
            if (_angularAccel < 0f) _angularAccel = 0f;
        }
    }
}
