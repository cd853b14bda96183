// Shaders\StrayBasicPositionNormalTexture: built-in shader 5
// (AssetCacheBuiltinIds.BasicEffectPositionNormalTextureShaderId). VertexPositionNormalTexture
// meshes, textured and tinted by DiffuseColor, unlit.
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

// Multiplies every texel (the draw's texture is bound at sampler slot 0).
float4 DiffuseColor = float4(1, 1, 1, 1);
// (signX, centreX, signY, centreY): a sign of -1 mirrors the UV around the centre (CSpriteRender
// flips a sprite inside its atlas rectangle); (1, 0, 1, 0) leaves it as it is.
float4 UVFlip = float4(1, 0, 1, 0);

sampler2D TextureSampler : register(s0);

float2 FlipUV(float2 uv)
{
    return float2(UVFlip.y + (uv.x - UVFlip.y) * UVFlip.x, UVFlip.w + (uv.y - UVFlip.w) * UVFlip.z);
}

struct VertexInput
{
    float4 Position : POSITION0;
    float3 Normal : NORMAL0;
    float2 TexCoord : TEXCOORD0;
};

struct VertexOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

VertexOutput MainVS(VertexInput input)
{
    VertexOutput output;
    output.Position = mul(mul(mul(input.Position, World), View), Projection);
    output.TexCoord = FlipUV(input.TexCoord);
    return output;
}

float4 MainPS(VertexOutput input) : COLOR0
{
    return tex2D(TextureSampler, input.TexCoord) * DiffuseColor;
}

technique BasicPositionNormalTexture
{
    pass P0
    {
        VertexShader = compile VS_SHADERMODEL MainVS();
        PixelShader = compile PS_SHADERMODEL MainPS();
    }
};
