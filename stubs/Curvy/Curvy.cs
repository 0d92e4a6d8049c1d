// A small working replacement of the Curvy Splines plug-in: splines and the generator.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public class CurvySpline : MonoBehaviour
    {
        public Transform[] Add(params Vector3[] localPositions)
        {
            var r = new Transform[localPositions.Length];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = new GameObject("CP" + transform.childCount.ToString("D4")).transform;
                r[i].parent = transform;
                r[i].localPosition = localPositions[i];
            }
            return r;
        }

        public List<Transform> ControlPoints
        {
            get { var l = new List<Transform>(); for (int i = 0; i < transform.childCount; i++) l.Add(transform.GetChild(i)); return l; }
        }
    }
}

namespace FluffyUnderware.Curvy.Utils
{
    internal static class Names
    {
        internal static string Spaced(string typeName) => Regex.Replace(typeName, "(?<!^)([A-Z])", " $1");
    }
}

namespace FluffyUnderware.Curvy.Generator
{
    public enum CGColliderEnum { None, Mesh }

    public class CGData { }
    public class CGShape : CGData { public Vector3[] Points; }
    public class CGVolume : CGData { public Vector3[] Points; public int CrossCount; public int Samples => Points.Length / CrossCount; }
    public class CGVMesh : CGData { public Vector3[] Vertices; public int[][] Triangles; public Material[] Materials; }

    public class CGModuleSlot
    {
        public CGModule Module;
        public bool IsInput;
        public List<CGModuleSlot> Links = new List<CGModuleSlot>();
        public CGData Data;

        public void LinkTo(CGModuleSlot input) { Links.Add(input); input.Links.Add(this); }
        public T GetData<T>() where T : CGData => (IsInput ? (Links.Count > 0 ? Links[0].Data : null) : Data) as T;
    }

    public abstract class CGModule : MonoBehaviour
    {
        public Dictionary<string, CGModuleSlot> InputByName = new Dictionary<string, CGModuleSlot>();
        public Dictionary<string, CGModuleSlot> OutputByName = new Dictionary<string, CGModuleSlot>();

        protected CGModule(string[] inputs, string output)
        {
            foreach (var n in inputs) InputByName[n] = new CGModuleSlot { Module = this, IsInput = true };
            OutputByName[output] = new CGModuleSlot { Module = this };
        }

        protected T In<T>(string name) where T : CGData => InputByName[name].GetData<T>();
        protected void Out(CGData data) { foreach (var s in OutputByName.Values) s.Data = data; }
        protected CurvyGenerator Generator => GetComponentInParent<CurvyGenerator>();
        internal abstract void Process();
    }

    public class CurvyGenerator : MonoBehaviour
    {
        public bool AutoRefresh = true;
        int createdFrame = Time.frameCount;

        public bool IsInitialized => Time.frameCount > createdFrame;

        public static CurvyGenerator Create() => new GameObject("Curvy Generator").AddComponent<CurvyGenerator>();

        public T AddModule<T>() where T : CGModule
        {
            var go = new GameObject(Utils.Names.Spaced(typeof(T).Name));
            go.transform.parent = transform;
            go.transform.localPosition = Vector3.zero;
            return go.AddComponent<T>();
        }

        /// <summary>
        /// includeOnRequestProcessing is ignored here, and every direct child carrying a T is
        /// returned. In Curvy, the flag decides whether on-request modules are included.
        /// </summary>
        public List<T> FindModules<T>(bool includeOnRequestProcessing = false) where T : CGModule
        {
            var l = new List<T>();
            for (int i = 0; i < transform.childCount; i++)
            {
                var m = transform.GetChild(i).GetComponent<T>();
                if (m != null) l.Add(m);
            }
            return l;
        }

        public void Refresh()
        {
            var done = new HashSet<CGModule>();
            foreach (var m in FindModules<CGModule>()) Run(m, done);
        }

        static void Run(CGModule m, HashSet<CGModule> done)
        {
            if (!done.Add(m)) return;
            foreach (var s in m.InputByName.Values)
                foreach (var l in s.Links) Run(l.Module, done);
            m.Process();
        }

        void Update() { if (AutoRefresh && IsInitialized) Refresh(); }
    }
}
