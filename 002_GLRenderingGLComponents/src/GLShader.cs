/*
 * Holds a shader program's vertex and fragment sources and its GL program id, and caches the
 * locations of its named uniforms and attributes. GLParameterHelper supplies the variable names
 * used as keys. The first lookup of a key asks the shared IGLShaderHelper for the location using
 * GLID and stores the answer, so GLID has to be set before any lookup.
 */
using System.Collections.Generic;

namespace GLRendering.GLComponents {
    /// <summary>
    /// Read-only record of one looked-up shader variable: its name, kind flag and location.
    /// </summary>
    public class GLParameter {
        public GLParameter(string key, bool uniform, int ID) {
            KEY = key;
            this.uniform = uniform;
            this.ID = ID;
        }

        public string KEY {
            get;
        }

        public bool uniform {
            get;
        }

        public int ID {
            get;
        }
    }

    /// <summary>
    /// helper per le costanti da utilizzare negli shaders
    /// </summary>
    public static class GLParameterHelper {
        /// <summary>
        /// Each value must match a variable name in the shader source; GetUniformIndex and
        /// GetAttributeIndex log a name for which the helper returns -1.
        /// </summary>
        public static string COLOR = "Color";
        public static string VERTEX_POSITION = "VertexPosition";
        public static string VERTEX_COLOR_POSITION = "VertexColor";
        public static string TEXTURE_POSREF = "TexturePosition";
        public static string SLOPE = "SLOPE";
        public static string NORMAL = "NORMAL";
        public static string RaggioLimite = "RaggioLimite";
        public static string SelectedPath = "SelectedPath";
        public static string TEXTURE_CHOISE_POSREF = "TextureChoise";
        public static string MIN_Z_VALUE = "MinZValue";
        public static string MAX_Z_VALUE = "MaxZValue";
        public static string MAP_MODE_SELECTION = "MapModeSelection";
        public static string NEAREST_PATH = "NearestPath";
        public static string MVP_MATRIX = "MVP";
        public static string MV_MATRIX = "MVMatrix";
        public static string LIGHT_MVP_MATRIX = "MVPLIGHT";
        public static string TEXTURE1 = "Texture1";
        public static string TEXTUREMAP = "TextureMap";
        public static string TEXTUREPATHS = "TexturePaths";
        public static string TEXTURE_SHADOWMAP = "ShadowMap";
        public static string PIXELOFFSETX = "PIXELOFFSETX";
        public static string PIXELOFFSETY = "PIXELOFFSETY";
        public static string TEXTUREPALETTE = "TexturePalette";
        public static string ALPHA = "AlphaC";//for each shader
        public static string YMINVISIBLE = "YMINVISIBLE";
        public static string YMAXVISIBLE = "YMAXVISIBLE";
        public static string XMINVISIBLE = "XMINVISIBLE";
        public static string XMAXVISIBLE = "XMAXVISIBLE";
        public static string SHADOWS_ENABLED = "SHADOWSENABLED";
        public static string VERTEX_NORMAL = "Normal";
        public static string NORMALMATRIX = "NormalMatrix";
        public static string MOODELMATRIX = "ModelMatrix";
        public static string LIGHT_POS = "LightPos";
        public static string LIGHT_INTENSITY = "LightIntensity";
        //GLPath
        public static string OVERWRITE_COLOR = "bOverWriteColor";
		public static string COLOR_TO_OVERWRITE = "ColorToOverwrite";

    }

    /// <summary>
    /// Pair of shader source strings, kept as given.
    /// </summary>
    public class VertexFragmentShaderConfiguration {
        public string vertexShader;
        public string fragmentShader;

        public VertexFragmentShaderConfiguration(string vertexShader, string fragmentShader) {
            this.vertexShader = vertexShader;
            this.fragmentShader = fragmentShader;
        }
    }

    public class GLShader {
        /// <summary>
        /// One helper instance shared by every GLShader, resolved from the IoC container on first
        /// use.
        /// </summary>
        static GLRendering.GLComponents.Interfaces.IGLShaderHelper _shaderhelper;
        public Dictionary<string, GLParameter> uniforms;
        public Dictionary<string, GLParameter> attributes;
        private VertexFragmentShaderConfiguration vertexfragment;

        private static GLRendering.GLComponents.Interfaces.IGLShaderHelper Shaderhelper
        {
            get {
                if (_shaderhelper == null)
                    _shaderhelper = MvvmCross.Mvx.IoCProvider.Resolve<GLRendering.GLComponents.Interfaces.IGLShaderHelper>();
                return _shaderhelper;
            }
        }

        public GLShader(VertexFragmentShaderConfiguration vertexfragment)
        {
            uniforms = new Dictionary<string, GLParameter>();
            attributes = new Dictionary<string, GLParameter>();
            this.vertexfragment = vertexfragment;
        }

        /// <summary>
        /// Cached per key, failed lookups included: a -1 result is stored and returned on later
        /// calls without asking again, and each key uses the GLID current at its first lookup.
        /// </summary>
        public int GetUniformIndex(string key)
        {
            if (!uniforms.ContainsKey(key))
            {
                int res = Shaderhelper._GetUniformIDByName.Invoke(GLID, key);
                uniforms.Add(key, new GLParameter(key, true, res));
                if (res == -1)
                    System.Diagnostics.Debug.WriteLine(string.Format("PARAMETER INDEX NOT FOUND: {0}", key));
            }
            return uniforms[key].ID;
        }

        /// <summary>
        /// Same caching as GetUniformIndex, kept in the separate attributes dictionary.
        /// </summary>
        public int GetAttributeIndex(string key)
        {
            if (!attributes.ContainsKey(key))
            {
                int res = Shaderhelper._GetAttributeIDByName.Invoke(GLID, key);
                attributes.Add(key, new GLParameter(key, true, res));
                if (res == -1)
                    System.Diagnostics.Debug.WriteLine(string.Format("PARAMETER INDEX NOT FOUND: {0}", key));
            }
            return attributes[key].ID;
        }

        public string VertexShader
        {
            get {
                return vertexfragment.vertexShader;
            }
        }

        public string FragmentShader
        {
            get
            {
                return vertexfragment.fragmentShader;
            }
        }

        int gLID;
        /// <summary>
        /// Program id passed to the helper on each key's first lookup.
        /// </summary>
        public int GLID
        {
            get
            {
                return gLID;
            }
            set
            {
                this.gLID = value;
            }
        }
    }
}
