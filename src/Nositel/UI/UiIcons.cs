/*
 * Asset holding the stat icons that the HUD and results views copy into their widgets.
 */
using UnityEngine;

namespace Nositel.UI
{
    [CreateAssetMenu(menuName = "Nositel/UI Icons")]
    public sealed class UiIcons : ScriptableObject
    {
        public Sprite healthy;
        public Sprite infected;
        public Sprite mutated;
        public Sprite dead;
        public Sprite biomass;
        public Sprite time;
    }
}
