using System;
using Microsoft.Xna.Framework.Graphics;

namespace CaldaTra.Graphics
{
    /// <summary>
    /// Describes the sampler a texture wants: its filter and the address mode of each axis. Equal
    /// keys share one cached SamplerState in SGraphics.
    /// </summary>
    /// <remarks>
    /// The parameterless key is Linear filtering with Wrap addressing, the first values of both
    /// MonoGame enums.
    /// </remarks>
    public struct TextureSamplerKey : IEquatable<TextureSamplerKey>
    {
        public TextureFilter Filter { get; }
        public TextureAddressMode AddressU { get; }
        public TextureAddressMode AddressV { get; }
        public TextureAddressMode AddressW { get; }

        /// <summary>
        /// Uses the same address mode on all three axes.
        /// </summary>
        public TextureSamplerKey(TextureFilter filter, TextureAddressMode addressMode)
            : this(filter, addressMode, addressMode, addressMode)
        {
        }

        public TextureSamplerKey(TextureFilter filter, TextureAddressMode addressU, TextureAddressMode addressV, TextureAddressMode addressW)
        {
            Filter = filter;
            AddressU = addressU;
            AddressV = addressV;
            AddressW = addressW;
        }

        public bool Equals(TextureSamplerKey other)
        {
            return Filter == other.Filter && AddressU == other.AddressU && AddressV == other.AddressV && AddressW == other.AddressW;
        }

        public override bool Equals(object obj)
        {
            return obj is TextureSamplerKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Filter, AddressU, AddressV, AddressW);
        }
    }
}
