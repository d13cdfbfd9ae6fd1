/*
 * Adapts OpenTK matrix and vector math to the engine's IMatrix and IVector interfaces by wrapping
 * OpenTK structs in Droid wrapper objects. Every method unwraps its arguments by casting to those
 * wrapper types, so it works only with values built by them. The static helpers convert between
 * raw OpenTK structs and wrappers. RotateModel, TranslateModel, ScaleModel and
 * DistortProjectionViewMatrix overwrite the value inside the wrapper they are given instead of
 * returning a new one.
 */
using System;
using OpenTK;
using GLComponents.Models;
using App3.OTKModels;

namespace App3.GLModels
{
    public class DroidOTK : IOTK
    {
        public static IMatrix3 FromMatrix3(OpenTK.Matrix3 matrix)
        {
            return new DroidMatrix3 { Value = matrix };
        }
        public static IMatrix4 FromMatrix4(OpenTK.Matrix4 matrix)
        {
            return new DroidMatrix4 { Value = matrix };
        }
        public static IVector2 FromVector2(OpenTK.Vector2 vector)
        {
            return new DroidVector2 { Value = vector };
        }
        public static IVector3 FromVector3(OpenTK.Vector3 vector)
        {
            return new DroidVector3 { Value = vector };
        }
        public static IVector4 FromVector4(OpenTK.Vector4 vector)
        {
            return new DroidVector4 { Value = vector };
        }
        /// <summary>
        /// Unwrapping casts directly, so any IMatrix3 that is not a DroidMatrix3 throws
        /// InvalidCastException; the four helpers below do the same for their types.
        /// </summary>
        public static OpenTK.Matrix3 FromIMatrix3(IMatrix3 matrix)
        {
            return ((DroidMatrix3)matrix).Value;
        }
        public static OpenTK.Matrix4 FromIMatrix4(IMatrix4 matrix)
        {
            return ((DroidMatrix4)matrix).Value;
        }
        public static OpenTK.Vector2 FromIVector2(IVector2 vector)
        {
            return ((DroidVector2)vector).Value;
        }
        public static OpenTK.Vector3 FromIVector3(IVector3 vector)
        {
            return ((DroidVector3)vector).Value;
        }
        public static OpenTK.Vector4 FromIVector4(IVector4 vector)
        {
            return ((DroidVector4)vector).Value;
        }
        public IMatrix3 CreateIdentity3()
        {
            return new DroidMatrix3 { Value = Matrix3.Identity };
        }
        public IMatrix4 CreateIdentity4()
        {
            return new DroidMatrix4 { Value = Matrix4.Identity };
        }
        /// <summary>
        /// OpenTK keeps only the upper-left 3 by 3 block of the 4 by 4 matrix, dropping the fourth
        /// row and column.
        /// </summary>
        public IMatrix3 CreateMatrix(IMatrix4 mat4)
        {
            return new DroidMatrix3 { Value = new Matrix3(((DroidMatrix4)mat4).Value) };
        }

        /// <summary>
        /// Arguments go to the OpenTK Matrix4 constructor in row order: x0 to x3 fill the first
        /// row, w0 to w3 the last.
        /// </summary>
        public IMatrix4 CreateMatrix(float x0, float x1, float x2, float x3, float y0, float y1, float y2, float y3, float z0, float z1, float z2, float z3, float w0, float w1, float w2, float w3)
        {
            return new DroidMatrix4 { Value = new Matrix4(x0, x1, x2, x3, y0, y1, y2, y3, z0, z1, z2, z3, w0, w1, w2, w3) };
        }

        public IVector2 CreateVector2(float x, float y)
        {
            return new DroidVector2 { Value = new Vector2(x, y) };
        }

        public IVector3 CreateVector3(float x, float y, float z)
        {
            return new DroidVector3 { Value = new Vector3(x, y, z) };
        }

        public IVector4 CreateVector4(float x, float y, float z, float w)
        {
            return new DroidVector4 { Value = new Vector4(x, y, z, w) };
        }

        public float DegreesToRadians(float angledeg)
        {
            return MathHelper.DegreesToRadians(angledeg);
        }

        /// <summary>
        /// Matrix4.Invert throws when the matrix is singular, such as one with a scale of 0 on any
        /// axis.
        /// </summary>
        public IMatrix4 Invert(IMatrix4 mat)
        {
            return new DroidMatrix4 { Value = Matrix4.Invert(((DroidMatrix4)mat).Value) };
        }

        /// <summary>
        /// Component-wise product, not a dot or cross product: (1, 2, 3) times (4, 5, 6) gives (4,
        /// 10, 18).
        /// </summary>
        public IVector3 Multiply(IVector3 vec1, IVector3 vec2)
        {
            return new DroidVector3 { Value = Vector3.Multiply(((DroidVector3)vec1).Value, ((DroidVector3)vec2).Value) };
        }

        public IVector4 Transform(IVector4 vec, IMatrix4 mat)
        {
            return new DroidVector4 { Value = Vector4.Transform(((DroidVector4)vec).Value, ((DroidMatrix4)mat).Value) };
        }

        /// <summary>
        /// Returns the same object it was given rather than a new wrapper.
        /// </summary>
        public IMatrix3 Transpose(IMatrix3 mat3)
        {
            ((DroidMatrix3)mat3).Value.Transpose();
            return mat3;
        }

        public IMatrix4 Transpose(IMatrix4 mat4)
        {
            return new DroidMatrix4 { Value = Matrix4.Transpose(mat4.ToMatrix4()) };
        }

        /// <summary>
        /// The ref is never reassigned; the matrix inside the caller's wrapper is overwritten, so
        /// every holder of that wrapper sees the change.
        /// </summary>
        public void RotateModel(ref IMatrix4 Model, IVector3 Vector3)
        {
            var Modl = (Model as DroidMatrix4).Value;
            // Angles are in degrees. Each axis rotation is multiplied on the left of the running
            // matrix, giving Rz * Ry * Rx * Model, so with OpenTK row vectors a point turns about
            // Z, then Y, then X, and only then passes through the old Model.
            Modl = Matrix4.Mult(Matrix4.CreateFromAxisAngle(new OpenTK.Vector3(1, 0, 0), MathHelper.DegreesToRadians(Vector3.X)), Modl);
            Modl = Matrix4.Mult(Matrix4.CreateFromAxisAngle(new OpenTK.Vector3(0, 1, 0), MathHelper.DegreesToRadians(Vector3.Y)), Modl);
            Modl = Matrix4.Mult(Matrix4.CreateFromAxisAngle(new OpenTK.Vector3(0, 0, 1), MathHelper.DegreesToRadians(Vector3.Z)), Modl);
            (Model as DroidMatrix4).Value = Modl;
        }

        /// <summary>
        /// The translation matrix also goes on the left, giving T * Model, so a point is translated
        /// before passing through the old Model.
        /// </summary>
        public void TranslateModel(ref IMatrix4 Model, IVector3 Vector3)
        {
            (Model as DroidMatrix4).Value = Matrix4.Mult(Matrix4.CreateTranslation((Vector3 as DroidVector3).Value), (Model as DroidMatrix4).Value);
        }

        /// <summary>
        /// Same left multiplication as TranslateModel: the result is S * Model, with one scale
        /// factor per component of Vector3.
        /// </summary>
        public void ScaleModel(ref IMatrix4 Model, IVector3 Vector3)
        {
            (Model as DroidMatrix4).Value = Matrix4.Mult(Matrix4.Scale((Vector3 as DroidVector3).Value), (Model as DroidMatrix4).Value);
        }

        /// <summary>
        /// Appends w to the three components, so (1, 2, 3) with w 1 gives (1, 2, 3, 1).
        /// </summary>
        public IVector4 CreateVector4(IVector3 vec3, float w)
        {
            return new DroidVector4() { Value = new Vector4((vec3 as DroidVector3).Value, w) };
        }

        /// <summary>
        /// Keeps X, Y and Z and drops W without dividing by it, so (2, 4, 6, 2) gives (2, 4, 6).
        /// </summary>
        public IVector3 CreateVector3(IVector4 vec4)
        {
            return new DroidVector3() { Value = new Vector3((vec4 as DroidVector4).Value) };
        }

        /// <summary>
        /// Rewrites the matrix held by PV instead of returning one; the sixteen results go back in
        /// the same row order they were read.
        /// </summary>
        public void DistortProjectionViewMatrix(IMatrix4 PV, float factor)
        {
            // Each entry is passed to InterpolaDaA with the matching identity-matrix entry (1 on
            // the diagonal, 0 elsewhere) and the weight 1 - factor; with factor 0.25 the weight is
            // 0.75.
            var A = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M11, 1, 1 - factor);
            var B = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M12, 0, 1 - factor);
            var C = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M13, 0, 1 - factor);
            var D = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M14, 0, 1 - factor);
            var E = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M21, 0, 1 - factor);
            var F = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M22, 1, 1 - factor);
            var G = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M23, 0, 1 - factor);
            var H = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M24, 0, 1 - factor);
            var J = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M31, 0, 1 - factor);
            var K = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M32, 0, 1 - factor);
            var L = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M33, 1, 1 - factor);
            var M = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M34, 0, 1 - factor);
            var N = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M41, 0, 1 - factor);
            var O = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M42, 0, 1 - factor);
            var P = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M43, 0, 1 - factor);
            var Q = GLRendering.GLComponents.Utility.InterpolaDaA(((DroidMatrix4)PV).Value.M44, 1, 1 - factor);
            ((DroidMatrix4)PV).Value = new Matrix4(A, B, C, D, E, F, G, H, J, K, L, M, N, O, P, Q);
        }

        public IVector3 Cross(IVector3 veca, IVector3 vecb)
        {
            return new DroidVector3(Vector3.Cross(((DroidVector3)veca).Value, ((DroidVector3)vecb).Value));
        }

        public float Dot(IVector3 veca, IVector3 vecb)
        {
            return Vector3.Dot(((DroidVector3)veca).Value, ((DroidVector3)vecb).Value);
        }

        public bool Matrix4Equals(IMatrix4 m1, IMatrix4 m2)
        {
            // Two null arguments also give false; otherwise the entries are compared with exact
            // float equality, so a tiny rounding difference counts as unequal.
            if (m1 == null || m2 == null) return false;
            return ((DroidMatrix4)m1).Value.Equals(((DroidMatrix4)m2).Value);
        }
    }
}
