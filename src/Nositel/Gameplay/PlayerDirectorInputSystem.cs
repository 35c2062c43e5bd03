/*
 * Turns pointer input into carrier steering and a tap ability. The pointer position is read every
 * frame to give the carrier a hint direction. While the press action is held, the carrier is in
 * manual control and is steered toward the pointer. A short, nearly stationary press asks
 * GameController to extend the lifetime of the cell under the pointer for biomass. Press callbacks
 * are added in OnEnable and removed in OnDisable, which also takes the carrier out of manual
 * control.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Nositel.Gameplay
{
    public sealed class PlayerDirectorInputSystem : MonoBehaviour
    {
        [Header("Refs")]
        [SerializeField] private GameController _game;
        [SerializeField] private Camera _camera;

        [Header("Input Actions")]
        [SerializeField] private InputActionReference _point;
        [SerializeField] private InputActionReference _press;

        [Header("Carrier Control")]
        [SerializeField] private bool _enableCarrierControl = true;
        /// <summary>
        /// Distance in world units between pointer and carrier below which the carrier is sent a
        /// zero direction.
        /// </summary>
        [SerializeField, Min(0.05f)] private float _deadZone = 0.15f;

        [Header("Tap Ability: Extend Lifetime")]
        [SerializeField, Min(0.1f)] private float _extendSeconds = 2f;
        [SerializeField, Min(0)] private int _extendCost = 15;
        /// <summary>
        /// Layers probed by the tap; the default with every bit set covers all layers.
        /// </summary>
        [SerializeField] private LayerMask _cellLayer = ~0;

        private bool _pressed;
        private Vector2 _pressStartPos;
        private float _pressStartTime;

        private const float TapTime = 0.18f;
        /// <summary>
        /// Compared with squared screen-space distance, so a tap may move at most 10 screen pixels
        /// and must last at most TapTime seconds of unscaled time.
        /// </summary>
        private const float TapMoveSqr = 10f * 10f;

        private void Awake()
        {
            if (_camera == null)
                _camera = Camera.main;
        }

        private void OnEnable()
        {
            if (_point != null) _point.action.Enable();
            if (_press != null) _press.action.Enable();

            if (_press != null)
            {
                _press.action.started += OnPressStarted;
                _press.action.canceled += OnPressCanceled;
            }
        }

        private void OnDisable()
        {
            if (_press != null)
            {
                _press.action.started -= OnPressStarted;
                _press.action.canceled -= OnPressCanceled;
            }

            if (_point != null) _point.action.Disable();
            if (_press != null) _press.action.Disable();

            if (_game != null && _game.Carrier != null)
                _game.Carrier.SetManualControl(false);
        }

        private void Update()
        {
            if (_game == null || !_game.IsRunning)
                return;

            // Подсказка направления гарантируется постоянно, даже если press не подписан.
            FeedCarrierHint();

            // Движение директором — только пока держим.
            if (!_pressed || !_enableCarrierControl)
                return;

            DriveCarrierToPointer();
        }

        private void FeedCarrierHint()
        {
            Carrier carrier = _game.Carrier;
            if (carrier == null || _camera == null)
                return;

            Vector2 screen = ReadPointerScreen();
            Vector2 world = ScreenToWorld(screen);
            Vector2 carrierPos = carrier.transform.position;

            Vector2 dir = world - carrierPos;
            carrier.SetHintDirection(dir);
        }

        /// <summary>
        /// Presses that begin while no round is running are ignored, and since _pressed stays false
        /// their release is ignored as well.
        /// </summary>
        private void OnPressStarted(InputAction.CallbackContext _)
        {
            if (_game == null || !_game.IsRunning)
                return;

            _pressed = true;
            _pressStartPos = ReadPointerScreen();
            _pressStartTime = Time.unscaledTime;

            if (_enableCarrierControl && _game.Carrier != null)
                _game.Carrier.SetManualControl(true);
        }

        private void OnPressCanceled(InputAction.CallbackContext _)
        {
            if (!_pressed)
                return;

            Vector2 endPos = ReadPointerScreen();
            float dt = Time.unscaledTime - _pressStartTime;
            float movedSqr = (endPos - _pressStartPos).sqrMagnitude;

            if (_enableCarrierControl && _game != null && _game.Carrier != null)
                _game.Carrier.SetManualControl(false);

            // A press of 0.1 s with a 6-pixel drift triggers the ability, while one of 0.25 s does
            // not. Manual control has already been released either way.
            if (dt <= TapTime && movedSqr <= TapMoveSqr)
                TryTapAbility(endPos);

            _pressed = false;
        }

        private void DriveCarrierToPointer()
        {
            Carrier carrier = _game.Carrier;
            if (carrier == null || _camera == null)
                return;

            Vector2 screen = ReadPointerScreen();
            Vector2 world = ScreenToWorld(screen);
            Vector2 carrierPos = carrier.transform.position;

            Vector2 dir = world - carrierPos;
            // Inside the dead zone the carrier gets a zero direction instead of a short vector
            // toward the pointer.
            if (dir.magnitude < _deadZone)
                carrier.SetManualDirection(Vector2.zero);
            else
                carrier.SetManualDirection(dir);
        }

        /// <summary>
        /// Takes the collider found at the tapped world point on the cell layers. Only hits
        /// carrying a Cell go on to TryExtendLifetime, which decides whether the cell qualifies and
        /// charges the cost.
        /// </summary>
        private void TryTapAbility(Vector2 screenPos)
        {
            if (_camera == null || _game == null || !_game.IsRunning)
                return;

            Vector2 world = ScreenToWorld(screenPos);
            Collider2D hit = Physics2D.OverlapPoint(world, _cellLayer);
            if (hit == null)
                return;

            if (!hit.TryGetComponent(out Cell cell))
                return;

            _game.TryExtendLifetime(cell, _extendSeconds, _extendCost);
        }

        private Vector2 ReadPointerScreen()
        {
            // Without a point action the pointer reads as the screen origin.
            if (_point == null)
                return Vector2.zero;
            return _point.action.ReadValue<Vector2>();
        }

        private Vector2 ScreenToWorld(Vector2 screen)
        {
            // A z of 0 is passed to ScreenToWorldPoint, and only the x and y of the result are
            // kept.
            Vector3 world = _camera.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f));
            return new Vector2(world.x, world.y);
        }
    }
}
