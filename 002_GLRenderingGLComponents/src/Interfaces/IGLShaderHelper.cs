/*
 * Exposes the shader registry by GLShadersType, all shaders as an array, and two functions from an
 * int and a name to an int ID for uniforms and attributes.
 */
using System;
using System.Collections.Generic;
using GLComponents.Models;

namespace GLRendering.GLComponents.Interfaces {
    public interface IGLShaderHelper
    {
        Dictionary<GLShadersType, GLShader> ShadersRegister { get; }
        GLShader[] GLAllShaders { get; }

        Func<int, string, int> _GetUniformIDByName { get; }

        Func<int, string, int> _GetAttributeIDByName { get; }
    }
}
