using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.SceneManagement;
#endif

namespace Meltatix
{
    [System.Serializable] public struct GrassPlacement { public Vector3 position; public int variant; public float size; public int seed; }
    /// <summary>Editable grass brush.</summary>
    public sealed class GrassPaintLayer : MonoBehaviour
    {
        public Transform ground;
        public Material material;
        [HideInInspector] public string meshFolder;
        [HideInInspector] public Transform generatedRoot;
        [HideInInspector] public List<GrassPlacement> placements = new List<GrassPlacement>();
    }
}
