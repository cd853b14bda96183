// Shaders\StrayPrimitive: built-in shader 1 (AssetCacheBuiltinIds.PrimitiveShaderId). Coloured lines
// and triangles (VertexPositionColor) from PrimitiveRenderer and PrimitiveRenderWidget.
#if OPENGL
    #define VS_SHADERMODEL vs_3_0
    #define PS_SHADERMODEL ps_3_0
#else
    #define VS_SHADERMODEL vs_4_0_level_9_1
    #define PS_SHADERMODEL ps_4_0_level_9_1
#endif

// World comes from the draw's material property block; View and Projection are set by SGraphics
// before each draw command.
float4x4 World;
float4x4 View;
float4x4 Projection;

struct VertexInput
{
    float4 Position : POSITION0;
    float4 Color : COLOR0;
};

struct VertexOutput
{
    float4 Position : POSITION0;
    float4 Color : COLOR0;
};

VertexOutput MainVS(VertexInput input)
{
    VertexOutput output;
    output.Position = mul(mul(mul(input.Position, World), View), Projection);
    output.Color = input.Color;
    return output;
}

float4 MainPS(VertexOutput input) : COLOR0
{
    return input.Color;
}

technique Primitive
{
    pass P0
    {
        VertexShader = compile VS_SHADERMODEL MainVS();
        PixelShader = compile PS_SHADERMODEL MainPS();
    }
};
