// Stand-in for UnityEngine's value types, rendering, light, particle, audio and IMGUI classes:
// plain data that the plugin writes and a test reads back. Nothing is drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);

        public static Color black => new Color(0f, 0f, 0f);

        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public static Vector3 one => new Vector3(1f, 1f, 1f);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new Quaternion { w = 1f };
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);

        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            _colors = new Dictionary<string, Color>(source._colors);
            _keywords = new HashSet<string>(source._keywords);
        }

        public void SetColor(string property, Color color) => _colors[property] = color;

        public Color GetColor(string property) => _colors.TryGetValue(property, out Color color) ? color : Color.black;

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);

        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);

        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
    }

    public class Renderer : Component
    {
        public Material? sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point
    }

    public enum LightRenderMode
    {
        Auto,
        ForcePixel,
        ForceVertex
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public LightRenderMode renderMode { get; set; }
        public LightShadows shadows { get; set; }
        public float range { get; set; }
        public float intensity { get; set; }
        public Color color { get; set; }
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public class ParticleSystem : Component
    {
        private ParticleSystemSimulationSpace _simulationSpace = ParticleSystemSimulationSpace.World;
        private float _startSize = 1f;
        private bool _loop;
        private bool _playOnAwake;
        private MinMaxGradient _startColor = new MinMaxGradient(Color.white);

        public bool isPlaying { get; private set; }

        /// <summary>A view whose setters write through to this system, like Unity's modules.</summary>
        public MainModule main => new MainModule(this);

        /// <summary>
        /// Only sets the flag; Unity's Play also starts child systems by default.
        /// </summary>
        public void Play() => isPlaying = true;

        /// <summary>
        /// Both arguments are ignored and only the flag is cleared; Unity uses withChildren to also
        /// stop child systems, and uses stopBehavior to choose whether live particles are cleared.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) => _system = system;

            public ParticleSystemSimulationSpace simulationSpace { get => _system._simulationSpace; set => _system._simulationSpace = value; }
            public float startSize { get => _system._startSize; set => _system._startSize = value; }
            public bool loop { get => _system._loop; set => _system._loop = value; }
            public bool playOnAwake { get => _system._playOnAwake; set => _system._playOnAwake = value; }
            public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color) => this.color = color;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; init; }
    }

    public class AudioSource : Behaviour
    {
    }

    /// <summary>
    /// Immediate-mode GUI. Controls return what the user typed this frame; the host (Configuration
    /// Manager, or a test in its place) hands that in through Typed.
    /// </summary>
    public static class GUILayout
    {
        public static string? Typed { get; set; }

        /// <summary>
        /// Returns Typed once and then clears it, so a later call with no new input hands back the
        /// given text; Unity's control reads keyboard events instead and also takes layout options.
        /// </summary>
        public static string TextField(string text)
        {
            string result = Typed ?? text;
            Typed = null;
            return result;
        }
    }
}
