/*
 * Builds an OpenGL ES 2.0 shader program from vertex and fragment shader source. LoadShaders
 * compiles both sources through CompileShader, attaches them, links through LinkProgram and
 * returns the program handle. If any step fails, it deletes whatever it created and returns -1.
 * After a successful link the shader objects are released, so the program handle is the only GL
 * object the caller has to manage. ValidateProgram is not called by LoadShaders; it checks a
 * program the caller passes in.
 */
using System;
using System.Text;
using OpenTK.Graphics.ES20;

namespace App3
{
    static class ShaderHelper
    {
        public static int LoadShaders(string vertex, string fragment)
        {
            int vertShader, fragShader;

            // Create shader program
            var program = GL.CreateProgram();

            // If this fails, the program made above is deleted. If only the fragment shader
            // fails, the vertex shader is deleted too.
            if (!CompileShader(ShaderType.VertexShader, vertex, out vertShader))
            {
                // Returning -1 tells callers the load failed, and the handle from GL.CreateProgram
                // is gone once the program is deleted.
                Console.WriteLine("Failed to compile vertex shader");
                GL.DeleteProgram(program);
                return -1;
            }

            // Create and compile fragment shader
            if (!CompileShader(ShaderType.FragmentShader, fragment, out fragShader))
            {
                Console.WriteLine("Failed to compile fragment shader");
                GL.DeleteShader(vertShader);
                GL.DeleteProgram(program);
                return -1;
            }

            // Attach shaders to program
            GL.AttachShader(program, vertShader);
            // Linking combines whatever is attached at that moment, so both shaders must be
            // attached before LinkProgram runs.
            GL.AttachShader(program, fragShader);

            // Link shaders
            if (!LinkProgram(program))
            {
                // LinkProgram leaves the failed program and its shaders in place, so they are
                // deleted here before returning.
                Console.WriteLine("Failed to link program: {0:x}", program);
                if (vertShader != 0)
                {
                    GL.DeleteShader(vertShader);
                }

                if (fragShader != 0)
                {
                    GL.DeleteShader(fragShader);
                }

                if (program != 0)
                {
                    GL.DeleteProgram(program);
                    program = 0;
                }

                return -1;
            }

            // Release shaders
            if (vertShader != 0)
            {
                // A linked program keeps its executable, so the shaders are no longer needed.
                // Detaching first lets the delete free each shader at once, instead of leaving it
                // flagged for deletion while still attached.
                GL.DetachShader(program, vertShader);
                GL.DeleteShader(vertShader);
            }

            if (fragShader != 0)
            {
                GL.DetachShader(program, fragShader);
                GL.DeleteShader(fragShader);
            }

            return program;
        }

        public static bool CompileShader(ShaderType type, string src, out int shader)
        {
            // When compilation fails the shader is deleted here, but the out parameter still
            // carries its now-invalid name.
            shader = GL.CreateShader(type);
            GL.ShaderSource(shader, src);
            GL.CompileShader(shader);

            var status = 0;
            GL.GetShader(shader, ShaderParameter.CompileStatus, out status);
            if (status == 0)
            {
                GL.DeleteShader(shader);
                return false;
            }

            return true;
        }

        public static bool LinkProgram(int prog)
        {
            GL.LinkProgram(prog);

            var status = 0;
            GL.GetProgram(prog, ProgramParameter.LinkStatus, out status);

            // GL reports link status as GL_FALSE (0) or GL_TRUE, so any nonzero value means the
            // link succeeded.
            return status != 0;
        }

        /// <summary>
        /// The info log is only printed, and the result reports the outcome of validation.
        /// </summary>
        public static bool ValidateProgram(int prog)
        {
            int logLength, status = 0;
            GL.ValidateProgram(prog);
            GL.GetProgram(prog, ProgramParameter.InfoLogLength, out logLength);

            // A length of zero means GL has no log text, so nothing is read or printed.
            if (logLength > 0)
            {
                var log = new StringBuilder(logLength);
                GL.GetProgramInfoLog(prog, logLength, out logLength, log);
                Console.WriteLine("Program validate log:\n{0}", log);
            }

            GL.GetProgram(prog, ProgramParameter.ValidateStatus, out status);
            return status != 0;
        }
    }
}
