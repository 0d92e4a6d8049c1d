// Part of the stand-in of the Unity engine: sound, animation, cameras, lights, meshes, textures and device services, kept as records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples, frequency;
        public float length => frequency > 0 ? (float)samples / frequency : 0;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        public static List<string> Heard = new List<string>();
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop, playOnAwake;
        bool playing; float started;
        /// <summary>
        /// isPlaying only compares Time.time since Play with the clip length. Pitch does not change
        /// how long a clip counts as playing, unlike Unity.
        /// </summary>
        public bool isPlaying => playing && clip != null && (loop || Time.time - started < clip.length);
        /// <summary>
        /// No sound plays. Play and both PlayOneShot overloads only append "object name: clip name"
        /// to the shared Heard list, and volume, pitch and volumeScale have no effect.
        /// </summary>
        void Hear(AudioClip c) => Heard.Add(gameObject.name + ": " + (c != null ? c.name : "(none)"));
        public void Play() { Hear(clip); playing = true; started = Time.time; }
        public void Stop() => playing = false;
        public void PlayOneShot(AudioClip clip) => Hear(clip);
        public void PlayOneShot(AudioClip clip, float volumeScale) => Hear(clip);
    }

    public struct AnimatorStateInfo { public int fullPathHash; }
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }
    public enum AvatarIKHint { LeftKnee, RightKnee, LeftElbow, RightElbow }

    public class Animator : Behaviour
    {
        public struct IK { public Vector3 position; public Quaternion rotation; public float positionWeight, rotationWeight; }
        public int lastTrigger, triggerCount;
        public Dictionary<int, float> floats = new Dictionary<int, float>();
        // Keys: an AvatarIKGoal, an AvatarIKHint, or "LookAt".
        public Dictionary<object, IK> ik = new Dictionary<object, IK>();
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }
        public void SetTrigger(int id) { lastTrigger = id; triggerCount++; }
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0;
        /// <summary>
        /// Always returns a default state info with fullPathHash 0, whatever the layer, whereas
        /// Unity reports the state actually playing.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo();
        IK Get(object k) { ik.TryGetValue(k, out var v); return v; }
        public void SetIKPosition(AvatarIKGoal g, Vector3 p) { var v = Get(g); v.position = p; ik[g] = v; }
        public void SetIKRotation(AvatarIKGoal g, Quaternion r) { var v = Get(g); v.rotation = r; ik[g] = v; }
        public void SetIKPositionWeight(AvatarIKGoal g, float w) { var v = Get(g); v.positionWeight = w; ik[g] = v; }
        public void SetIKRotationWeight(AvatarIKGoal g, float w) { var v = Get(g); v.rotationWeight = w; ik[g] = v; }
        public void SetIKHintPosition(AvatarIKHint h, Vector3 p) { var v = Get(h); v.position = p; ik[h] = v; }
        public void SetIKHintPositionWeight(AvatarIKHint h, float w) { var v = Get(h); v.positionWeight = w; ik[h] = v; }
        public void SetLookAtWeight(float w) { var v = Get("LookAt"); v.positionWeight = w; ik["LookAt"] = v; }
        public void SetLookAtPosition(Vector3 p) { var v = Get("LookAt"); v.position = p; ik["LookAt"] = v; }
        public float GetIKPositionWeight(AvatarIKGoal g) => Get(g).positionWeight;
        public Vector3 GetIKPosition(AvatarIKGoal g) => Get(g).position;
    }

    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public class Camera : Behaviour
    {
        public DepthTextureMode depthTextureMode;
        public static Camera main => Live<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
    }

    public enum LightShadows { None, Hard, Soft }
    public class Light : Behaviour { public LightShadows shadows; }

    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public static class QualitySettings
    {
        public static int antiAliasing;
        public static ShadowResolution shadowResolution = ShadowResolution.Medium;
        public static float shadowDistance = 150;
    }

    public enum TextAlignment { Left, Center, Right }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public class TextMesh : Component
    {
        public string text = "";
        public float characterSize = 1;
        public int fontSize;
        public Color color = Color.white;
        public TextAlignment alignment;
        public TextAnchor anchor;
    }

    public class Material : Object { public Material(string name) { this.name = name; } }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        List<int[]> subs = new List<int[]> { new int[0] };
        public Color[] colors = new Color[0];
        public Bounds bounds;
        /// <summary>
        /// The getter returns the stored array itself, so edits to it change the mesh without
        /// recalculating bounds. Unity's vertices getter returns a copy.
        /// </summary>
        public Vector3[] vertices { get => verts; set { verts = value; RecalculateBounds(); } }
        public int[] triangles { get => subs.SelectMany(s => s).ToArray(); set { subs = new List<int[]> { value }; RecalculateBounds(); } }
        public int subMeshCount
        {
            get => subs.Count;
            set { while (subs.Count < value) subs.Add(new int[0]); if (subs.Count > value) subs.RemoveRange(value, subs.Count - value); }
        }
        public void SetTriangles(int[] tris, int submesh) { if (submesh >= subs.Count) subMeshCount = submesh + 1; subs[submesh] = tris; RecalculateBounds(); }
        public void Clear() { verts = new Vector3[0]; colors = new Color[0]; subs = new List<int[]> { new int[0] }; bounds = default; }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 lo = verts[0], hi = verts[0];
            foreach (var v in verts)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Returns the shared mesh itself and creates one only when none is set. Unity's mesh
        /// getter gives the filter its own copy of a shared mesh on first access.
        /// </summary>
        public Mesh mesh { get => sharedMesh ?? (sharedMesh = new Mesh()); set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
    }
    public class MeshRenderer : Renderer { }

    public class Texture2D : Object
    {
        public int width, height;
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        static byte B(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255);
        public byte[] EncodeToPNG()
        {
            var d = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    int i = ((height - 1 - y) * width + x) * 4;
                    d[i] = B(c.r); d[i + 1] = B(c.g); d[i + 2] = B(c.b); d[i + 3] = B(c.a);
                }
            var s = new MemoryStream();
            new ImageWriter().WritePng(d, width, height, ColorComponents.RedGreenBlueAlpha, s);
            return s.ToArray();
        }
    }

    public class RectTransform : Component { public Vector2 anchoredPosition; }
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Ignores the camera and the rectangle's size, pivot, rotation and scale, and always
            // returns true. Unity projects through the camera and returns false when the ray
            // misses the rectangle's plane.
            localPoint = screenPoint - (Vector2)rect.transform.position;
            return true;
        }
    }

    public enum TouchScreenKeyboardType { Default }
    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard last;
        public string text;
        public bool done;
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type) => last = new TouchScreenKeyboard { text = text };
        public static void Finish(string text) { last.text = text; last.done = true; }
    }

    public class AndroidJavaObject
    {
        public string className;
        public List<string> calls = new List<string>();
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        string Record(string name, object[] args)
        {
            string s = args == null ? name : name + "(" + string.Join(", ", args.Select(a => a is AndroidJavaObject o ? o.className : a)) + ")";
            calls.Add(s);
            return s;
        }
        T Result<T>(string name, object[] args)
        {
            string s = Record(name, args);
            // Nothing reaches Java here, unlike Unity, and each call is only recorded. A string
            // result is the method or field name, and an object result is a new stub named after
            // the recorded call text.
            object r = typeof(T) == typeof(string) ? name : typeof(T) == typeof(AndroidJavaObject) ? new AndroidJavaObject(s) : (object)default(T);
            return (T)r;
        }
        public void Call(string method, params object[] args)
        {
            Record(method, args);
            if (method == "startActivity") Console.WriteLine("startActivity: " + string.Join("; ", ((AndroidJavaObject)args[0]).calls));
        }
        public T Call<T>(string method, params object[] args) => Result<T>(method, args);
        public T CallStatic<T>(string method, params object[] args) => Result<T>(method, args);
        public T GetStatic<T>(string field) => Result<T>(field, null);
    }
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }
}
