// Shaders\StrayBasic for OpenGL (DesktopGL): the GLSL of MainVS and MainPS in StrayBasic.fx. The build step
// BuildEffects (PocketGameDeveloper.csproj) writes this file into the effect once per stage, after the
// declarations it takes from the .fx: its parameters, the attributes of its VertexInput (vertex
// stage) and its sampler (pixel stage), under their .fx names.
varying vec2 TexCoordOut;

#ifdef VERTEX_SHADER
vec2 FlipUV(vec2 uv)
{
    return vec2(UVFlip.y + (uv.x - UVFlip.y) * UVFlip.x, UVFlip.w + (uv.y - UVFlip.w) * UVFlip.z);
}

void MainVS()
{
    gl_Position = Position * World * View * Projection;
    TexCoordOut = FlipUV(TexCoord);
}
#endif

#ifdef PIXEL_SHADER
vec4 MainPS()
{
    return texture2D(TextureSampler, TexCoordOut) * DiffuseColor;
}
#endif
