/*
 * A 4x4 double matrix is stored as a flat 16-element column-major array, and the indexer maps
 * (row, col) to col*4+row. TRS builds a translate-rotate-scale transform from a quaternion. The
 * product operator composes transforms, which the scene walk uses to chain parent and local
 * matrices. Point applies the full affine transform, while Vector drops translation. Determinant3
 * gives the sign of the 3x3 linear part, which callers use to detect mirroring.
 */
using System.Collections.Generic;

namespace UltrakillV1.Setup.Render
{
    // Unity matrices are column-major in memory (m[column][row]).
    public struct Mat4
    {
        /// <summary>
        /// A default Mat4 has M null, so the indexer and every operation throw on it; instances
        /// have to come from Identity, FromColumnMajor, TRS or the product.
        /// </summary>
        public double[] M;

        public static Mat4 Identity() { var m = new Mat4 { M = new double[16] }; m.M[0] = m.M[5] = m.M[10] = m.M[15] = 1; return m; }

        /// <summary>
        /// Column-major lookup: row 1, column 3 (the y translation) lives at M[3*4+1] = M[13].
        /// </summary>
        public double this[int row, int col] { get => M[col * 4 + row]; set => M[col * 4 + row] = value; }

        /// <summary>
        /// Needs at least 16 values, which are copied in order, so values[12..14] become the
        /// translation column.
        /// </summary>
        public static Mat4 FromColumnMajor(IList<double> values) { var m = new Mat4 { M = new double[16] }; for (var i = 0; i < 16; i++) m.M[i] = values[i]; return m; }

        /// <summary>
        /// Each entry is the dot product of a row of a with a column of b. Because Point multiplies
        /// a column vector on the right, a*b applies b first and then a; this is why the scene walk
        /// writes parent * local.
        /// </summary>
        public static Mat4 operator *(Mat4 a, Mat4 b)
        {
            var r = new Mat4 { M = new double[16] };
            for (var row = 0; row < 4; row++)
            for (var col = 0; col < 4; col++)
            {
                double sum = 0;
                for (var k = 0; k < 4; k++) sum += a[row, k] * b[k, col];
                r[row, col] = sum;
            }
            return r;
        }

        /// <summary>
        /// Builds T*R*S in one pass: the rotation block comes from a quaternion assumed to be unit
        /// length, and each column is multiplied by its axis scale. With the identity quaternion
        /// (0,0,0,1) and scale (2,1,1), the diagonal becomes 2,1,1 and the translation sits in
        /// column 3.
        /// </summary>
        public static Mat4 TRS(double px, double py, double pz, double qx, double qy, double qz, double qw, double sx, double sy, double sz)
        {
            var m = Identity();
            var xx = qx * qx; var yy = qy * qy; var zz = qz * qz;
            var xy = qx * qy; var xz = qx * qz; var yz = qy * qz;
            var wx = qw * qx; var wy = qw * qy; var wz = qw * qz;
            m[0, 0] = (1 - 2 * (yy + zz)) * sx; m[0, 1] = 2 * (xy - wz) * sy; m[0, 2] = 2 * (xz + wy) * sz;
            m[1, 0] = 2 * (xy + wz) * sx; m[1, 1] = (1 - 2 * (xx + zz)) * sy; m[1, 2] = 2 * (yz - wx) * sz;
            m[2, 0] = 2 * (xz - wy) * sx; m[2, 1] = 2 * (yz + wx) * sy; m[2, 2] = (1 - 2 * (xx + yy)) * sz;
            m[0, 3] = px; m[1, 3] = py; m[2, 3] = pz;
            return m;
        }

        /// <summary>
        /// Treats the input as a point with w = 1, so translation is added. The bottom row is never
        /// read, so no projective divide happens.
        /// </summary>
        public (double x, double y, double z) Point(double x, double y, double z) =>
            (this[0, 0] * x + this[0, 1] * y + this[0, 2] * z + this[0, 3],
             this[1, 0] * x + this[1, 1] * y + this[1, 2] * z + this[1, 3],
             this[2, 0] * x + this[2, 1] * y + this[2, 2] * z + this[2, 3]);

        /// <summary>
        /// Treats the input as a direction with w = 0, so translation is ignored and only rotation
        /// and scale apply.
        /// </summary>
        public (double x, double y, double z) Vector(double x, double y, double z) =>
            (this[0, 0] * x + this[0, 1] * y + this[0, 2] * z,
             this[1, 0] * x + this[1, 1] * y + this[1, 2] * z,
             this[2, 0] * x + this[2, 1] * y + this[2, 2] * z);

        /// <summary>
        /// Cofactor expansion of the upper-left 3x3 along row 0. It is negative when the transform
        /// mirrors; for example, scale (-1,1,1) with no rotation gives -1.
        /// </summary>
        public double Determinant3() =>
            this[0, 0] * (this[1, 1] * this[2, 2] - this[1, 2] * this[2, 1]) -
            this[0, 1] * (this[1, 0] * this[2, 2] - this[1, 2] * this[2, 0]) +
            this[0, 2] * (this[1, 0] * this[2, 1] - this[1, 1] * this[2, 0]);
    }
}
