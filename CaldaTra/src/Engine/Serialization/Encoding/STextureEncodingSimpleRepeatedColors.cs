/*
 * Compresses interleaved RGBA bytes by run-length encoding each channel separately, and restores
 * them. The encoded stream starts with five little-endian 32-bit ints: the colour count, then the
 * encoded byte lengths of the R, G, B and A sections, which follow in that order. EncodeColorArray
 * reserves the four length slots and fills each one after EncodeChannel writes that section.
 * DecodeColorArray uses the lengths to find each section for DecodeChannel.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CaldaTra.Engine.Serialization.Encoding;

public static class STextureEncodingSimpleRepeatedColors
{
    /// <summary>
    /// Expects four bytes per colour in R, G, B, A order, so an 8-byte input gives a header count
    /// of 2.
    /// </summary>
    public static byte[] EncodeColorArray(byte[] rgbaColors)
    {
        var outputBytes = new List<byte>(rgbaColors.Length);

        // Big-endian hosts reverse every int so that the stream is always little-endian, and
        // ReadInt undoes the same reversal.
        bool conversionNeeded = !BitConverter.IsLittleEndian;
        PushInt(rgbaColors.Length / 4, conversionNeeded, outputBytes);

        //Reserve space for channel lengths, we don't know the lengths so we'll push zeros for now, then replace them as we find out the lengths of the channels
        PushInt(0, conversionNeeded, outputBytes);
        PushInt(0, conversionNeeded, outputBytes);
        PushInt(0, conversionNeeded, outputBytes);
        PushInt(0, conversionNeeded, outputBytes);
        
        // Empty input ends here with a 20-byte header of zeros, since EncodeChannel reads index 0
        // unconditionally.
        if (rgbaColors.Length == 0)
        {
            return outputBytes.ToArray();
        }

        for (int i = 0; i < 4; i++)
        {
            // The section length is measured as the growth of the output list across the
            // EncodeChannel call.
            var index = outputBytes.Count;
            EncodeChannel(rgbaColors, i, conversionNeeded, outputBytes);
            var indexEnd = outputBytes.Count;
            var encodedChannelLength = indexEnd - index;
            byte[] length = BitConverter.GetBytes(encodedChannelLength);
            if (conversionNeeded)
            {
                Array.Reverse(length);
            }

            // The slot for channel i follows the colour count, so R lands at bytes 4 to 7 and A at
            // bytes 16 to 19.
            var lengthChannelIndex = 4 + (i * 4);
            for (int j = 0; j < 4; j++)
            {
                outputBytes[lengthChannelIndex] = length[j];
                lengthChannelIndex++;
            }
        }
        
        return outputBytes.ToArray();
    }

    /// <summary>
    /// Writes the first value, then a repeat count after each run, reading this channel at
    /// channelStart, channelStart+4 and so on. Channel values 7, 7, 7, 9 become 7, 2, 9, 0, because
    /// the count leaves out the run's first occurrence. conversionNeeded is not used here.
    /// </summary>
    public static void EncodeChannel(byte[] rgbaColors, int channelStart, bool conversionNeeded, List<byte> outputBytes)
    {
        byte current = rgbaColors[channelStart];
        outputBytes.Add(current);
        byte currentRepeats = 0;
        for (int i = 4 + channelStart; i < rgbaColors.Length; i += 4)
        {
            byte other = rgbaColors[i];
            if (other == current)
            {
                currentRepeats++;
                // A count that reaches 255 is written at once and counting restarts, so a long run
                // becomes a chain of 255 bytes ended by a smaller byte; 256 sevens encode as 7,
                // 255, 0.
                if (currentRepeats == 255)
                {
                    outputBytes.Add(currentRepeats);
                    currentRepeats = 0;
                }
            }
            else
            {
                outputBytes.Add(currentRepeats);
                current = other;
                outputBytes.Add(current);
                currentRepeats = 0;
            }
        }
        // Closes the last run even when its count is zero, so the decoder always finds a count
        // below 255 to end the chain.
        outputBytes.Add(currentRepeats);
    }

    /// <summary>
    /// Appends the int's four bytes, reversed first on big-endian hosts.
    /// </summary>
    public static void PushInt(int intToPush, bool conversionNeeded, List<byte> dataToPushTo)
    {
        byte[] numberOfColors = BitConverter.GetBytes(intToPush);
        if (conversionNeeded)
        {
            Array.Reverse(numberOfColors);
        }
                
        dataToPushTo.AddRange(numberOfColors);
    }
    
    public static byte[] DecodeColorArray(byte[] encodedChannels)
    {
        bool conversionNeeded = !BitConverter.IsLittleEndian;
        
        // The output size comes from the header count, not from the encoded data.
        int numberOfColors = ReadInt(encodedChannels, 0, conversionNeeded);
        byte[] data = new byte[numberOfColors * 4];
    
        // Channel sections begin after the five header ints, and each one starts at the sum of the
        // earlier sections' lengths.
        int startOfChannelData = 20;
        var rLength = ReadInt(encodedChannels, 4, conversionNeeded);
        var gLength = ReadInt(encodedChannels, 8, conversionNeeded);
        var bLength = ReadInt(encodedChannels, 12, conversionNeeded);
        var aLength = ReadInt(encodedChannels, 16, conversionNeeded);
        var channels = new int[] {rLength, gLength, bLength, aLength};

        var offset = 0;
        for (int c = 0; c < 4; c++)
        {
            DecodeChannel(encodedChannels, startOfChannelData + offset, c, channels[c], data);
            offset += channels[c];
        }
        
        return data;
    }

    private static void DecodeChannel(byte[] encodedChannels, int encodedChannelsIndexStart, int interChannelNumber, int channelLength, byte[] outputBytes)
    {
        // Starts at this channel's offset within the first colour and strides by four, so only
        // this channel's byte of each colour is written.
        var outputByteIndex = interChannelNumber;
        // The update step leaves the index unchanged, and the body moves it past the value byte
        // and every count byte.
        for (int encChannelIndex = 0; encChannelIndex < channelLength; encChannelIndex--, encChannelIndex++)
        {
            var i = encodedChannelsIndexStart + encChannelIndex;
            var value = encodedChannels[i];
        
            encChannelIndex++;
            byte numberOfRepeats = 255;
            int totalRepeats = 0;
            // Keeps adding count bytes while they equal 255, matching the encoder's chain, so 7,
            // 255, 0 gives a total of 255.
            while (numberOfRepeats == 255)
            {
                i = encodedChannelsIndexStart + encChannelIndex;
                numberOfRepeats = encodedChannels[i];
                totalRepeats += numberOfRepeats;
                encChannelIndex++;
            }

            // Writes the value totalRepeats + 1 times, which restores the run's first occurrence
            // that the count leaves out.
            for (int i2 = 0; i2 < totalRepeats + 1; i2++)
            {
                outputBytes[outputByteIndex] = value;
                outputByteIndex += 4;
            }
        }
    }

    /// <summary>
    /// Reads the four bytes at startIndex as a little-endian int, reversing them on big-endian
    /// hosts before the conversion.
    /// </summary>
    public static int ReadInt(byte[] encodedArray, int startIndex, bool conversionNeeded)
    {
        var intbytes = new byte[4];
        int index = 0;
        for (int i = startIndex; i < startIndex + 4; i++)
        {
            intbytes[index] = encodedArray[i];
            index++;
        }
        if (conversionNeeded)
        {
            Array.Reverse(intbytes);
        }
                
        return BitConverter.ToInt32(intbytes, 0);
    }
}
