// Stand-in for Unity's LineRenderer: the line's points, width and colours held as set.
namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace = true;
        public float widthMultiplier = 1f;
        public int numCapVertices;
        public Color startColor = new Color(1f, 1f, 1f, 1f), endColor = new Color(1f, 1f, 1f, 1f);
        public AnimationCurve widthCurve;

        public int positionCount
        {
            get => points.Length;
            set => System.Array.Resize(ref points, System.Math.Max(0, value));
        }

        public Vector3 GetPosition(int index) => points[index];

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            System.Array.Copy(positions, points, System.Math.Min(positions.Length, points.Length));
        }
    }
}
