/*
 * Keeps the GLSL source of each program as string constants and, when constructed, pairs one
 * vertex source with one fragment source per GLShadersType, wraps each pair in a GLShader and
 * files it in ShadersRegister. GLAllShaders is an array of those same objects, taken once.
 * ShadowFragment and Map3DFragment are built by string concatenation onto ShadowFragmentCommon, so
 * their main functions can call clipped and shadow. Uniform and attribute locations are looked up
 * later through the two delegates, which reach GL only when invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using OpenTK.Graphics.ES20;

namespace App3
{
    /// <summary>
    /// One GLSL ES 1.00 program per GLShadersType. The renderer blends with One, OneMinusSrcAlpha,
    /// so every fragment shader outputs premultiplied colour (rgb*a) times AlphaC; textures are
    /// taken as straight alpha. Names are those of GLParameterHelper.
    /// </summary>
    public class GLShaderHelper : IGLShaderHelper
    {
        /// <summary>
        /// VertexPosition and MVP appear in every vertex source here; TexturePosition appears in
        /// all but ColorVertex, which takes Color instead, and ShadowMapVertex, which has positions
        /// only.
        /// </summary>
        const string TextureVertex = @"#version 100
attribute vec3 VertexPosition;
attribute vec2 TexturePosition;
uniform mat4 MVP;
varying vec2 vTex;
void main()
{
    vTex = TexturePosition;
    gl_Position = MVP * vec4(VertexPosition, 1.0);
}";

        /// <summary>
        /// Example: a texel (1, 0, 0, 0.5) with AlphaC 0.5 becomes (0.5, 0, 0, 0.5) after
        /// premultiplying, then (0.25, 0, 0, 0.25), so AlphaC fades colour and coverage together.
        /// </summary>
        const string TextureFragment = @"#version 100
precision mediump float;
uniform sampler2D Texture1;
uniform float AlphaC;
varying vec2 vTex;
void main()
{
    vec4 c = texture2D(Texture1, vTex);
    gl_FragColor = vec4(c.rgb * c.a, c.a) * AlphaC;
}";

        /// <summary>
        /// Limits are inclusive and in texture coordinates, and there is no 100 sentinel here, so
        /// the whole image shows only with limits covering 0..1. With XMINVISIBLE 0.25, a fragment
        /// at vTex.x 0.2 is discarded.
        /// </summary>
        const string RectLimitFragment = @"#version 100
precision mediump float;
uniform sampler2D Texture1;
uniform float AlphaC;
uniform float YMINVISIBLE;
uniform float YMAXVISIBLE;
uniform float XMINVISIBLE;
uniform float XMAXVISIBLE;
varying vec2 vTex;
void main()
{
    if (vTex.x < XMINVISIBLE || vTex.x > XMAXVISIBLE || vTex.y < YMINVISIBLE || vTex.y > YMAXVISIBLE)
        discard;
    vec4 c = texture2D(Texture1, vTex);
    gl_FragColor = vec4(c.rgb * c.a, c.a) * AlphaC;
}";

        /// <summary>
        /// vShadow keeps its w, and the divide by w is left to shadow() per fragment, because
        /// interpolating an already divided position across a triangle would not be
        /// perspective-correct.
        /// </summary>
        const string ShadowVertex = @"#version 100
attribute vec3 VertexPosition;
attribute vec2 TexturePosition;
uniform mat4 MVP;
uniform mat4 MVPLIGHT;
varying vec2 vTex;
varying vec4 vShadow;
void main()
{
    vTex = TexturePosition;
    vShadow = MVPLIGHT * vec4(VertexPosition, 1.0);
    gl_Position = MVP * vec4(VertexPosition, 1.0);
}";

        // Shared by both shadow fragment shaders: a limit of 100 (or more) means no clipping on
        // that side; MVPLIGHT already maps to 0..1, so the depth is compared with ShadowMap.r.
        const string ShadowFragmentCommon = @"#version 100
precision mediump float;
uniform sampler2D Texture1;
uniform sampler2D ShadowMap;
uniform float AlphaC;
uniform float SHADOWSENABLED;
uniform float YMINVISIBLE;
uniform float YMAXVISIBLE;
uniform float XMINVISIBLE;
uniform float XMAXVISIBLE;
varying vec2 vTex;
varying vec4 vShadow;
bool clipped(vec2 t)
{
    return (XMINVISIBLE < 99.5 && t.x < XMINVISIBLE) || (XMAXVISIBLE < 99.5 && t.x > XMAXVISIBLE)
        || (YMINVISIBLE < 99.5 && t.y < YMINVISIBLE) || (YMAXVISIBLE < 99.5 && t.y > YMAXVISIBLE);
}
float shadow()
{
    vec3 s = vShadow.xyz / vShadow.w;
    if (SHADOWSENABLED < 0.5 || s.x < 0.0 || s.x > 1.0 || s.y < 0.0 || s.y > 1.0)
        return 1.0;
    return s.z - 0.005 > texture2D(ShadowMap, s.xy).r ? 0.6 : 1.0;
}
";

        /// <summary>
        /// The shadow factor scales rgb before premultiplying and leaves alpha alone, so shadowed
        /// pixels darken without becoming more transparent. Example: s.z 0.7 over a stored 0.6
        /// gives 0.695 &gt; 0.6, so the factor is 0.6. A stored 0.698 gives 1.0, because the 0.005
        /// bias stops a surface from shadowing itself.
        /// </summary>
        const string ShadowFragment = ShadowFragmentCommon + @"void main()
{
    if (clipped(vTex))
        discard;
    vec4 c = texture2D(Texture1, vTex);
    c.rgb *= shadow();
    gl_FragColor = vec4(c.rgb * c.a, c.a) * AlphaC;
}";

        // Diffuse light per vertex; NORMAL is an unnormalised sum of face normals (zero on the
        // last column), lit on both sides.
        const string Map3DVertex = @"#version 100
attribute vec3 VertexPosition;
attribute vec2 TexturePosition;
attribute float TextureChoise;
attribute float SLOPE;
attribute vec3 NORMAL;
uniform mat4 MVP;
uniform mat4 MVPLIGHT;
uniform mat4 MVMatrix;
uniform mat4 NormalMatrix;
uniform vec3 LightPos;
varying vec2 vTex;
varying vec4 vShadow;
varying vec3 vPos;
varying float vChoise;
varying float vSlope;
varying float vLight;
void main()
{
    vec4 eye = MVMatrix * vec4(VertexPosition, 1.0);
    vec3 n = (NormalMatrix * vec4(NORMAL, 0.0)).xyz;
    vLight = length(n) > 0.0 ? abs(dot(normalize(n), normalize(LightPos - eye.xyz))) : 1.0;
    vTex = TexturePosition;
    vShadow = MVPLIGHT * vec4(VertexPosition, 1.0);
    vPos = VertexPosition;
    vChoise = TextureChoise;
    vSlope = SLOPE;
    gl_Position = MVP * vec4(VertexPosition, 1.0);
}";

        // TextureChoise 0 is the surround (Texture1); 1 and 2 are inside the map: TextureMap, or
        // the palette by altitude (MapModeSelection 0.2) or slope (0.3), with TexturePaths on top.
        // Faded out towards RaggioLimite, the distance from the centre.
        const string Map3DFragment = ShadowFragmentCommon + @"uniform sampler2D TextureMap;
uniform sampler2D TexturePaths;
uniform sampler2D TexturePalette;
uniform float RaggioLimite;
uniform float MinZValue;
uniform float MaxZValue;
uniform float MapModeSelection;
varying vec3 vPos;
varying float vChoise;
varying float vSlope;
varying float vLight;
void main()
{
    float d = length(vPos.xy);
    if (d > RaggioLimite || clipped(vTex))
        discard;
    vec4 c;
    if (vChoise < 0.5)
        c = texture2D(Texture1, vTex);
    else
    {
        if (MapModeSelection > 0.25)
            c = texture2D(TexturePalette, vec2(0.5, clamp(vSlope, 0.0, 1.0)));
        else if (MapModeSelection > 0.15)
            c = texture2D(TexturePalette, vec2(0.5, clamp((vPos.z - MinZValue) / max(MaxZValue - MinZValue, 0.0001), 0.0, 1.0)));
        else
            c = texture2D(TextureMap, vTex);
        vec4 p = texture2D(TexturePaths, vTex);
        c = vec4(mix(c.rgb, p.rgb, p.a), p.a + c.a * (1.0 - p.a));
    }
    c.rgb *= (0.4 + 0.6 * vLight) * shadow();
    float a = c.a * AlphaC * (1.0 - smoothstep(0.9 * RaggioLimite, RaggioLimite, d));
    gl_FragColor = vec4(c.rgb * a, a);
}";

        const string ColorVertex = @"#version 100
attribute vec3 VertexPosition;
attribute vec4 Color;
uniform mat4 MVP;
varying vec4 vColor;
void main()
{
    vColor = Color;
    gl_Position = MVP * vec4(VertexPosition, 1.0);
}";

        /// <summary>
        /// bOverWriteColor is a float flag read against 0.5. Above it, every fragment takes the
        /// single ColorToOverwrite; otherwise it takes the interpolated vertex colour. Either is
        /// then premultiplied and scaled by AlphaC.
        /// </summary>
        const string ColorFragment = @"#version 100
precision mediump float;
uniform float AlphaC;
uniform float bOverWriteColor;
uniform vec4 ColorToOverwrite;
varying vec4 vColor;
void main()
{
    vec4 c = bOverWriteColor > 0.5 ? ColorToOverwrite : vColor;
    gl_FragColor = vec4(c.rgb * c.a, c.a) * AlphaC;
}";

        const string ShadowMapVertex = @"#version 100
attribute vec3 VertexPosition;
uniform mat4 MVP;
void main()
{
    gl_Position = MVP * vec4(VertexPosition, 1.0);
}";

        // Only the depth is used; the colour buffer is cleared to white.
        const string ShadowMapFragment = @"#version 100
precision mediump float;
void main()
{
    gl_FragColor = vec4(1.0);
}";

        public GLShaderHelper()
        {
            // The collection initialiser calls Add, so a repeated key would throw
            // ArgumentException. Each of the nine GLShadersType values appears once, so a lookup
            // by any of them succeeds. With_Texture, OnlyTexture and Image get separate GLShader
            // objects built from the same source pair as GLTextureShader.
            ShadersRegister = new Dictionary<GLShadersType, GLShader>
            {
                { GLShadersType.GLTextureShaderWithRectLimit, Create(TextureVertex, RectLimitFragment) },
                { GLShadersType.GLTextureShader, Create(TextureVertex, TextureFragment) },
                { GLShadersType.GLTextureShaderShadow, Create(ShadowVertex, ShadowFragment) },
                { GLShadersType.Map3DShadow, Create(Map3DVertex, Map3DFragment) },
                { GLShadersType.GLColorShader, Create(ColorVertex, ColorFragment) },
                { GLShadersType.With_Texture, Create(TextureVertex, TextureFragment) },
                { GLShadersType.OnlyTexture, Create(TextureVertex, TextureFragment) },
                { GLShadersType.Image, Create(TextureVertex, TextureFragment) },
                { GLShadersType.GL_GENERATE_SHADOW_MAP_NO_TEXTURES, Create(ShadowMapVertex, ShadowMapFragment) },
            };
            // Copied once from the dictionary's values, so entries later added to or replaced in
            // ShadersRegister do not appear here.
            GLAllShaders = ShadersRegister.Values.ToArray();
        }

        static GLShader Create(string vertex, string fragment)
        {
            return new GLShader(new VertexFragmentShaderConfiguration(vertex, fragment));
        }

        public Dictionary<GLShadersType, GLShader> ShadersRegister { get; }

        public GLShader[] GLAllShaders { get; }

        /// <summary>
        /// The lambda defers GL.GetUniformLocation until it is invoked, so at that point it needs a
        /// linked program id and a current GL context. GL returns -1 for a name that is not an
        /// active uniform.
        /// </summary>
        public Func<int, string, int> _GetUniformIDByName { get; } = (prog, name) => GL.GetUniformLocation(prog, name);

        /// <summary>
        /// Works the same way for attributes. For example, asking the program built from
        /// ColorVertex for TexturePosition yields -1, since that source declares no such attribute.
        /// </summary>
        public Func<int, string, int> _GetAttributeIDByName { get; } = (prog, name) => GL.GetAttribLocation(prog, name);
    }
}
