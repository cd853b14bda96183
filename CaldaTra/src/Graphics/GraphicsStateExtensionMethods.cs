/*
 * Translates the engine's own blend and depth enum values into the matching shared XNA preset
 * state objects. Draw commands can therefore store a plain enum and resolve the device state when
 * it is needed.
 */
namespace CaldaTra.Graphics
{
    using Microsoft.Xna.Framework.Graphics;

    public static class GraphicsStateExtensionMethods
    {
        public static BlendState GetBlendState(this DrawCommandBase.BlendState AlphaState)
        {
            switch (AlphaState)
            {
                case DrawCommandBase.BlendState.Additive:
                    return BlendState.Additive;
                case DrawCommandBase.BlendState.AlphaBlend:
                    return BlendState.AlphaBlend;
                case DrawCommandBase.BlendState.NonPremultiplied:
                    return BlendState.NonPremultiplied;
                case DrawCommandBase.BlendState.Opaque:
                    return BlendState.Opaque;
            }
            // Any value not listed, such as one cast from an out-of-range integer, falls back to
            // Opaque.
            return BlendState.Opaque;
        }

        public static DepthStencilState GetDepthState(this DrawCommandBase.DepthBuffer DepthState)
        {
            switch (DepthState)
            {
                case DrawCommandBase.DepthBuffer.Default:
                    return DepthStencilState.Default;
                case DrawCommandBase.DepthBuffer.DepthRead:
                    return DepthStencilState.DepthRead;
                case DrawCommandBase.DepthBuffer.None:
                    return DepthStencilState.None;
            }
            // Unlisted values fall back to the default read-write depth test.
            return DepthStencilState.Default;
        }
    }
}
