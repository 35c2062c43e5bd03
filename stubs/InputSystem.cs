// Stand-in for Unity's Input System and scene loading: actions that hold a value and raise
// started, performed and canceled while enabled, and SceneManager loading through EngineHost.
using System;

namespace UnityEngine.InputSystem
{
    public sealed class InputAction
    {
        private object _value;

        public InputAction(string name) => this.name = name;

        public string name { get; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        public T ReadValue<T>() where T : struct => _value is T t ? t : default;

        // --- host-facing: the device's input ---

        public void SetValue(object value) => _value = value;

        /// <summary>The button goes down: started, then performed.</summary>
        public void Press()
        {
            _value = 1f;
            if (!enabled) return;
            started?.Invoke(new CallbackContext(this));
            performed?.Invoke(new CallbackContext(this));
        }

        /// <summary>The button goes up: canceled.</summary>
        public void Release()
        {
            _value = 0f;
            if (enabled) canceled?.Invoke(new CallbackContext(this));
        }

        public readonly struct CallbackContext
        {
            public CallbackContext(InputAction action) => this.action = action;
            public InputAction action { get; }
        }
    }

    public sealed class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action) => new InputActionReference { action = action, name = action.name };
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>The load happens at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => EngineHost.RequestScene(sceneBuildIndex);

        public static Scene GetActiveScene() => new Scene { buildIndex = EngineHost.ActiveScene };
    }
}
