/*
 * Declares the vector, matrix and maths-library contracts that the rendering code works through,
 * so vectors and matrices are created by an IOTK rather than by naming a concrete library type.
 * IMatrix4 also announces changes through EventLiteHandler.
 */
namespace GLComponents.Models
{
    public delegate void EventLiteHandler(object sender);

    public interface IVector2
    {
        float X { get; set; }
        float Y { get; set; }
    }

    /// <summary>
    /// Sub, Sum, Mult (component by component), Reverse and Div return new vectors.
    /// </summary>
    public interface IVector3
    {
        float X { get; set; }
        float Y { get; set; }
        float Z { get; set; }
        IVector3 Sub(IVector3 vec);
        IVector3 Sum(IVector3 vec);
        IVector3 Mult(IVector3 vec);
        IVector3 Reverse();
        IVector3 Div(float value);
    }

    public interface IVector4
    {
        float X { get; set; }
        float Y { get; set; }
        float Z { get; set; }
        float W { get; set; }
        IVector4 Sub(IVector4 vec);
    }

    public interface IMatrix3
    {
    }

    public interface IMatrix4
    {
        /// <summary>
        /// The event passes only the sender, so a listener must read the matrix again to learn its
        /// new value.
        /// </summary>
        event EventLiteHandler ValueChanged;
        IMatrix4 Mult(IMatrix4 matrix);
    }

    /// <summary>
    /// The math library behind the vectors and matrices (OpenTK on the device).
    /// </summary>
    public interface IOTK
    {
        IMatrix4 CreateIdentity4();
        IVector2 CreateVector2(float x, float y);
        IVector3 CreateVector3(float x, float y, float z);
        IVector3 CreateVector3(IVector4 vec4);
        IVector4 CreateVector4(float x, float y, float z, float w);
        IVector4 CreateVector4(IVector3 vec3, float w);
        float DegreesToRadians(float angledeg);
        IMatrix4 Invert(IMatrix4 mat);
        IVector3 Multiply(IVector3 vec1, IVector3 vec2);
        IVector4 Transform(IVector4 vec, IMatrix4 mat);
        IMatrix4 Transpose(IMatrix4 mat4);
        /// <summary>
        /// Model is passed by ref, so the implementation may replace the caller's matrix with a
        /// different object. Other references to the old object may then not see the change.
        /// </summary>
        void RotateModel(ref IMatrix4 Model, IVector3 Vector3);
        void TranslateModel(ref IMatrix4 Model, IVector3 Vector3);
        void ScaleModel(ref IMatrix4 Model, IVector3 Vector3);
        /// <summary>
        /// PV is taken by value and nothing is returned, so any effect reaches the caller only
        /// through changes made to the PV object itself.
        /// </summary>
        void DistortProjectionViewMatrix(IMatrix4 PV, float factor);
        IVector3 Cross(IVector3 veca, IVector3 vecb);
        bool Matrix4Equals(IMatrix4 m1, IMatrix4 m2);
    }
}
