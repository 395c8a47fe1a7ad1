using System;
using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Meltatix
{
    [Serializable]
    public class DirtRoadStroke
    {
        public string id;
        public float width = 2f;
        public List<Vector3> points = new List<Vector3>();
    }

    /// <summary>Editable dirt-road strokes.</summary>
    public sealed class RoadPaintLayer : MonoBehaviour
    {
        public Transform ground;
        public Material material;
        public GrassPaintLayer grass;
        [HideInInspector] public string meshFolder;
        [HideInInspector] public Transform generatedRoot;
        [HideInInspector] public List<DirtRoadStroke> strokes = new List<DirtRoadStroke>();
    }
}
