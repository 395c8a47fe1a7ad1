// Stand-in for Unity's Camera: lens values, the enabled-camera registry (main, all cameras) and perspective viewport projection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> enabledCameras = new List<Camera>();
        public float fieldOfView = 60f;
        public float nearClipPlane = .3f;
        public bool orthographic;
        public CameraType cameraType = CameraType.Game;
        float aspectOverride;

        public float aspect
        {
            get => aspectOverride > 0f ? aspectOverride : Screen.width / (float)Math.Max(1, Screen.height);
            set => aspectOverride = value;
        }

        void OnEnable() { if (!enabledCameras.Contains(this)) enabledCameras.Add(this); }
        void OnDisable() => enabledCameras.Remove(this);

        static List<Camera> Live()
        {
            enabledCameras.RemoveAll(c => !c);
            return enabledCameras.FindAll(c => c.isActiveAndEnabled);
        }

        public static Camera main => Live().Find(c => c.gameObject.tag == "MainCamera");
        public static int allCamerasCount => Live().Count;

        public static int GetAllCameras(Camera[] cameras)
        {
            var live = Live();
            int n = Math.Min(cameras.Length, live.Count);
            for (int i = 0; i < n; i++) cameras[i] = live[i];
            return n;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float z = local.z, halfHeight, halfWidth;
            // Orthographic cameras use a fixed half-height of 5 and there is no orthographicSize
            // to change it, so only Unity's default size is matched.
            if (orthographic) { halfHeight = 5f; halfWidth = halfHeight * aspect; }
            else
            {
                float w = Math.Abs(z) < 1e-6f ? (z < 0f ? -1e-6f : 1e-6f) : z;
                halfHeight = w * MathF.Tan(fieldOfView * .5f * MathF.PI / 180f);
                halfWidth = halfHeight * aspect;
            }
            return new Vector3(.5f + local.x / halfWidth * .5f, .5f + local.y / halfHeight * .5f, z);
        }

        internal static void ClearAll() => enabledCameras.Clear();
    }
}
