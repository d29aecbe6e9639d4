/*
 * Resolves once, in the constructor, which sensor band best matches each of 43 wavelengths from
 * 360 to 780 in steps of 10. A target is marked invalid when its nearest band is farther away than
 * the allowed interval. The Find overloads then pick those bands from a float spectrum or a raw
 * byte buffer, putting defValue in invalid slots, so the result always has 43 values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hyperspectral.Tools;

/// <summary>
/// 指定波长的波谱查找器
/// </summary>
public class Spectrum43Finder
{
    public readonly List<(bool valid, int index)> WaveLengthIndexs = [];

    public Spectrum43Finder(float[] waveLengths, float allowMaxWaveLengthInterval)
    {
        var start = 360;
        for (int i = 0; i < 43; i++)
            WaveLengthIndexs.Add(FindClosestWaveLengthIndex(waveLengths, start + i * 10, allowMaxWaveLengthInterval));
    }

    public float[] Find(float[] spectrum, float defValue = 0)
    {
        return WaveLengthIndexs.Select(v => v.valid ? spectrum[v.index] : defValue).ToArray();
    }

    /// <summary>
    /// Reads the raw buffer as one byte per sample for types 0 and 1, 4-byte floats for type 4, and
    /// 2-byte unsigned samples for 12, 14 and 16. Any other type leaves every value at 0 rather
    /// than defValue.
    /// </summary>
    public unsafe float[] Find(byte[] spectrum, int dataType, float defValue = 0)
    {
        float[] values = new float[WaveLengthIndexs.Count];

        fixed (byte* dataPtr = spectrum)
        {
            if (dataType == 0 || dataType == 1)
            {
                for (int i = 0; i < WaveLengthIndexs.Count; i++)
                    values[i] = WaveLengthIndexs[i].valid ? dataPtr[WaveLengthIndexs[i].index] : defValue;
            }
            else if (dataType == 4)
            {
                var buffer = (float*)dataPtr;

                for (int i = 0; i < WaveLengthIndexs.Count; i++)
                    values[i] = WaveLengthIndexs[i].valid ? buffer[WaveLengthIndexs[i].index] : defValue;
            }
            else if (dataType == 12 || dataType == 14 || dataType == 16)
            {
                var buffer = (ushort*)dataPtr;

                for (int i = 0; i < WaveLengthIndexs.Count; i++)
                    values[i] = WaveLengthIndexs[i].valid ? buffer[WaveLengthIndexs[i].index] : defValue;
            }
        }

        return values;
    }

    /// <summary>
    /// Linear scan that keeps the first index with the smallest distance and stops at an exact
    /// match; a distance equal to the allowed interval still counts as valid. E.g. wavelengths 398,
    /// 401, 405 for target 400 pick index 1.
    /// </summary>
    private (bool, int) FindClosestWaveLengthIndex(float[] waveLengths, float findWavelength, float allowMaxWaveLengthInterval = 10)
    {
        if (waveLengths == null || waveLengths.Length == 0)
            throw new ArgumentException();

        (int, float) minInterval = (0, float.MaxValue);
        for (int i = 0; i < waveLengths.Length; i++)
        {
            var interval = Math.Abs(waveLengths[i] - findWavelength);
            if (interval < minInterval.Item2)
            {
                minInterval = (i, interval);

                if (interval == 0)
                {
                    break;
                }
            }
        }

        if (minInterval.Item2 > allowMaxWaveLengthInterval)
        {
            return (false, -1);
        }
        else
        {
            return (true, minInterval.Item1);
        }
    }
}
