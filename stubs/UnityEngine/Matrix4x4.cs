// Headless stand-in for the Unity engine (see README): Matrix4x4 (column vectors, as Unity).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        // Column-major index, as Unity.
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
                    case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
                    case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
                    case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
                }
                throw new IndexOutOfRangeException("Invalid matrix index!");
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public static Matrix4x4 zero => new Matrix4x4();

        public static Matrix4x4 identity
        {
            get
            {
                var m = new Matrix4x4();
                m.m00 = m.m11 = m.m22 = m.m33 = 1f;
                return m;
            }
        }

        public bool isIdentity => this == identity;

        public Vector4 GetColumn(int i) => new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]);
        public Vector4 GetRow(int i) => new Vector4(this[i, 0], this[i, 1], this[i, 2], this[i, 3]);
        public void SetColumn(int i, Vector4 v) { this[0, i] = v.x; this[1, i] = v.y; this[2, i] = v.z; this[3, i] = v.w; }
        public void SetRow(int i, Vector4 v) { this[i, 0] = v.x; this[i, 1] = v.y; this[i, 2] = v.z; this[i, 3] = v.w; }

        public static Matrix4x4 Scale(Vector3 v)
        {
            var m = new Matrix4x4();
            m.m00 = v.x; m.m11 = v.y; m.m22 = v.z; m.m33 = 1f;
            return m;
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z;
            float xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;
            var m = new Matrix4x4();
            m.m00 = (1f - (yy + zz)) * s.x; m.m10 = (xy + wz) * s.x; m.m20 = (xz - wy) * s.x;
            m.m01 = (xy - wz) * s.y; m.m11 = (1f - (xx + zz)) * s.y; m.m21 = (yz + wx) * s.y;
            m.m02 = (xz + wy) * s.z; m.m12 = (yz - wx) * s.z; m.m22 = (1f - (xx + yy)) * s.z;
            m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z; m.m33 = 1f;
            return m;
        }

        public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) => this = TRS(pos, q, s);

        public Matrix4x4 transpose
        {
            get
            {
                var r = new Matrix4x4();
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++) r[i, j] = this[j, i];
                return r;
            }
        }

        public Matrix4x4 inverse => Inverse(this);

        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            var a = new double[16];
            for (int i = 0; i < 16; i++) a[i] = m[i / 4, i % 4];   // a[row*4+col]: row-major
            var inv = new double[16];
            // Row-major general inverse (cofactors).
            double A(int r, int c) => a[r * 4 + c];
            inv[0] = A(1,1)*A(2,2)*A(3,3) - A(1,1)*A(2,3)*A(3,2) - A(2,1)*A(1,2)*A(3,3) + A(2,1)*A(1,3)*A(3,2) + A(3,1)*A(1,2)*A(2,3) - A(3,1)*A(1,3)*A(2,2);
            inv[4] = -A(1,0)*A(2,2)*A(3,3) + A(1,0)*A(2,3)*A(3,2) + A(2,0)*A(1,2)*A(3,3) - A(2,0)*A(1,3)*A(3,2) - A(3,0)*A(1,2)*A(2,3) + A(3,0)*A(1,3)*A(2,2);
            inv[8] = A(1,0)*A(2,1)*A(3,3) - A(1,0)*A(2,3)*A(3,1) - A(2,0)*A(1,1)*A(3,3) + A(2,0)*A(1,3)*A(3,1) + A(3,0)*A(1,1)*A(2,3) - A(3,0)*A(1,3)*A(2,1);
            inv[12] = -A(1,0)*A(2,1)*A(3,2) + A(1,0)*A(2,2)*A(3,1) + A(2,0)*A(1,1)*A(3,2) - A(2,0)*A(1,2)*A(3,1) - A(3,0)*A(1,1)*A(2,2) + A(3,0)*A(1,2)*A(2,1);
            inv[1] = -A(0,1)*A(2,2)*A(3,3) + A(0,1)*A(2,3)*A(3,2) + A(2,1)*A(0,2)*A(3,3) - A(2,1)*A(0,3)*A(3,2) - A(3,1)*A(0,2)*A(2,3) + A(3,1)*A(0,3)*A(2,2);
            inv[5] = A(0,0)*A(2,2)*A(3,3) - A(0,0)*A(2,3)*A(3,2) - A(2,0)*A(0,2)*A(3,3) + A(2,0)*A(0,3)*A(3,2) + A(3,0)*A(0,2)*A(2,3) - A(3,0)*A(0,3)*A(2,2);
            inv[9] = -A(0,0)*A(2,1)*A(3,3) + A(0,0)*A(2,3)*A(3,1) + A(2,0)*A(0,1)*A(3,3) - A(2,0)*A(0,3)*A(3,1) - A(3,0)*A(0,1)*A(2,3) + A(3,0)*A(0,3)*A(2,1);
            inv[13] = A(0,0)*A(2,1)*A(3,2) - A(0,0)*A(2,2)*A(3,1) - A(2,0)*A(0,1)*A(3,2) + A(2,0)*A(0,2)*A(3,1) + A(3,0)*A(0,1)*A(2,2) - A(3,0)*A(0,2)*A(2,1);
            inv[2] = A(0,1)*A(1,2)*A(3,3) - A(0,1)*A(1,3)*A(3,2) - A(1,1)*A(0,2)*A(3,3) + A(1,1)*A(0,3)*A(3,2) + A(3,1)*A(0,2)*A(1,3) - A(3,1)*A(0,3)*A(1,2);
            inv[6] = -A(0,0)*A(1,2)*A(3,3) + A(0,0)*A(1,3)*A(3,2) + A(1,0)*A(0,2)*A(3,3) - A(1,0)*A(0,3)*A(3,2) - A(3,0)*A(0,2)*A(1,3) + A(3,0)*A(0,3)*A(1,2);
            inv[10] = A(0,0)*A(1,1)*A(3,3) - A(0,0)*A(1,3)*A(3,1) - A(1,0)*A(0,1)*A(3,3) + A(1,0)*A(0,3)*A(3,1) + A(3,0)*A(0,1)*A(1,3) - A(3,0)*A(0,3)*A(1,1);
            inv[14] = -A(0,0)*A(1,1)*A(3,2) + A(0,0)*A(1,2)*A(3,1) + A(1,0)*A(0,1)*A(3,2) - A(1,0)*A(0,2)*A(3,1) - A(3,0)*A(0,1)*A(1,2) + A(3,0)*A(0,2)*A(1,1);
            inv[3] = -A(0,1)*A(1,2)*A(2,3) + A(0,1)*A(1,3)*A(2,2) + A(1,1)*A(0,2)*A(2,3) - A(1,1)*A(0,3)*A(2,2) - A(2,1)*A(0,2)*A(1,3) + A(2,1)*A(0,3)*A(1,2);
            inv[7] = A(0,0)*A(1,2)*A(2,3) - A(0,0)*A(1,3)*A(2,2) - A(1,0)*A(0,2)*A(2,3) + A(1,0)*A(0,3)*A(2,2) + A(2,0)*A(0,2)*A(1,3) - A(2,0)*A(0,3)*A(1,2);
            inv[11] = -A(0,0)*A(1,1)*A(2,3) + A(0,0)*A(1,3)*A(2,1) + A(1,0)*A(0,1)*A(2,3) - A(1,0)*A(0,3)*A(2,1) - A(2,0)*A(0,1)*A(1,3) + A(2,0)*A(0,3)*A(1,1);
            inv[15] = A(0,0)*A(1,1)*A(2,2) - A(0,0)*A(1,2)*A(2,1) - A(1,0)*A(0,1)*A(2,2) + A(1,0)*A(0,2)*A(2,1) + A(2,0)*A(0,1)*A(1,2) - A(2,0)*A(0,2)*A(1,1);
            double det = a[0] * inv[0] + a[1] * inv[4] + a[2] * inv[8] + a[3] * inv[12];
            if (Math.Abs(det) < 1e-30) return zero;
            var r = new Matrix4x4();
            for (int i = 0; i < 16; i++) r[i / 4, i % 4] = (float)(inv[i] / det);
            return r;
        }

        public Vector3 MultiplyPoint(Vector3 v)
        {
            float x = m00 * v.x + m01 * v.y + m02 * v.z + m03;
            float y = m10 * v.x + m11 * v.y + m12 * v.z + m13;
            float z = m20 * v.x + m21 * v.y + m22 * v.z + m23;
            float w = m30 * v.x + m31 * v.y + m32 * v.z + m33;
            // A w of zero leaves the point undivided here, whereas Unity divides by w
            // unconditionally and so gives infinities.
            if (w != 0f && w != 1f) { w = 1f / w; x *= w; y *= w; z *= w; }
            return new Vector3(x, y, z);
        }

        public Vector3 MultiplyPoint3x4(Vector3 v)
            => new Vector3(m00 * v.x + m01 * v.y + m02 * v.z + m03,
                           m10 * v.x + m11 * v.y + m12 * v.z + m13,
                           m20 * v.x + m21 * v.y + m22 * v.z + m23);

        public Vector3 MultiplyVector(Vector3 v)
            => new Vector3(m00 * v.x + m01 * v.y + m02 * v.z,
                           m10 * v.x + m11 * v.y + m12 * v.z,
                           m20 * v.x + m21 * v.y + m22 * v.z);

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            var r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = lhs[i, 0] * rhs[0, j] + lhs[i, 1] * rhs[1, j] + lhs[i, 2] * rhs[2, j] + lhs[i, 3] * rhs[3, j];
            return r;
        }

        public static Vector4 operator *(Matrix4x4 lhs, Vector4 v)
            => new Vector4(lhs.m00 * v.x + lhs.m01 * v.y + lhs.m02 * v.z + lhs.m03 * v.w,
                           lhs.m10 * v.x + lhs.m11 * v.y + lhs.m12 * v.z + lhs.m13 * v.w,
                           lhs.m20 * v.x + lhs.m21 * v.y + lhs.m22 * v.z + lhs.m23 * v.w,
                           lhs.m30 * v.x + lhs.m31 * v.y + lhs.m32 * v.z + lhs.m33 * v.w);

        /// <summary>
        /// Entries are compared exactly here, so isIdentity is exact too, unlike Unity, which
        /// compares the four columns as Vector4 values and lets tiny differences pass as equal.
        /// </summary>
        public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            for (int i = 0; i < 16; i++) if (lhs[i] != rhs[i]) return false;
            return true;
        }

        public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) => !(lhs == rhs);

        public bool Equals(Matrix4x4 other) => this == other;
        public override bool Equals(object other) => other is Matrix4x4 m && this == m;
        public override int GetHashCode()
        {
            int h = 0;
            for (int i = 0; i < 16; i++) h = h * 31 + this[i].GetHashCode();
            return h;
        }

        public override string ToString()
        {
            var ci = CultureInfo.InvariantCulture;
            return string.Format(ci, "{0:F5}\t{1:F5}\t{2:F5}\t{3:F5}\n{4:F5}\t{5:F5}\t{6:F5}\t{7:F5}\n{8:F5}\t{9:F5}\t{10:F5}\t{11:F5}\n{12:F5}\t{13:F5}\t{14:F5}\t{15:F5}\n",
                m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);
        }
    }
}
