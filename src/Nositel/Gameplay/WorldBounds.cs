/*
 * Gives the orthographic camera's visible XY rectangle, centred on the world origin regardless of
 * camera position and shrunk by _padding on each side.
 */
using UnityEngine;

namespace Nositel.Gameplay
{
    /// <summary>
    /// Видимая область мира (ортогональная камера) в координатах XY.
    /// </summary>
    public sealed class WorldBounds : MonoBehaviour
    {
        [SerializeField] private Camera _camera;

        [SerializeField] private float _padding = 0.5f;

        public Rect Bounds
        {
            get
            {
                // Example: orthographicSize 5, aspect 1.6, padding 0.5 gives Rect(-7.5, -4.5, 15,
                // 9).
                float halfHeight = _camera.orthographicSize;
                float halfWidth = halfHeight * _camera.aspect;

                return new Rect(
                    -halfWidth + _padding,
                    -halfHeight + _padding,
                    halfWidth * 2f - _padding * 2f,
                    halfHeight * 2f - _padding * 2f
                );
            }
        }
    }
}
