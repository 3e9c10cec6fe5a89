// Stand-in for the Unity engine's value types and static services (UnityEngine): vectors, colours,
// maths, random numbers, simulated time, the input the host sets, the screen, camera and cursor,
// the application, the log and PlayerPrefs. Plain: values are held and handed back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Supplies the value types, maths and static services that scripts read, with the clocks and
    /// input driven by the frame loop and the host. Time.Advance adds one fixed frame to both
    /// clocks, and Input.EndFrame clears the presses the host set, so each press is seen for a
    /// single frame. Values set through the other services are held and handed back.
    /// </summary>
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 down => new Vector2(0, -1);
        public static Vector2 left => new Vector2(-1, 0);
        public static Vector2 right => new Vector2(1, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => a * d;
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public void Set(float newX, float newY, float newZ) { x = newX; y = newY; z = newZ; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    /// <summary>A rotation, held only: nothing is drawn, so it turns nothing.</summary>
    public struct Quaternion
    {
        /// <summary>
        /// Holds the two direction vectors given to LookRotation, unlike Unity's Quaternion, which
        /// holds x, y, z and w components.
        /// </summary>
        public Vector3 forward, up;
        public static Quaternion identity => new Quaternion { forward = Vector3.forward, up = Vector3.up };
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) => new Quaternion { forward = forward, up = upwards };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
        public static Color red => new Color(1, 0, 0);
        public static Color blue => new Color(0, 0, 1);
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object obj) => obj is Color c && this == c;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        /// <summary>
        /// Prints a name for the five listed colours and "rgba(...)" otherwise, unlike Unity, which
        /// always prints "RGBA(...)" with three decimals.
        /// </summary>
        public override string ToString() =>
            this == white ? "white" : this == grey ? "grey" : this == black ? "black" : this == red ? "red" : this == blue ? "blue"
            : $"rgba({r:0.##}, {g:0.##}, {b:0.##}, {a:0.##})";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Abs(float f) => MathF.Abs(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
    }

    /// <summary>Random numbers from System.Random; the host may seed it.</summary>
    public static class Random
    {
        private static System.Random random = new System.Random();
        public static void InitState(int seed) => random = new System.Random(seed);
        /// <summary>A whole number from min up to, not including, max.</summary>
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
        /// <summary>A number from min to max, both included.</summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    /// <summary>Simulated time: each frame lasts Engine.FrameTime unscaled.</summary>
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime => Engine.FrameTime * timeScale;
        /// <summary>
        /// Adds a fixed Engine.FrameTime per call, scaled for time and unscaled for unscaledTime,
        /// unlike Unity, which measures the real length of each frame.
        /// </summary>
        internal static void Advance()
        {
            time += deltaTime;
            unscaledTime += Engine.FrameTime;
        }
    }

    public enum KeyCode { None, Escape }

    /// <summary>The mouse and keyboard as the host sets them for the current frame.</summary>
    public static class Input
    {
        private static readonly HashSet<int> buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>Host: presses a mouse button for the next frame.</summary>
        public static void PressMouseButton(int button) => buttonsDown.Add(button);
        /// <summary>Host: releases a mouse button for the next frame.</summary>
        public static void ReleaseMouseButton(int button) => buttonsUp.Add(button);
        /// <summary>Host: presses a key for the next frame.</summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);
        internal static void EndFrame()
        {
            buttonsDown.Clear();
            buttonsUp.Clear();
            keysDown.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here, starting at 1920 by 1080; Unity's are read-only and report the real
        /// window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>A camera whose screen and world units are the same.</summary>
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                return go ? go.GetComponent<Camera>() : null;
            }
        }
        /// <summary>
        /// Hands the point back unchanged in this stub, unlike Unity, which projects it through the
        /// camera's view.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public enum CursorMode { Auto, ForceSoftware }
    public static class Cursor
    {
        /// <summary>The texture that the cursor shows now.</summary>
        public static Texture2D Current { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Current = texture;
    }

    public static class Application
    {
        /// <summary>
        /// Only sets Engine.QuitRequested here; Unity closes the player.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    /// <summary>The log: messages go to standard error, so the host's screen stays readable.</summary>
    public static class Debug
    {
        public static bool Quiet { get; set; }
        public static void Log(object message) { if (!Quiet) { Console.Error.WriteLine(message); } }
        public static void LogException(Exception exception) => Log("Exception: " + exception);
    }

    /// <summary>Keeps its values for the run.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void SetFloat(string key, float value) => values[key] = value;
        /// <summary>
        /// Values live only in memory for this run, unlike Unity, which saves them between runs.
        /// </summary>
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out object v) ? (float)v : defaultValue;
    }
}
