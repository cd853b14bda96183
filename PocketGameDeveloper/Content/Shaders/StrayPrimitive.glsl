// Shaders\StrayPrimitive for OpenGL (DesktopGL): the GLSL of MainVS and MainPS in StrayPrimitive.fx. The build step
// BuildEffects (PocketGameDeveloper.csproj) writes this file into the effect once per stage, after the
// declarations it takes from the .fx: its parameters, the attributes of its VertexInput (vertex
// stage) and its sampler (pixel stage), under their .fx names.
varying vec4 ColorOut;

#ifdef VERTEX_SHADER
void MainVS()
{
    gl_Position = Position * World * View * Projection;
    ColorOut = Color;
}
#endif

#ifdef PIXEL_SHADER
vec4 MainPS()
{
    return ColorOut;
}
#endif
