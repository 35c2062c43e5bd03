/*
 * Icon-and-value widget used for each stat. SetValue writes an integer as text, and SetText writes
 * preformatted text such as a time. Unset references are ignored.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Nositel.UI
{
    public sealed class StatItem : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _value;

        public void SetIcon(Sprite sprite)
        {
            if (_icon != null) _icon.sprite = sprite;
        }

        public void SetValue(int value)
        {
            if (_value != null) _value.text = value.ToString();
        }

        public void SetText(string text)
        {
            if (_value != null) _value.text = text;
        }
    }
}
