// Stand-in for Unity: 2D physics bodies and colliders, camera, sprites, audio and particle systems
// as state holders (they make no sound and draw nothing), Debug, Application and the attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }

    /// <summary>EngineHost's physics step moves the body by linearVelocity and turns it by angularVelocity.</summary>
    public sealed class Rigidbody2D : Component
    {
        public float gravityScale = 1f;
        public bool freezeRotation;
        public RigidbodyInterpolation2D interpolation;
        public Vector2 linearVelocity;
        public float angularVelocity;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = value;
        }
    }

    public abstract class Collider2D : Component
    {
        public bool isTrigger;

        internal abstract bool Contains(Vector2 point);
        internal abstract bool Overlaps(Collider2D other);
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius => radius * Mathf.Max(Mathf.Abs(transform.localScale.x), Mathf.Abs(transform.localScale.y));

        internal override bool Contains(Vector2 point) => (point - (Vector2)transform.position).magnitude <= WorldRadius;

        internal override bool Overlaps(Collider2D other)
        {
            var circle = (CircleCollider2D)other;
            return ((Vector2)transform.position - (Vector2)other.transform.position).magnitude < WorldRadius + circle.WorldRadius;
        }
    }

    public static class Physics2D
    {
        /// <summary>A collider whose shape holds the point, on an active object in a layer of the mask, or null.</summary>
        public static Collider2D OverlapPoint(Vector2 point, int layerMask) => EngineHost.OverlapPoint(point, layerMask);
    }

    /// <summary>An orthographic camera; screen pixels have their origin at the bottom left.</summary>
    public sealed class Camera : Component
    {
        public float orthographicSize = 5f;
        public int pixelWidth = 1920;
        public int pixelHeight = 1080;

        public float aspect => (float)pixelWidth / pixelHeight;

        public static Camera main
        {
            get
            {
                Camera[] cameras = FindObjectsByType<Camera>(FindObjectsSortMode.None);
                return cameras.Length > 0 ? cameras[0] : null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            Vector3 p = transform.position;
            float x = p.x + (screen.x / pixelWidth - 0.5f) * 2f * orthographicSize * aspect;
            float y = p.y + (screen.y / pixelHeight - 0.5f) * 2f * orthographicSize;
            return new Vector3(x, y, p.z + screen.z);
        }
    }

    /// <summary>A named blank placeholder.</summary>
    public sealed class Sprite : Object
    {
        public Sprite(string name) => this.name = name;
    }

    public sealed class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
    }

    /// <summary>A named silent placeholder.</summary>
    public sealed class AudioClip : Object
    {
        public AudioClip(string name) => this.name = name;
    }

    /// <summary>Keeps its state; one-shots are recorded in EngineHost.Sounds, and Stop cuts those of this frame.</summary>
    public sealed class AudioSource : Component
    {
        private readonly List<string> _shots = new List<string>();
        private float _shotsAt = -1f;
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;
        public void Stop()
        {
            isPlaying = false;
            // As in Unity, Stop also stops the one-shots: those started in this frame are never heard.
            if (_shotsAt == Time.time)
                foreach (string shot in _shots) EngineHost.Sounds.Remove(shot);
            _shots.Clear();
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            if (_shotsAt != Time.time) _shots.Clear();
            _shotsAt = Time.time;
            _shots.Add(clip.name);
            EngineHost.Sounds.Add(clip.name);
        }
    }

    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    /// <summary>Keeps its state and records each Play in EngineHost.Effects; draws nothing.</summary>
    public sealed class ParticleSystem : Component
    {
        [SerializeField] private float _duration = 5f;
        [SerializeField] private MinMaxCurve _startLifetime = new MinMaxCurve(5f);

        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule(this);

        public void Play(bool withChildren)
        {
            isPlaying = true;
            EngineHost.Effects.Add(name);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) => _system = system;

            public float duration { get => _system._duration; set => _system._duration = value; }
            public MinMaxCurve startLifetime { get => _system._startLifetime; set => _system._startLifetime = value; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant;
            public float constantMax;

            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                this.constant = constant;
                constantMax = constant;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
    }

    public static class Application
    {
        /// <summary>The host ends after the frame under way.</summary>
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute() { }
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
        public RequireComponent(Type type, Type type2) { }
    }

    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
}
