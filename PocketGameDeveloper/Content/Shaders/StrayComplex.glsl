// Shaders\StrayComplex for OpenGL (DesktopGL): the GLSL of MainVS and MainPS in StrayComplex.fx. The build step
// BuildEffects (PocketGameDeveloper.csproj) writes this file into the effect once per stage, after the
// declarations it takes from the .fx: its parameters, the attributes of its VertexInput (vertex
// stage) and its sampler (pixel stage), under their .fx names.
varying vec2 TexCoordOut;
varying vec3 LightOut;

#ifdef VERTEX_SHADER
vec2 FlipUV(vec2 uv)
{
    return vec2(UVFlip.y + (uv.x - UVFlip.y) * UVFlip.x, UVFlip.w + (uv.y - UVFlip.w) * UVFlip.z);
}

void MainVS()
{
    gl_Position = Position * World * View * Projection;
    TexCoordOut = FlipUV(TexCoord);
    // The normal turned by World's 3x3 part, as mul(Normal, (float3x3)World).
    vec3 worldNormal = normalize((vec4(Normal, 0.0) * World).xyz);
    LightOut = DirLight0DiffuseColor * clamp(dot(worldNormal, -normalize(DirLight0Direction)), 0.0, 1.0);
}
#endif

#ifdef PIXEL_SHADER
vec4 MainPS()
{
    vec4 color = texture2D(TextureSampler, TexCoordOut) * DiffuseColor;
    return vec4(color.rgb * LightOut, color.a);
}
#endif
