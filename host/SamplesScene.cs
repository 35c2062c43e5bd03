using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using static Nositel.Host.Assets;

namespace Nositel.Host
{
    /// <summary>
    /// Scene 1, the TextMeshPro samples: DropdownSample with its text and two dropdowns and the Show
    /// button, and two input fields. The host plays the input field's part: it keeps each field's
    /// text and caret and passes every typed character through the field's validator.
    /// </summary>
    public sealed class SamplesScene
    {
        private sealed class InputField
        {
            public TMP_InputValidator Validator;
            public TextMeshProUGUI Text;
            public int Caret;
        }

        private readonly Dictionary<string, InputField> _fields = new Dictionary<string, InputField>();

        public void Build()
        {
            var sample = GameScene.Object(null, "DropdownSample").AddComponent<DropdownSample>();
            Set(sample, "text", GameScene.Text(sample.transform, "Text"));
            Set(sample, "dropdownWithoutPlaceholder", GameScene.Object(sample.transform, "Plain").AddComponent<TMP_Dropdown>());
            var withPlaceholder = GameScene.Object(sample.transform, "WithPlaceholder").AddComponent<TMP_Dropdown>();
            withPlaceholder.value = -1;
            Set(sample, "dropdownWithPlaceholder", withPlaceholder);
            GameScene.Button(sample.transform, "Show").onClick.AddListener(sample.OnButtonClick);

            _fields.Clear();
            _fields["Digits"] = new InputField { Validator = ScriptableObject.CreateInstance<TMP_DigitValidator>(), Text = GameScene.Text(null, "Digits") };
            _fields["Phone"] = new InputField { Validator = ScriptableObject.CreateInstance<TMP_PhoneNumberValidator>(), Text = GameScene.Text(null, "Phone") };
        }

        /// <summary>Picks option INDEX of the named dropdown.</summary>
        public void Select(string name, int index, TextWriter output)
        {
            foreach (TMP_Dropdown dropdown in Object.FindObjectsByType<TMP_Dropdown>(FindObjectsSortMode.None))
                if (dropdown.name == name)
                {
                    dropdown.value = index;
                    return;
                }
            output.WriteLine($"No dropdown {name} here.");
        }

        /// <summary>Types the text into the named field one character at a time; the validator keeps or refuses each.</summary>
        public void Type(string name, string typed, TextWriter output)
        {
            if (!_fields.TryGetValue(name, out InputField field) || field.Text == null)
            {
                output.WriteLine($"No input field {name} here.");
                return;
            }
            foreach (char ch in typed)
            {
                string text = field.Text.text;
                if (field.Validator.Validate(ref text, ref field.Caret, ch) != 0) field.Text.text = text;
            }
        }
    }
}
