// Stand-in for XNA Game Studio 3.1 (Microsoft.Xna.Framework), not the real framework: the math types
// and Color, with only the members that the game calls, computed as XNA defines them.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 operator /(Vector2 value, float divider)
        {
            return new Vector2(value.X / divider, value.Y / divider);
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Up
        {
            get { return new Vector3(0, 1, 0); }
        }
    }

    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Point Center
        {
            get { return new Point(X + Width / 2, Y + Height / 2); }
        }

        public bool Contains(Point value)
        {
            return X <= value.X && value.X < X + Width && Y <= value.Y && value.Y < Y + Height;
        }

        public void Offset(int offsetX, int offsetY)
        {
            X += offsetX;
            Y += offsetY;
        }
    }

    public static class MathHelper
    {
        public const float PiOver4 = (float)(Math.PI / 4);

        public static float ToRadians(float degrees)
        {
            return (float)(degrees * Math.PI / 180);
        }
    }

    /// <summary>
    /// Row-vector matrices, as XNA has them: a point is transformed by point * matrix, and the
    /// translation sits in M41..M43.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        /// <summary>
        /// XNA exposes the identity as the public static property Matrix.Identity; this stub keeps
        /// it as a private method, so code that reads Matrix.Identity does not build against the
        /// stub.
        /// </summary>
        static Matrix Identity()
        {
            Matrix m = new Matrix();
            m.M11 = m.M22 = m.M33 = m.M44 = 1;
            return m;
        }

        public static Matrix CreateRotationX(float radians)
        {
            Matrix m = Identity();
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            m.M22 = cos;
            m.M23 = sin;
            m.M32 = -sin;
            m.M33 = cos;
            return m;
        }

        public static Matrix CreateRotationY(float radians)
        {
            Matrix m = Identity();
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            m.M11 = cos;
            m.M13 = -sin;
            m.M31 = sin;
            m.M33 = cos;
            return m;
        }

        public static Matrix CreateScale(float scale)
        {
            Matrix m = Identity();
            m.M11 = m.M22 = m.M33 = scale;
            return m;
        }

        public static Matrix CreateTranslation(float x, float y, float z)
        {
            Matrix m = Identity();
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = Normalize(new Vector3(cameraPosition.X - cameraTarget.X, cameraPosition.Y - cameraTarget.Y, cameraPosition.Z - cameraTarget.Z));
            Vector3 x = Normalize(Cross(cameraUpVector, z));
            Vector3 y = Cross(z, x);
            Matrix m = Identity();
            m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
            m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
            m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
            m.M41 = -Dot(x, cameraPosition);
            m.M42 = -Dot(y, cameraPosition);
            m.M43 = -Dot(z, cameraPosition);
            return m;
        }

        /// <summary>
        /// Unlike XNA, which throws ArgumentOutOfRangeException when the field of view is not
        /// between 0 and pi, or when the plane distances are not positive with near below far, this
        /// stub checks none of these, so such input gives infinite or NaN entries instead.
        /// </summary>
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            float yScale = (float)(1 / Math.Tan(fieldOfView / 2));
            Matrix m = new Matrix();
            m.M11 = yScale / aspectRatio;
            m.M22 = yScale;
            m.M33 = farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            m.M34 = -1;
            m.M43 = nearPlaneDistance * farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            return m;
        }

        public static Matrix Lerp(Matrix matrix1, Matrix matrix2, float amount)
        {
            float[] a = matrix1.ToArray(), b = matrix2.ToArray();
            for (int i = 0; i < 16; i++)
                a[i] += (b[i] - a[i]) * amount;
            return FromArray(a);
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            float[] a = matrix1.ToArray(), b = matrix2.ToArray(), product = new float[16];
            for (int row = 0; row < 4; row++)
                for (int column = 0; column < 4; column++)
                    for (int k = 0; k < 4; k++)
                        product[row * 4 + column] += a[row * 4 + k] * b[k * 4 + column];
            return FromArray(product);
        }

        float[] ToArray()
        {
            return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        static Matrix FromArray(float[] v)
        {
            Matrix m;
            m.M11 = v[0]; m.M12 = v[1]; m.M13 = v[2]; m.M14 = v[3];
            m.M21 = v[4]; m.M22 = v[5]; m.M23 = v[6]; m.M24 = v[7];
            m.M31 = v[8]; m.M32 = v[9]; m.M33 = v[10]; m.M34 = v[11];
            m.M41 = v[12]; m.M42 = v[13]; m.M43 = v[14]; m.M44 = v[15];
            return m;
        }

        static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        static Vector3 Normalize(Vector3 v)
        {
            float length = (float)Math.Sqrt(Dot(v, v));
            return new Vector3(v.X / length, v.Y / length, v.Z / length);
        }
    }

    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
            : this()
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
        public byte A { get; private set; }

        public static Color CornflowerBlue { get { return new Color(100, 149, 237, 255); } }
        public static Color Orange { get { return new Color(255, 165, 0, 255); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color WhiteSmoke { get { return new Color(245, 245, 245, 255); } }

        internal System.Drawing.Color ToDrawing()
        {
            return System.Drawing.Color.FromArgb(A, R, G, B);
        }
    }
}
