// Stand-in for Unity's Matrix4x4: column-vector 4x4 matrix (mRowColumn fields) with TRS, products and point/vector transforms.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 r = q * new Vector3(s.x, 0f, 0f), u = q * new Vector3(0f, s.y, 0f), f = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4
            {
                m00 = r.x, m10 = r.y, m20 = r.z, m01 = u.x, m11 = u.y, m21 = u.z,
                m02 = f.x, m12 = f.y, m22 = f.z, m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f
            };
        }

        float Get(int r, int c) => r switch
        {
            0 => c switch { 0 => m00, 1 => m01, 2 => m02, _ => m03 },
            1 => c switch { 0 => m10, 1 => m11, 2 => m12, _ => m13 },
            2 => c switch { 0 => m20, 1 => m21, 2 => m22, _ => m23 },
            _ => c switch { 0 => m30, 1 => m31, 2 => m32, _ => m33 },
        };

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var v = new float[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    v[c * 4 + r] = a.Get(r, 0) * b.Get(0, c) + a.Get(r, 1) * b.Get(1, c) + a.Get(r, 2) * b.Get(2, c) + a.Get(r, 3) * b.Get(3, c);
            return new Matrix4x4
            {
                m00 = v[0], m10 = v[1], m20 = v[2], m30 = v[3], m01 = v[4], m11 = v[5], m21 = v[6], m31 = v[7],
                m02 = v[8], m12 = v[9], m22 = v[10], m32 = v[11], m03 = v[12], m13 = v[13], m23 = v[14], m33 = v[15]
            };
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);
    }
}
