using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.SceneManagement;
#endif

namespace Meltatix
{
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
