/*
 * Wraps OpenTK's Matrix3, Matrix4 and vector structs behind the IMatrix3, IMatrix4 and IVector
 * interfaces from GLComponents.Models, so shared rendering code can do matrix and vector math on
 * Android. Each wrapper keeps the OpenTK struct in its Value field. Operations that take another
 * interface value cast it back to the matching Droid wrapper, run the OpenTK operator and return a
 * new wrapper, leaving both operands unchanged. DroidMatrix4 is the one wrapper that reports
 * changes: it raises ValueChanged when Value is replaced. IMatrix4Ext adds unwrapping and
 * inversion for IMatrix4.
 */
using System;

using GLComponents.Models;
using Matrix3 = OpenTK.Matrix3;
using Matrix4 = OpenTK.Matrix4;
using Vector3OpenTK = OpenTK.Vector3;

namespace App3.OTKModels
{
	/// <summary>
	/// Holds an OpenTK Matrix3 in a public field and defines no operations of its own.
	/// </summary>
	public class DroidMatrix3 : IMatrix3
	{
		public Matrix3 Value;
	}

    class DroidMatrix4 : IMatrix4
    {
        public DroidMatrix4()
        {
        }
        public DroidMatrix4(Matrix4 mat)
        {
            Value = mat;
        }
        #region IMatrix4 implementation
        /// <summary>
        /// Raised from the Value setter only when the new matrix differs from the stored one, with
        /// this wrapper passed as the argument.
        /// </summary>
        public event GLComponents.Models.EventLiteHandler ValueChanged;
        Matrix4 _value;

        public Matrix4 Value
        {
            get
            {
                return(_value);
            }
            set
            {
                // object.Equals boxes both structs and compares them with Matrix4's own Equals, so
                // assigning an identical matrix raises no event.
                if (!object.Equals(_value, value))
                {
                    _value = value;
                    ValueChanged?.Invoke(this);
                }
            }
        }
        /// <summary>
        /// Each column getter builds a new DroidVector4 from a copy of the column struct, so
        /// changing the returned vector does not change this matrix.
        /// </summary>
        public IVector4 Column0
        {
            get
            {
                return (new DroidVector4(Value.Column0));
            }
        }
        public IVector4 Column1
        {
            get
            {
                return (new DroidVector4(Value.Column1));
            }
        }
        public IVector4 Column2
        {
            get
            {
                return (new DroidVector4(Value.Column2));
            }
        }
        public IVector4 Column3
        {
            get
            {
                return (new DroidVector4(Value.Column3));
            }
        }
        #endregion
        /// <summary>
        /// This matrix is the left operand and the argument is the right, and swapping them
        /// generally gives a different product. The argument must be a DroidMatrix4, or the cast
        /// throws InvalidCastException.
        /// </summary>
        public IMatrix4 Mult(IMatrix4 matrix)
        {
            var m4 = App3.GLModels.DroidOTK.FromMatrix4(
                OpenTK.Matrix4.Mult(Value,((DroidMatrix4)matrix).Value));
            return(m4);
        }
    }

	class DroidVector2:IVector2
	{
		/// <summary>
		/// Public struct field: X and Y read and write its components directly, and the constructor
		/// taking x and y fills a field that starts at zero.
		/// </summary>
		public OpenTK.Vector2 Value;
		public DroidVector2()
		{
		}
		public DroidVector2(float x, float y)
		{
			Value.X = x;
			Value.Y = y;
		}
		public DroidVector2(OpenTK.Vector2 vec2)
		{
			Value = vec2;
		}
		public float X
		{
			get
			{
				return (Value.X);
			}
			set
			{
				Value.X = value;
			}
		}
		public float Y
		{
			get
			{
				return (Value.Y);
			}
			set
			{
				Value.Y = value;
			}
		}
		public IVector2 Sub(IVector2 vec)
		{
			return(new DroidVector2(Value - ((DroidVector2)vec).Value));
		}
		public IVector2 Sum(IVector2 vec)
		{
			return(new DroidVector2(Value + ((DroidVector2)vec).Value));
		}
	}

    public class DroidVector3 : IVector3
    {
        public OpenTK.Vector3 Value;
        public DroidVector3()
        {
        }
        public DroidVector3(float x, float y, float z)
        {
            Value.X = x;
            Value.Y = y;
            Value.Z = z;
        }
        public DroidVector3(OpenTK.Vector3 vec3)
        {
            Value = vec3;
        }
        public float X
        {
            get
            {
                return (Value.X);
            }
            set
            {
                Value.X = value;
            }
        }
        public float Y
        {
            get
            {
                return (Value.Y);
            }
            set
            {
                Value.Y = value;
            }
        }
        public float Z
        {
            get
            {
                return (Value.Z);
            }
            set
            {
                Value.Z = value;
            }
        }
        public IVector3 Sub(IVector3 vec)
        {
            return (new DroidVector3(Value - ((DroidVector3)vec).Value));
        }
        public IVector3 Sum(IVector3 vec)
        {
            return (new DroidVector3(Value + ((DroidVector3)vec).Value));
        }
        public IVector3 Mult(IVector3 vec)
        {
            // OpenTK's Vector3.Multiply with two vectors multiplies component by component, so
            // (1,2,3) times (4,5,6) gives (4,10,18), not a dot or cross product.
            return (new DroidVector3(Vector3OpenTK.Multiply(Value, ((DroidVector3)vec).Value)));
        }
        /// <summary>
        /// Negates every component, so (1,-2,3) becomes (-1,2,-3).
        /// </summary>
        public IVector3 Reverse()
        {
            return (new DroidVector3(-Value));
        }
        /// <summary>
        /// This is float division, so a divisor of 0 gives infinities or NaN in the components
        /// rather than an exception.
        /// </summary>
        public IVector3 Div(float value)
        {
            return (new DroidVector3(Value / value));
        }
    }

    /// <summary>
    /// Follows the same pattern as DroidVector3 with a fourth component W. This is the type that
    /// DroidMatrix4's column getters return.
    /// </summary>
    class DroidVector4 : IVector4
    {
        public OpenTK.Vector4 Value;
        public DroidVector4()
        {
        }
        public DroidVector4(float x, float y, float z, float w)
        {
            Value.X = x;
            Value.Y = y;
            Value.Z = z;
            Value.W = w;
        }
        public DroidVector4(OpenTK.Vector4 vec4)
        {
            Value = vec4;
        }
        public float X
        {
            get
            {
                return (Value.X);
            }
            set
            {
                Value.X = value;
            }
        }
        public float Y
        {
            get
            {
                return (Value.Y);
            }
            set
            {
                Value.Y = value;
            }
        }
        public float Z
        {
            get
            {
                return (Value.Z);
            }
            set
            {
                Value.Z = value;
            }
        }
        public float W
        {
            get
            {
                return (Value.W);
            }
            set
            {
                Value.W = value;
            }
        }
        public IVector4 Sub(IVector4 vec)
        {
            return (new DroidVector4(Value - ((DroidVector4)vec).Value));
        }
        public IVector4 Sum(IVector4 vec)
        {
            return (new DroidVector4(Value + ((DroidVector4)vec).Value));
        }
        public IVector4 Reverse()
        {
            return (new DroidVector4(-Value));
        }
        public IVector4 Div(float value)
        {
            return (new DroidVector4(Value / value));
        }
    }

    public static class IMatrix4Ext
    {
        /// <summary>
        /// Unwraps to the OpenTK struct. Any IMatrix4 that is not a DroidMatrix4 makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public static Matrix4 ToMatrix4(this IMatrix4 matrix)
        {
            return(((DroidMatrix4)matrix).Value);
        }
        public static IMatrix4 Invert(this IMatrix4 matrix)
        {
            // The object initializer sets the inverse through the Value setter on a fresh
            // instance, so no handlers are subscribed yet and no event reaches anyone.
            return(new DroidMatrix4(){Value=Matrix4.Invert(((DroidMatrix4)matrix).Value)});
        }
    }
}
