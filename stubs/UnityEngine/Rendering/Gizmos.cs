// Stand-in for Unity's Gizmos: editor drawing calls that only keep the colour and matrix.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color = new Color(1f, 1f, 1f, 1f);
        public static Matrix4x4 matrix;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
