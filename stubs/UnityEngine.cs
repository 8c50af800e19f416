// Stand-in for the Unity engine (UnityEngine): not the engine. It holds the members the game's
// scripts call, plus a host side (Engine) that loads a scene built in code and runs frames. Nothing
// is rendered and no physics is simulated: the host moves bodies through Rigidbody.velocity and
// delivers triggers and collisions with SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
        public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public override string ToString() { return string.Format("({0:F2}, {1:F2})", x, y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector3 && this == (Vector3)o; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2; }
        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
        public static float Angle(Vector3 a, Vector3 b)
        {
            float d = (float)Math.Sqrt(a.sqrMagnitude * b.sqrMagnitude);
            return d < 1e-15f ? 0f : (float)Math.Acos(Mathf.Clamp(Dot(a, b) / d, -1f, 1f)) * Mathf.Rad2Deg;
        }
        public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            float h = angle * Mathf.Deg2Rad * 0.5f, s = (float)Math.Sin(h);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
        }

        // Z first, then X, then Y, as the engine applies Euler angles.
        public static Quaternion Euler(float x, float y, float z)
        {
            return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        }
        public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }

        public Vector3 eulerAngles
        {
            get
            {
                float sx = 2f * (w * x - y * z), ex, ey, ez;
                if (Math.Abs(sx) > 0.99999f)
                {
                    ex = 90f * Math.Sign(sx);
                    ey = (float)Math.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z)) * Mathf.Rad2Deg;
                    ez = 0f;
                }
                else
                {
                    ex = (float)Math.Asin(sx) * Mathf.Rad2Deg;
                    ey = (float)Math.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y)) * Mathf.Rad2Deg;
                    ez = (float)Math.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z)) * Mathf.Rad2Deg;
                }
                return new Vector3(Mathf.Repeat(ex, 360f), Mathf.Repeat(ey, 360f), Mathf.Repeat(ez, 360f));
            }
        }

        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude < 1e-10f) return identity;
            Vector3 r = Vector3.Cross(up, f).normalized;
            if (r.sqrMagnitude < 1e-10f) r = Vector3.Cross(Vector3.forward, f).normalized;
            Vector3 u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            Quaternion q;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
            }
            else if (r.x > u.y && r.x > f.z)
            {
                float s = (float)Math.Sqrt(1f + r.x - u.y - f.z) * 2f;
                q = new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            else if (u.y > f.z)
            {
                float s = (float)Math.Sqrt(1f + u.y - r.x - f.z) * 2f;
                q = new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + f.z - r.x - u.y) * 2f;
                q = new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, 0.25f * s, (r.y - u.x) / s);
            }
            return q;
        }

        public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color green { get { return new Color(0, 1, 0); } }
        public static Color blue { get { return new Color(0, 0, 1); } }
        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0); } }
        public static Color yellow { get { return new Color(1, 0.92f, 0.016f); } }
        public static Color operator -(Color x, Color y) { return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a); }
        public static Color operator +(Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }
        /// <summary>
        /// Compares the four channels exactly. Unity's Color equality goes through Vector4 and
        /// treats colours with a tiny difference as equal, so two colours that come out of
        /// arithmetic nearly equal can compare unequal here but equal in Unity.
        /// </summary>
        public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public override bool Equals(object o) { return o is Color && this == (Color)o; }
        public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() << 2 ^ b.GetHashCode() >> 2 ^ a.GetHashCode() >> 1; }
        public override string ToString() { return string.Format("RGBA({0:F2}, {1:F2}, {2:F2}, {3:F2})", r, g, b, a); }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
        public static implicit operator Color32(Color c)
        {
            return new Color32((byte)Math.Round(Mathf.Clamp01(c.r) * 255), (byte)Math.Round(Mathf.Clamp01(c.g) * 255),
                               (byte)Math.Round(Mathf.Clamp01(c.b) * 255), (byte)Math.Round(Mathf.Clamp01(c.a) * 255));
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Clamp(float v, float min, float max) { return v < min ? min : (v > max ? max : v); }
        public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float Repeat(float t, float length) { return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length); }
        public static float LerpAngle(float a, float b, float t)
        {
            float delta = Repeat(b - a, 360f);
            if (delta > 180f) delta -= 360f;
            return a + delta * Clamp01(t);
        }
        // A critically damped spring towards target, settling in about smoothTime.
        public static float SmoothDamp(float current, float target, ref float velocity, float smoothTime)
        {
            float dt = Time.deltaTime;
            if (dt <= 0f) return current;
            // Uses the exact exponential and has no maximum speed and no check for passing the
            // target. Unity's SmoothDamp uses a polynomial approximation, clamps the change by
            // maxSpeed, and stops at the target when a step would overshoot it. A large velocity
            // towards the target can therefore carry the value past it here, where Unity would
            // stop there.
            float omega = 2f / Max(0.0001f, smoothTime);
            float change = current - target;
            float temp = (velocity + omega * change) * dt;
            float decay = (float)Math.Exp(-omega * dt);
            velocity = (velocity - omega * temp) * decay;
            return target + (change + temp) * decay;
        }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 1 at start, so every run gives the same sequence until InitState is called.
        /// Unity seeds its generator from an arbitrary value at startup.
        /// </summary>
        static System.Random rng = new System.Random(1);
        public static void InitState(int seed) { rng = new System.Random(seed); }
        /// <summary>
        /// NextDouble never returns 1, so value lies in [0, 1) and Range(float) never returns max.
        /// Unity documents both as inclusive, of 1 and of max.
        /// </summary>
        public static float value { get { return (float)rng.NextDouble(); } }
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        public static float Range(float min, float max) { return min + (max - min) * value; }
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Advanced only by Engine.Frame, by FrameTime each frame, so it follows the simulated
        /// frames. In Unity it follows the wall clock.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        internal static float levelLoadTime;
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
    }

    public enum KeyCode
    {
        /// <summary>
        /// These few keys are numbered in order from 0 (None 0, Space 1, A 8). Unity's KeyCode uses
        /// its own values (Space 32, A 97), so a key stored or compared as an int does not match
        /// Unity's.
        /// </summary>
        None, Space, Escape, Return, UpArrow, DownArrow, LeftArrow, RightArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
        public static Vector3 acceleration { get; set; }

        /// <summary>Host: the key is held (or released) from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }
        internal static void EndFrame() { heldLastFrame.Clear(); heldLastFrame.UnionWith(held); }
        public static void ReleaseAll() { held.Clear(); heldLastFrame.Clear(); acceleration = Vector3.zero; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !heldLastFrame.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !held.Contains(key) && heldLastFrame.Contains(key); }
        public static float GetAxis(string axis)
        {
            // Only "Vertical" is known, and it jumps straight to -1, 0 or 1 from the arrow or W/S
            // keys. Unity reads axes from the Input Manager and eases key axes towards their
            // value, and an axis name that is not set up throws an ArgumentException instead of
            // giving 0 as here.
            if (axis != "Vertical") return 0f;
            return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        /// <summary>
        /// Besides going to standard error, each error is added to Engine.Errors, which the next
        /// scene load clears. Unity's LogError only logs.
        /// </summary>
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); Engine.Errors.Add(Convert.ToString(message)); }
        public static void LogException(Exception e) { LogError(e.ToString()); }
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    public class SerializeField : Attribute { }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        internal string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && !this); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        /// <summary>
        /// Gives the bare name. Unity's Object.ToString adds the type in parentheses, as in "Box
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static Object Instantiate(Object original) { return Cloner.Instantiate(original); }
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float delay) { if (obj) Engine.ScheduleDestroy(obj, Time.time + delay); }
        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T) result.Add(go as T);
                foreach (Component c in go.components) if (c is T) result.Add(c as T);
            }
            return result.ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isAsset;
        readonly Transform transformValue;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            objectName = name;
            transformValue = new Transform();
            Attach(transformValue);
            Engine.Register(this);
        }

        public Transform transform { get { return transformValue; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get { return activeSelfValue && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            var before = Engine.HierarchyActivity(this);
            activeSelfValue = value;
            Engine.ActivityChanged(before);
        }

        internal void Attach(Component c) { c.go = this; components.Add(c); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transformValue.children.ToArray())
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }
        public T GetComponentInParent<T>()
        {
            // Walks every ancestor, active or not. Unity's GetComponentInParent by default returns
            // a component only from an active GameObject.
            for (Transform t = transformValue; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        /// <summary>
        /// The options argument is ignored, so no error is logged when nothing receives the
        /// message; Unity logs one for RequireReceiver. The message also reaches scripts on an
        /// inactive GameObject, which Unity does not send to.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed) Engine.Call(c, methodName, value);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool added;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (value == enabledValue) return;
                enabledValue = value;
                Engine.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled { get { return enabledValue && go.activeInHierarchy; } }
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeAt;
        internal int resumeFrame;
        internal Coroutine waitFor;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableNotified;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine();
            co.stack.Push(routine);
            coroutines.Add(co);
            Engine.Step(this, co);
            return co;
        }
        public void StopCoroutine(Coroutine co) { if (co != null) { co.done = true; coroutines.Remove(co); } }
        public void StopAllCoroutines() { foreach (var co in coroutines) co.done = true; coroutines.Clear(); }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentValue;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            var before = Engine.HierarchyActivity(go);
            if (parentValue != null) parentValue.children.Remove(this);
            parentValue = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            Engine.ActivityChanged(before);
        }

        public Vector3 lossyScale { get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); } }
        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
        }
        /// <summary>
        /// Matches direct children by exact name only. Unity's Transform.Find also accepts a path
        /// such as "Turret/Barrel" through nested children.
        /// </summary>
        public Transform Find(string childName) { return children.FirstOrDefault(c => c.name == childName); }
        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, Vector3.up);
        }
    }

    public class AudioClip : Object { }

    /// <summary>Keeps state only: nothing is heard. timesPlayed lets a host see each Play.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public float spatialBlend;
        /// <summary>
        /// Stays true after Play until Stop is called. In Unity, a clip that does not loop sets
        /// isPlaying back to false when it ends.
        /// </summary>
        public bool isPlaying { get; private set; }
        public int timesPlayed { get; private set; }
        public void Play() { isPlaying = true; timesPlayed++; }
        public void Stop() { isPlaying = false; }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material(string name) { objectName = name; }
        public Material(Material source) : this(source.name)
        {
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
        }
        public void SetColor(string property, Color value) { colors[property] = value; }
        public Color GetColor(string property) { Color c; return colors.TryGetValue(property, out c) ? c : Color.white; }
        public void SetFloat(string property, float value) { floats[property] = value; }
        public float GetFloat(string property) { float f; return floats.TryGetValue(property, out f) ? f : 0f; }
    }

    /// <summary>Draws nothing. As in the engine, materials gives this renderer its own copies.</summary>
    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] Material[] instanced;
        public Material[] materials
        {
            // The copies keep the source names. Unity names each instanced material with "
            // (Instance)" added.
            get { return instanced ?? (instanced = sharedMaterials.Select(m => new Material(m)).ToArray()); }
        }
    }

    public class LensFlare : Behaviour
    {
        public float brightness = 1f;
        public Color color = Color.white;
    }

    public enum ForceMode { Acceleration, VelocityChange }

    /// <summary>Holds the body's state; the host moves it (no physics runs here).</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public void AddRelativeForce(Vector3 force, ForceMode mode)
        {
            // Changes velocity at once, rotating the force into world space and, for Acceleration,
            // scaling it by fixedDeltaTime. For example, (0,0,10) with the default 0.02 adds 0.2
            // along transform.forward. Unity applies a force in the next physics step, so velocity
            // read straight after the call still shows the old value there.
            if (!isKinematic) velocity += transform.rotation * force * (mode == ForceMode.Acceleration ? Time.fixedDeltaTime : 1f);
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
    }

    public class Collision
    {
        public Collision(Collider other) { collider = other; }
        public Collider collider { get; private set; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string levelName;
        public float progress { get; internal set; }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static string loadedLevelName { get; internal set; } = string.Empty;
        /// <summary>Host: set once Quit has been called.</summary>
        public static bool quitRequested { get; private set; }
        public static string lastScreenshot { get; private set; }
        internal static readonly List<AsyncOperation> loading = new List<AsyncOperation>();

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            var op = new AsyncOperation { levelName = levelName };
            loading.Add(op);
            return op;
        }
        /// <summary>
        /// Only sets the flag and saves preferences; the program keeps running. In a built player,
        /// Unity's Quit sends OnApplicationQuit and ends the application; neither happens here.
        /// </summary>
        public static void Quit() { quitRequested = true; PlayerPrefs.Save(); }

        // A blank 1x1 picture: nothing is rendered here.
        public static void CaptureScreenshot(string filename)
        {
            // Writes the file at once, so it exists as soon as the call returns. Unity captures
            // the picture at the end of the frame and writes the file afterwards.
            File.WriteAllBytes(filename, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"));
            lastScreenshot = filename;
        }
    }

    /// <summary>The player's preferences, kept in a JSON file (FilePath) when Save is called.</summary>
    public static class PlayerPrefs
    {
        static string filePath = "playerprefs.json";
        static Dictionary<string, string> values;

        public static string FilePath { get { return filePath; } set { filePath = value; values = null; } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(filePath)
                        ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static void Save() { if (values != null) File.WriteAllText(filePath, System.Text.Json.JsonSerializer.Serialize(values)); }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
        /// <summary>
        /// Every value is kept as text. GetInt therefore reads a whole number stored by SetString
        /// or SetFloat, and GetString returns "5" after SetInt(key, 5). Unity keeps strings, ints
        /// and floats apart and returns the default when the stored type differs.
        /// </summary>
        public static void SetInt(string key, int value) { SetString(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static int GetInt(string key, int defaultValue)
        {
            int v; return int.TryParse(GetString(key, null), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }
        public static void SetFloat(string key, float value) { SetString(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
        public static float GetFloat(string key, float defaultValue)
        {
            float v; return float.TryParse(GetString(key, null), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }
    }

    public static class Social
    {
        public static SocialPlatforms.ISocialPlatform Active { get; set; }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (Active != null) Active.ReportProgress(achievementID, progress, callback); else if (callback != null) callback(false);
        }
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (Active != null) Active.ReportScore(score, board, callback); else if (callback != null) callback(false);
        }
        public static void ShowAchievementsUI() { if (Active != null) Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { if (Active != null) Active.ShowLeaderboardUI(); }
    }

    /// <summary>
    /// The host's side of the engine: loads a scene that the host builds in code, runs frames, and
    /// dispatches the engine messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate,
    /// OnDisable, OnDestroy) and coroutines as the engine would.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        /// <summary>Scene builders by level name, used when a level is loaded by name.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        /// <summary>Errors logged and exceptions thrown by scripts since the last scene load.</summary>
        public static readonly List<string> Errors = new List<string>();

        static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<Component> pendingAwake = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static bool loading, inFrame;
        static float fixedAccumulator;

        internal static IEnumerable<GameObject> SceneObjects() { return scene.Where(g => !g.destroyed).ToArray(); }

        internal static void Register(GameObject go) { scene.Add(go); }

        /// <summary>Makes go and its children an asset (a prefab): never awake, only copied.</summary>
        public static void MakeAsset(GameObject go)
        {
            foreach (GameObject g in Tree(go))
            {
                g.isAsset = true;
                scene.Remove(g);
                pendingAwake.RemoveAll(c => c.go == g);
            }
        }

        /// <summary>Destroys the current scene and builds the named one (a registered builder, or empty).</summary>
        public static void LoadScene(string name)
        {
            Action build;
            Scenes.TryGetValue(name, out build);
            LoadScene(name, build);
        }

        public static void LoadScene(string name, Action build)
        {
            foreach (GameObject go in scene.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            scene.Clear();
            pendingDestroy.Clear();
            Application.loading.Clear();
            Errors.Clear();
            Application.loadedLevelName = name;
            Time.levelLoadTime = Time.time;
            loading = true;
            try { if (build != null) build(); }
            finally { loading = false; }
            AwakePending();
        }

        /// <summary>Runs one frame of FrameTime seconds of real time.</summary>
        public static void Frame()
        {
            inFrame = true;
            Time.unscaledDeltaTime = FrameTime;
            Time.realtimeSinceStartup += FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            RunStarts();
            float frameDelta = Time.deltaTime;
            fixedAccumulator += frameDelta;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                // Inside FixedUpdate, deltaTime is fixedDeltaTime as in Unity, but Time.time keeps
                // the frame's value. Unity returns fixedTime from Time.time during FixedUpdate.
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
            }
            Time.deltaTime = frameDelta;
            Broadcast("Update");
            foreach (MonoBehaviour mb in Behaviours(false))
            {
                foreach (Coroutine co in mb.coroutines.ToArray()) Step(mb, co);
            }
            Broadcast("LateUpdate");

            foreach (var entry in pendingDestroy.ToArray())
            {
                if (entry.Value <= Time.time) { pendingDestroy.Remove(entry); DestroyNow(entry.Key); }
            }
            Input.EndFrame();
            inFrame = false;

            foreach (AsyncOperation op in Application.loading.ToArray())
            {
                op.progress = Math.Min(0.9f, op.progress + 0.1f);
                if (op.progress >= 0.9f)
                {
                    Application.loading.Remove(op);
                    op.progress = 1f;
                    LoadScene(op.levelName);
                    break;
                }
            }
        }

        public static void Run(float seconds)
        {
            for (int i = 0, n = (int)Math.Round(seconds / FrameTime); i < n; i++) Frame();
        }

        static IEnumerable<MonoBehaviour> Behaviours(bool enabledOnly)
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in scene.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb != null && !mb.destroyed && mb.awoken && (!enabledOnly || mb.enabledValue)) list.Add(mb);
                }
            }
            return list;
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in Behaviours(true))
                {
                    if (mb.started || mb.destroyed || !mb.isActiveAndEnabled) continue;
                    mb.started = any = true;
                    object r = Call(mb, "Start", null);
                    if (r is IEnumerator) mb.StartCoroutine((IEnumerator)r);
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in Behaviours(true))
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, message, null);
            }
        }

        static MethodInfo Find(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            }
            methods[key] = m;
            return m;
        }

        /// <summary>Calls a message on one script; like the engine, an exception is logged, not thrown.</summary>
        internal static object Call(Component c, string message, object arg)
        {
            MethodInfo m = Find(c.GetType(), message);
            if (m == null) return null;
            try
            {
                return m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Step(MonoBehaviour mb, Coroutine co)
        {
            if (co.done || co.resumeFrame > Time.frameCount) return;
            if (co.waitFor != null && !co.waitFor.done) return;
            if (co.resumeAt > Time.time) return;
            co.waitFor = null;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); break; }
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
                co.resumeFrame = Time.frameCount + 1;
                co.resumeAt = y is WaitForSeconds ? Time.time + ((WaitForSeconds)y).seconds : 0f;
                co.waitFor = y as Coroutine;
                return;
            }
            co.done = true;
            mb.coroutines.Remove(co);
        }

        internal static void Added(Component c, bool wake = true)
        {
            if (c != null && !c.go.isAsset) { c.added = true; pendingAwake.Add(c); }
            if (wake && !loading) AwakePending();
        }

        static void AwakePending()
        {
            while (pendingAwake.Count > 0)
            {
                Component c = pendingAwake[0];
                pendingAwake.RemoveAt(0);
                if (!c.destroyed && c.go.activeInHierarchy) Wake(c);
            }
        }

        static void Wake(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake", null);
            if (mb.enabledValue && mb.go.activeInHierarchy && !mb.destroyed) { mb.enableNotified = true; Call(mb, "OnEnable", null); }
        }

        static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
                foreach (GameObject g in Tree(child.gameObject)) yield return g;
        }

        internal static List<KeyValuePair<GameObject, bool>> HierarchyActivity(GameObject go)
        {
            return Tree(go).Select(g => new KeyValuePair<GameObject, bool>(g, g.activeInHierarchy)).ToList();
        }

        internal static void ActivityChanged(List<KeyValuePair<GameObject, bool>> before)
        {
            foreach (var entry in before)
            {
                GameObject g = entry.Key;
                bool now = g.activeInHierarchy;
                if (now == entry.Value || g.isAsset || g.destroyed) continue;
                foreach (Component c in g.components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb == null) continue;
                    if (now)
                    {
                        if (!mb.added) continue;
                        if (!mb.awoken) { if (!loading) Wake(mb); else if (!pendingAwake.Contains(mb)) pendingAwake.Add(mb); }
                        else EnabledChanged(mb);
                    }
                    else
                    {
                        mb.StopAllCoroutines();
                        EnabledChanged(mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            var mb = b as MonoBehaviour;
            if (mb == null || !mb.awoken || mb.destroyed) return;
            bool on = mb.enabledValue && mb.go.activeInHierarchy;
            if (on == mb.enableNotified) return;
            mb.enableNotified = on;
            Call(mb, on ? "OnEnable" : "OnDisable", null);
        }

        internal static void ScheduleDestroy(Object obj, float when)
        {
            // Outside Frame, as while a scene is being built, a Destroy with no delay takes effect
            // at once. Unity always defers Destroy until after the current Update loop; only
            // DestroyImmediate acts at once.
            if (inFrame || when > Time.time) pendingDestroy.Add(new KeyValuePair<Object, float>(obj, when));
            else DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            var go = obj as GameObject;
            if (go == null)
            {
                var c = (Component)obj;
                DestroyComponent(c);
                c.go.components.Remove(c);
                return;
            }
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            foreach (GameObject g in Tree(go).ToArray())
            {
                foreach (Component c in g.components.ToArray()) DestroyComponent(c);
                g.destroyed = true;
                scene.Remove(g);
            }
        }

        static void DestroyComponent(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                mb.StopAllCoroutines();
                if (mb.enableNotified) { mb.enableNotified = false; Call(mb, "OnDisable", null); }
                if (mb.awoken) Call(mb, "OnDestroy", null);
            }
            c.destroyed = true;
        }
    }

    /// <summary>Instantiate: copies an object with its children; references inside the copy point into the copy.</summary>
    static class Cloner
    {
        internal static Object Instantiate(Object original)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = original is Component ? ((Component)original).gameObject : (GameObject)original;
            GameObject copy = CloneTree(root, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            copy.transform.SetParent(null, false);
            copy.transform.localPosition = root.transform.position;
            copy.transform.localRotation = root.transform.rotation;
            foreach (var p in pairs) Engine.Added(p.Value, false);
            Engine.Added(null, true);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            // The copy takes the source's name unchanged. Unity names an instantiated root
            // "Name(Clone)", so code that looks the copy up by name finds it here but not in
            // Unity.
            var dst = new GameObject(src.name);
            dst.activeSelfValue = src.activeSelfValue;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map, pairs);
                childCopy.transform.SetParent(dst.transform, false);
            }
            return dst;
        }

        static bool IsEngineType(Type t) { return t.Assembly == typeof(Cloner).Assembly; }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            var b = src as Behaviour;
            if (b != null) ((Behaviour)dst).enabledValue = b.enabledValue;
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsNotSerialized) continue;
                    if (!serialized && !IsEngineType(t)) continue;
                    f.SetValue(dst, Map(f.GetValue(src), map));
                }
            }
        }

        static object Map(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            var obj = value as Object;
            if (obj != null) { Object mapped; return map.TryGetValue(obj, out mapped) ? mapped : obj; }
            var array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Map(array.GetValue(i), map), i);
                return copy;
            }
            var list = value as IList;
            if (list != null && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Map(item, map));
                return copy;
            }
            if (value.GetType().IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}
