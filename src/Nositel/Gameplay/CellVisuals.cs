/*
 * Editable asset that maps each cell type to a sprite, tint and scale factor; CellView looks these
 * up through TryGet.
 */
using UnityEngine;

namespace Nositel.Gameplay
{
    [CreateAssetMenu(menuName = "Nositel/Cell Visuals")]
    public sealed class CellVisuals : ScriptableObject
    {
        [System.Serializable]
        public sealed class Entry
        {
            public CellType type;
            public Sprite sprite;
            public Color tint = Color.white;
            [Range(0.5f, 1.5f)] public float scale = 1f;
        }

        [SerializeField] private Entry[] _entries;

        public bool TryGet(CellType type, out Sprite sprite, out Color tint, out float scale)
        {
            if (_entries != null)
            {
                // Linear scan: the first non-null entry for the type wins, and later duplicates
                // are ignored.
                for (int i = 0; i < _entries.Length; i++)
                {
                    var e = _entries[i];
                    if (e == null) continue;
                    if (e.type != type) continue;
                    sprite = e.sprite;
                    tint = e.tint;
                    scale = e.scale;
                    return true;
                }
            }

            // With no match it returns false and the defaults, and CellView then leaves the
            // renderer unchanged.
            sprite = null;
            tint = Color.white;
            scale = 1f;
            return false;
        }
    }
}
