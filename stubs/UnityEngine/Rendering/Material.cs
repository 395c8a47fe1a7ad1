// Stand-in for Unity's Material and MaterialPropertyBlock: named property values, keywords, tags and render queue.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Shader m_Shader;
        int queue = -1;
        Dictionary<string, object> values = new Dictionary<string, object>();
        HashSet<string> keywords = new HashSet<string>();
        Dictionary<string, string> tags = new Dictionary<string, string>();

        Material() { }
        public Material(Shader shader) { m_Shader = shader; }
        public Material(Material source)
        {
            if (source is null) throw new System.ArgumentNullException(nameof(source));
            m_Shader = source.m_Shader; queue = source.queue; name = source.name;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
            tags = new Dictionary<string, string>(source.tags);
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        /// <summary>
        /// With no queue set, the getter gives Geometry whatever the shader, whereas Unity returns
        /// the shader's own render queue.
        /// </summary>
        public int renderQueue { get => queue >= 0 ? queue : (int)Rendering.RenderQueue.Geometry; set => queue = value; }
        public Color color { get => GetColor(HasProperty("_BaseColor") ? "_BaseColor" : "_Color"); set => SetColor(HasProperty("_BaseColor") ? "_BaseColor" : "_Color", value); }
        public Texture mainTexture
        {
            get => values.TryGetValue(HasProperty("_BaseMap") ? "_BaseMap" : "_MainTex", out var v) ? v as Texture : null;
            set => values[HasProperty("_BaseMap") ? "_BaseMap" : "_MainTex"] = value;
        }

        /// <summary>
        /// Any name given a value through a setter counts as present here, whereas Unity's
        /// HasProperty checks only the properties the shader declares.
        /// </summary>
        public bool HasProperty(string name) => values.ContainsKey(name) || (m_Shader is not null && m_Shader.Declares(name));
        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : HasProperty(name) ? new Color(1f, 1f, 1f, 1f) : default;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void SetOverrideTag(string tag, string value) => tags[tag] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;
        public void SetVectorArray(string name, Vector4[] values) => this.values[name] = (Vector4[])values?.Clone();

        public Texture GetTexture(string name) => values.TryGetValue(name, out var v) ? v as Texture : null;
        public Vector4[] GetVectorArray(string name) => values.TryGetValue(name, out var v) ? (Vector4[])(v as Vector4[])?.Clone() : null;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null) foreach (var pair in other.values) values[pair.Key] = pair.Value;
        }
    }
}
