/*
 * Converts between Color arrays and flat byte arrays holding four bytes per colour in R, G, B, A
 * order, the layout that STextureEncodingSimpleRepeatedColors encodes and decodes.
 */
using Microsoft.Xna.Framework;

namespace CaldaTra.Engine.Serialization.Encoding;

public static class STextureEncodingHelper
{
    public static byte[] ColorArrayToInterwovenChannels(Color[] cols)
    {
        // Colour i takes bytes 4i to 4i+3, so the red of colour 2 goes at index 8.
        var bytes = new byte[cols.Length * 4];
        for (int i = 0; i < cols.Length; i++)
        {
            bytes[i * 4] = cols[i].R;
            bytes[(i * 4) + 1] = cols[i].G;
            bytes[(i * 4) + 2] = cols[i].B;
            bytes[(i * 4) + 3] = cols[i].A;
        }
        return bytes;
    }
    
    public static Color[] InterwovenChannelsToColors(byte[] interwovenChannels)
    {
        // Integer division drops trailing bytes that don't fill a whole colour, so a 10-byte input
        // gives two colours.
        var cols = new Color[interwovenChannels.Length / 4];
        for (int i = 0; i < cols.Length; i++)
        {
            var index = i * 4;
            cols[i] = new Color(interwovenChannels[index], interwovenChannels[index + 1], interwovenChannels[index + 2], interwovenChannels[index + 3]);
        }
        return cols;
    }
}
