/*
 * Moves a trigger-collider body around a 2D field, either wandering on its own or following a
 * direction given from outside. Initialize must run first: it configures the Rigidbody2D, seeds a
 * per-instance random stream and sets the starting velocity, and until then FixedUpdate does
 * nothing. Each physics step takes the manual direction, or on a random timer a new random
 * heading, then turns the velocity toward it and resets its speed. An indicator transform is
 * rotated to show the heading, and BounceIn keeps the body inside a rectangle.
 */
using UnityEngine;

namespace Nositel.Gameplay
{
    [RequireComponent(typeof(Rigidbody2D), typeof(CircleCollider2D))]
    public sealed class Carrier : MonoBehaviour
    {
        [Header("Runtime (Upgrades)")]
        [SerializeField] private RuntimeConfig _runtime;

        [Header("Movement")]
        [SerializeField, Min(0.05f)] private float _directionChangeIntervalMin = 0.25f;
        [SerializeField, Min(0.05f)] private float _directionChangeIntervalMax = 0.9f;
        [SerializeField, Min(0.1f)] private float _turnSpeed = 6.0f;
        [SerializeField, Min(0.01f)] private float _speedMin = 1.6f;
        [SerializeField, Min(0.01f)] private float _speedMax = 3.2f;
        /// <summary>
        /// Fraction by which the speed is randomly scaled each physics step; 0.2 gives 80% to 120%
        /// of the base speed before clamping.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _speedJitter = 0.2f;

        [Header("Bursts (auto only)")]
        [SerializeField, Range(0f, 1f)] private float _burstChancePerSecond = 0.25f;
        [SerializeField, Min(0f)] private float _burstImpulse = 1.8f;

        [Header("Indicator")]
        [SerializeField] private Transform _directionIndicator;

        [Header("Indicator Alpha")]
        [SerializeField, Range(0f, 1f)] private float _autoAlpha = 0.2f;
        [SerializeField, Range(0f, 1f)] private float _manualAlpha = 1f;

        private Rigidbody2D _rb;

        /// <summary>
        /// Unit heading the velocity turns toward; it is kept when manual input is near zero, so
        /// the carrier keeps going.
        /// </summary>
        private Vector2 _desiredDirection;
        /// <summary>
        /// Speed that the per-step jitter is applied to, always kept within the speed limits.
        /// </summary>
        private float _baseSpeed;
        private float _nextDirectionChangeAt;
        private System.Random _rng;

        private bool _manualControl;
        private Vector2 _manualDirection;

        private Vector2 _hintDirection;
        private SpriteRenderer _indicatorSr;

        public void Initialize(Vector2 initialVelocity)
        {
            if (ReferenceEquals(_rb, null)) _rb = GetComponent<Rigidbody2D>();

            _rb.gravityScale = 0f;
            _rb.freezeRotation = true;
            _rb.interpolation = RigidbodyInterpolation2D.Interpolate;

            var col = GetComponent<CircleCollider2D>();
            col.isTrigger = true;

            // Seeding with the instance id gives each carrier its own random stream.
            _rng = new System.Random(GetInstanceID());

            // A velocity of (3, 4) has speed 5, clamped to 3.2, and heading (0.6, 0.8); a zero
            // velocity gives the minimum speed heading right.
            _baseSpeed = Mathf.Clamp(initialVelocity.magnitude, _speedMin, _speedMax);
            _desiredDirection = initialVelocity.sqrMagnitude > 0.0001f ? initialVelocity.normalized : Vector2.right;

            _rb.linearVelocity = _desiredDirection * _baseSpeed;

            ScheduleNextDirectionChange();
            // Pulls the first change earlier by a random part of the longest interval, possibly
            // into the past, so carriers initialized together turn at different times.
            _nextDirectionChangeAt -= NextFloat(0f, _directionChangeIntervalMax);

            // Cache indicator SpriteRenderer for alpha control
            CacheIndicator();

            // No hint until one is set; indicator follows the movement direction
            _hintDirection = Vector2.zero;

            SetManualControl(false);
            UpdateDirectionIndicator();
        }

        public void SetManualControl(bool enabled)
        {
            _manualControl = enabled;

            // Keep indicator always visible
            if (_directionIndicator != null && !_directionIndicator.gameObject.activeSelf)
                _directionIndicator.gameObject.SetActive(true);

            // With the default values, manual mode shows the indicator fully opaque and automatic
            // mode at 0.2.
            ApplyIndicatorAlpha(enabled ? _manualAlpha : _autoAlpha);

            // Clear manual input when leaving manual mode
            if (!enabled) _manualDirection = Vector2.zero;
        }

        public void SetManualDirection(Vector2 dir) => _manualDirection = dir;

        /// <summary>
        /// Visually points the direction indicator while not in manual mode.
        /// Does not affect movement; movement comes from SetManualDirection.
        /// </summary>
        public void SetHintDirection(Vector2 dir) => _hintDirection = dir;

        /// <summary>
        /// Clamps the body's position into the rectangle and flips each crossing velocity component
        /// to point back inside; position and velocity are written only when a side was crossed.
        /// </summary>
        public void BounceIn(Rect bounds)
        {
            if (_rb == null) return;

            Vector2 p = _rb.position;
            Vector2 v = _rb.linearVelocity;
            bool hit = false;

            if (p.x < bounds.xMin)
            {
                p.x = bounds.xMin;
                v.x = Mathf.Abs(v.x);
                hit = true;
            }
            else if (p.x > bounds.xMax)
            {
                p.x = bounds.xMax;
                v.x = -Mathf.Abs(v.x);
                hit = true;
            }

            if (p.y < bounds.yMin)
            {
                p.y = bounds.yMin;
                v.y = Mathf.Abs(v.y);
                hit = true;
            }
            else if (p.y > bounds.yMax)
            {
                p.y = bounds.yMax;
                v.y = -Mathf.Abs(v.y);
                hit = true;
            }

            if (hit)
            {
                _rb.position = p;
                _rb.linearVelocity = v;
            }
        }

        private void FixedUpdate()
        {
            if (_rb == null) return;

            if (_manualControl)
            {
                // Input shorter than 0.01 is ignored, leaving the previous heading.
                if (_manualDirection.sqrMagnitude > 0.0001f)
                    _desiredDirection = _manualDirection.normalized;

                ApplySteeringAndSpeed();
                UpdateDirectionIndicator();
                return;
            }

            if (Time.time >= _nextDirectionChangeAt)
            {
                PickNewDirection();
                ScheduleNextDirectionChange();
            }

            ApplySteeringAndSpeed();
            UpdateDirectionIndicator();

            // Turns the per-second chance into a per-step one: 0.25 with a 0.02 s step gives
            // 0.005.
            float burstChance = _burstChancePerSecond * Time.fixedDeltaTime;
            if (NextFloat(0f, 1f) < burstChance)
            {
                _rb.linearVelocity += _desiredDirection * _burstImpulse;
                // The kick can push speed past the maximum for this step only; the base speed is
                // clamped, and the next ApplySteeringAndSpeed rescales to it.
                _baseSpeed = Mathf.Clamp(_rb.linearVelocity.magnitude, _speedMin, _speedMax);
            }
        }

        /// <summary>
        /// Rotates the current velocity direction part of the way toward the desired one and sets a
        /// jittered speed, replacing any speed change from collisions or kicks.
        /// </summary>
        private void ApplySteeringAndSpeed()
        {
            Vector2 v = _rb.linearVelocity;
            Vector2 current = v.sqrMagnitude > 0.0001f ? v.normalized : _desiredDirection;

            float runtimeTurnMul = _runtime != null ? Mathf.Max(0.1f, _runtime.carrierTurnSpeedMultiplier) : 1f;
            // This is the fraction of the gap closed per step: 6 × 1 × 0.02 gives 0.12. Lerp caps
            // it at 1, which snaps to the target.
            float turn = _turnSpeed * runtimeTurnMul * Time.fixedDeltaTime;

            Vector2 newDir = Vector2.Lerp(current, _desiredDirection, turn).normalized;

            float speedJitterMul = 1f + NextFloat(-_speedJitter, _speedJitter);
            // With a base of 2.0 and a jitter of 0.2 the speed lands between 1.6 and 2.4, inside
            // the 1.6 to 3.2 limits.
            float desiredSpeed = Mathf.Clamp(_baseSpeed * speedJitterMul, _speedMin, _speedMax);

            _rb.linearVelocity = newDir * desiredSpeed;
        }

        private void UpdateDirectionIndicator()
        {
            if (_directionIndicator == null) return;

            Vector2 dir = _desiredDirection;

            // Outside manual mode a hint direction overrides the movement direction.
            if (!_manualControl && _hintDirection.sqrMagnitude > 0.0001f)
                dir = _hintDirection.normalized;

            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.right;

            // Rotates about Z so that the indicator's local X axis points along the direction.
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            _directionIndicator.rotation = Quaternion.Euler(0f, 0f, angle);
        }

        private void PickNewDirection()
        {
            // The components are drawn from a square, not a circle, and then normalized, so
            // diagonal headings come up more often.
            Vector2 candidate = new Vector2(NextFloat(-1f, 1f), NextFloat(-1f, 1f));
            _desiredDirection = candidate.sqrMagnitude > 0.0001f ? candidate.normalized : Vector2.right;
        }

        private void ScheduleNextDirectionChange()
        {
            // The defaults give a wait between 0.25 and 1.05 s.
            float t = NextFloat(_directionChangeIntervalMin, _directionChangeIntervalMax);
            t += NextFloat(0f, 0.15f);

            _nextDirectionChangeAt = Time.time + t;

            // Each schedule also drifts the base speed by up to ±0.2.
            _baseSpeed = Mathf.Clamp(_baseSpeed + NextFloat(-0.2f, 0.2f), _speedMin, _speedMax);
        }

        private float NextFloat(float min, float max)
        {
            return (float)(_rng.NextDouble() * (max - min) + min);
        }

        private void CacheIndicator()
        {
            if (_directionIndicator == null) return;

            // Prefer SpriteRenderer on the indicator object itself
            _indicatorSr = _directionIndicator.GetComponent<SpriteRenderer>();
        }

        private void ApplyIndicatorAlpha(float a)
        {
            if (_indicatorSr == null) return;

            var color = _indicatorSr.color;
            color.a = Mathf.Clamp01(a);
            _indicatorSr.color = color;
        }

        private void OnValidate()
        {
            if (_directionChangeIntervalMax < _directionChangeIntervalMin)
                _directionChangeIntervalMax = _directionChangeIntervalMin;

            if (_speedMax < _speedMin) _speedMax = _speedMin;

            _autoAlpha = Mathf.Clamp01(_autoAlpha);
            _manualAlpha = Mathf.Clamp01(_manualAlpha);
        }
    }
}
