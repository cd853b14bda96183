// Shaders\StrayComplex: built-in shader 3 (AssetCacheBuiltinIds.StrayComplexShaderId). Lit
// VertexPositionNormalTexture meshes: texel times DiffuseColor, lit by the scene's first
// directional light, which SGraphics sets through Shader.ApplyDirectionalLight (DirLight0*).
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

float3 DirLight0Direction = float3(0, 0, -1);
float3 DirLight0DiffuseColor = float3(1, 1, 1);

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
    float3 Light : COLOR0;
};

VertexOutput MainVS(VertexInput input)
{
    VertexOutput output;
    output.Position = mul(mul(mul(input.Position, World), View), Projection);
    output.TexCoord = FlipUV(input.TexCoord);
    float3 worldNormal = normalize(mul(input.Normal, (float3x3)World));
    output.Light = DirLight0DiffuseColor * saturate(dot(worldNormal, -normalize(DirLight0Direction)));
    return output;
}

float4 MainPS(VertexOutput input) : COLOR0
{
    float4 color = tex2D(TextureSampler, input.TexCoord) * DiffuseColor;
    return float4(color.rgb * input.Light, color.a);
}

technique Complex
{
    pass P0
    {
        VertexShader = compile VS_SHADERMODEL MainVS();
        PixelShader = compile PS_SHADERMODEL MainPS();
    }
};
