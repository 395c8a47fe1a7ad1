// Stand-in for Unity's Shader: Find by name (one cached instance per name), property ids, and readable global values.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        static readonly Dictionary<string, string> known = new Dictionary<string, string>
        {
            ["Universal Render Pipeline/Lit"] = "_BaseMap _BaseColor _Cutoff _Smoothness _Metallic _BumpMap _EmissionColor _Surface _Blend _AlphaClip _SrcBlend _DstBlend _ZWrite _Cull _MainTex _Color",
            ["Universal Render Pipeline/Simple Lit"] = "_BaseMap _BaseColor _Cutoff _Smoothness _SpecColor _BumpMap _EmissionColor _Surface _Blend _AlphaClip _SrcBlend _DstBlend _ZWrite _Cull _MainTex _Color",
            ["Universal Render Pipeline/Unlit"] = "_BaseMap _BaseColor _Cutoff _Surface _Blend _AlphaClip _SrcBlend _DstBlend _ZWrite _Cull _MainTex _Color",
            ["Standard"] = "_Color _MainTex _Cutoff _Glossiness _Metallic _BumpMap _EmissionColor _Mode _SrcBlend _DstBlend _ZWrite",
            ["GUI/Text Shader"] = "_MainTex _Color",
        };
        [System.NonSerialized] HashSet<string> declared;

        Shader() { }

        internal bool Declares(string property)
        {
            if (declared == null)
                declared = new HashSet<string>(known.TryGetValue(name ?? "", out var list) ? list.Split(' ') : new string[0]);
            return declared.Contains(property);
        }

        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any non-null name yields a shader here, whereas Unity's Shader.Find returns null for
            // a shader it cannot find.
            if (!found.TryGetValue(name, out var shader) || !shader) found[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static void SetGlobalColor(string name, Color value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalInt(int nameID, int value) => globals[nameID] = value;
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) => globals[nameID] = (Vector4[])values?.Clone();

        public static Vector4 GetGlobalVector(string name) => globals.TryGetValue(PropertyToID(name), out var v) && v is Vector4 x ? x : default;
        public static int GetGlobalInt(string name) => globals.TryGetValue(PropertyToID(name), out var v) && v is int x ? x : 0;
        public static Vector4[] GetGlobalVectorArray(string name) => globals.TryGetValue(PropertyToID(name), out var v) ? (Vector4[])(v as Vector4[])?.Clone() : null;

        internal static void ClearAll() { found.Clear(); globals.Clear(); }
    }
}
