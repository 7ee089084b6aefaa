/*
 * A three-component float vector with value semantics, separate from Unity's type of the same
 * name. The arithmetic methods return new vectors and never change the receiver. Each operator
 * forwards to the matching method.
 */
using System;

namespace MicroF1.GameCore.Utilities
{
    public struct Vector3
    {
        private float m_x;
        private float m_y;
        private float m_z;
        #region constructors
        
        public Vector3(float x, float y, float z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }
        
        /// <summary>
        /// Gives the same result as plain assignment, since the type is a struct.
        /// </summary>
        public Vector3(Vector3 toCopy)
        {
            m_x = toCopy.X;
            m_y = toCopy.Y;
            m_z = toCopy.Z;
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

        public float Z
        {
            get { return m_z; }
            set { m_z = value; }
        }
        
        #endregion
        
        #region public methods
        
        /// <summary>
        /// Avoids a square root. For example, (3,4,0) gives 25, so Normalize divides by 5 and
        /// returns (0.6,0.8,0).
        /// </summary>
        public float LengthSquared()
        {
            return ((X * X) + (Y * Y) + (Z * Z));
        }
        
        /// <summary>
        /// Returns a new vector and leaves this one unchanged. For a zero vector the divisor is 0,
        /// so the components come out NaN.
        /// </summary>
        public Vector3 Normalize()
        {
            return this / (float)Math.Sqrt(LengthSquared());
        }
        
        public float DotProduct(Vector3 rhs)
        {
            return (X * rhs.X) + (Y * rhs.Y) + (Z * rhs.Z);
        }

        public Vector3 Subtract(Vector3 rhs)
        {
            return new Vector3(X - rhs.X, Y - rhs.Y, Z - rhs.Z);
        }
        
        public Vector3 Add(Vector3 rhs)
        {
             return new Vector3(X + rhs.X, Y + rhs.Y, Z + rhs.Z);
        }
        
        public Vector3 Scale(float scalar)
        {
            return new Vector3(X * scalar, Y * scalar, Z * scalar);
        }
        
        #endregion

        #region operator overloading

        // binary operators
        public static Vector3 operator +(Vector3 lhs, Vector3 rhs)
        {
            return lhs.Add(rhs);
        }
        
        public static Vector3 operator -(Vector3 lhs, Vector3 rhs)
        {
            return lhs.Subtract(rhs);
        }
        
        public static Vector3 operator *(Vector3 lhs, float scalar)
        {
            return lhs.Scale(scalar);
        }
        
        /// <summary>
        /// Multiplies by the reciprocal, so dividing by 2 scales by 0.5. Dividing by 0 scales by
        /// infinity.
        /// </summary>
        public static Vector3 operator /(Vector3 lhs, float scalar)
        {
            return lhs.Scale(1 / scalar);
        }

        #endregion
    }
}
