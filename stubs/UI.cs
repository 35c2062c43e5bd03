// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events) and TextMeshPro: state holders for
// images, buttons, texts and dropdowns, and the input validator base.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in _listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1f;
    }

    public class Button : Component
    {
        public bool interactable = true;
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace TMPro
{
    public abstract class TMP_Text : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>value is the chosen option's index; a dropdown with a placeholder holds -1 until a choice.</summary>
    public class TMP_Dropdown : Component
    {
        public int value;
    }

    public class TMP_FontAsset : ScriptableObject { }

    /// <summary>An input field passes each typed character through Validate; a returned 0 refuses it.</summary>
    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
