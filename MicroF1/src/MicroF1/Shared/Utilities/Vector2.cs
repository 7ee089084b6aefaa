/*
 * A two-component float counterpart of the Vector3 utility with the same value semantics. Its
 * methods return new vectors, and its operators forward to Add, Subtract and Scale.
 */
using System;

namespace MicroF1.Shared.Utilities
{
    public struct Vector2
    {
        private float m_x;
        private float m_y;
        #region constructors

        public Vector2(float x, float y)
        {
            m_x = x;
            m_y = y;
        }

        public Vector2(Vector2 toCopy)
        {
            m_x = toCopy.X;
            m_y = toCopy.Y;
        }
        
        #endregion

        #region public properties

        public float X
        {
            get { return m_x; }
            set { m_x = value; }
        }

        public float Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// For example, (3,4) gives 25, so Normalize divides by 5 and returns (0.6,0.8).
        /// </summary>
        public float LengthSquared()
        {
            return ((X * X) + (Y * Y));
        }

        /// <summary>
        /// Returns a new vector. For a zero vector the divisor is 0, so the components come out
        /// NaN.
        /// </summary>
        public Vector2 Normalize()
        {
            return this / (float)Math.Sqrt(LengthSquared());
        }

        public float DotProduct(Vector2 rhs)
        {
            return (X * rhs.X) + (Y * rhs.Y);
        }

        public Vector2 Subtract(Vector2 rhs)
        {
            return new Vector2(X - rhs.X, Y - rhs.Y);
        }

        public Vector2 Add(Vector2 rhs)
        {
            return new Vector2(X + rhs.X, Y + rhs.Y);
        }

        public Vector2 Scale(float scalar)
        {
            return new Vector2(X * scalar, Y * scalar);
        }

        #endregion

        #region operator overloading

        // binary operators
        public static Vector2 operator +(Vector2 lhs, Vector2 rhs)
        {
            return lhs.Add(rhs);
        }

        public static Vector2 operator -(Vector2 lhs, Vector2 rhs)
        {
            return lhs.Subtract(rhs);
        }

        public static Vector2 operator *(Vector2 lhs, float scalar)
        {
            return lhs.Scale(scalar);
        }

        /// <summary>
        /// Multiplies by the reciprocal, so a divisor of 4 scales by 0.25 and a divisor of 0 scales
        /// by infinity.
        /// </summary>
        public static Vector2 operator /(Vector2 lhs, float scalar)
        {
            return lhs.Scale(1 / scalar);
        }

        #endregion
    }
}
