/*
 * Implements the per-pixel spectral operations of the point-processing base class for
 * band-interleaved-by-line (BIL) data, where one image line holds all samples of band 0, then all
 * samples of band 1, and so on. Byte buffers are read through pinned pointers and reinterpreted by
 * a dataType code: 0 and 1 as one byte, 4 as float, 12 and 14 as ushort. The float overloads work
 * on plain arrays instead. Calibration subtracts dark values, applies white-reference or per-band
 * gain/offset corrections through Tools.Calculate.ReflexCalibration, and resamples spectra onto
 * new wavelengths by linear interpolation. Pixel extraction and pseudo-colour both read one point
 * through the file object's ParallelFor callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Hyperspectral.SpectralProc.BIL
{
    /// <summary>
    /// BIL 样式的点数据(光谱)处理类
    /// 该类已支持： BIL
    /// </summary>
    public class PointBIL : SpectraOfPoint
    {
        /// <summary>
        /// 点数据转换成  BIL 编码（bands.samples）
        /// 假设当前点的光谱为 float[]{1,2,3,4} ，sample=2 bands = 4
        /// 则转换成 BIL 为 1,1,2,2,3,3,4,4
        /// </summary>
        /// <param name="pointData">点数据</param>
        /// <param name="samples">采样</param>
        /// <param name="bands">波段多少</param>
        /// <returns></returns>
        public override float[] PointDataToLineData(float[] pointData, int samples, int bands)
        {
            // The output repeats every band across the whole line, so its length is bands *
            // samples. pointData needs at least bands entries or the read below throws.
            float[] lineData = new float[bands * samples];
            // 将当前点光谱值，装配成一行。 
            for (int band = 0; band < bands; band++)
            {
                // Each band value is read once, then copied into every sample of that band's row.
                var thisBandValue = pointData[band];
                for (int sample = 0; sample < samples; sample++)
                {
                    // Band rows are laid end to end, so with samples = 2, band 2 fills indices 4
                    // and 5.
                    var index = samples * band + sample;
                    lineData[index] = thisBandValue;
                }
            }
            // With the documented input {1,2,3,4}, samples = 2 and bands = 4, the loops produce
            // 1,1,2,2,3,3,4,4.
            return lineData;
        }

        /// <summary>
        /// 点数据转换成  BIL 编码（bands.samples）
        /// 假设当前点的光谱为 float[]{1,2,3,4} ，sample=2 bands = 4 lines = 2
        /// 则转换成 BIL 为 1,1,2,2,3,3,4,4,1,1,2,2,3,3,4,4
        /// </summary>
        /// <param name="pointData">点数据</param>
        /// <param name="samples">采样</param>
        /// <param name="bands">波段多少</param>
        /// <returns></returns>
        public override float[] PointDataToLineData(float[] pointData, int samples, int bands, int lines)
        {
            // Builds one BIL line first; every line of the block is then an identical copy of it.
            var lineData = PointDataToLineData(pointData, samples, bands);
            List<float> resList = new List<float>();
            for (int i = 0; i < lines; i++)
            {
                // Appends the same line lines times, so lines = 3 gives three back-to-back copies.
                // A lines value of zero or less leaves the list empty.
                resList.AddRange(lineData);
            }
            return resList.ToArray();
        }

        /// <summary>
        /// 获得该点对应的支持波段组合的像素数据
        /// </summary>
        /// <param name="point">目标点信息</param>
        /// <param name="supportBands">支持的波段编号(起始为0)</param>
        public override float[] GetSupportBands(SpectralFile.SPE spe, Point point, int[] supportBands = null)
        {
            // Stays null unless the callback runs, and in that case null is what the caller
            // receives.
            float[] resData = null;
            // Reads a single point, so the callback fires for that one pixel; supportBands is
            // passed through unchanged to select the bands.
            spe.ParallelFor(new Point[] { point },
                (x, y, data) =>
                {
                    // Keeps the array handed to the callback as the method's result.
                    resData = data;
                },
                supportBands, null);
            return resData;
        }

        /// <summary>
        /// 绝对定标
        /// </summary>
        /// <param name="lineData">当前点的光谱</param>
        /// <param name="blackData">绝对定标的黑体值</param>
        /// <param name="bands">当前光谱的通道数</param>
        /// <param name="dataType">当前数据类型</param>
        public override unsafe byte[] BlackCalibration(byte[] lineData, byte[] blackData, int bands, int dataType)
        {
            // The result has the same byte length as the input. Only the first bands elements of
            // the chosen type are written, so any later bytes stay zero.
            byte[] resData = new byte[lineData.Length];
            // Pinning all three arrays lets each branch reinterpret the same bytes as byte, float
            // or ushort by casting the pointer. As a result, band counts elements of that type
            // rather than bytes.
            fixed (byte* pResData = resData, pBlackData = blackData, pLineData = lineData)
            {
                // 波段
                for (int band = 0; band < bands; band++)
                {
                    // Codes 0 and 1 are both handled as one byte per band. Negative differences
                    // clamp to 0, so 10 - 15 gives 0 while 15 - 10 gives 5.
                    if (dataType == 0)  // 8bit
                    {
                        // The subtraction is done in int, so a dark value above the pixel value
                        // gives a negative number that Math.Max can clamp.
                        int pointValue = *(pLineData + band);
                        int blackValue = *(pBlackData + band);
                        *(pResData + band) = (byte)Math.Max(0, pointValue - blackValue);
                    }
                    else if (dataType == 1)  // 1byte
                    {
                        // Code 1 runs the same byte arithmetic as code 0.
                        int pointValue = *(pLineData + band);
                        int blackValue = *(pBlackData + band);
                        *(pResData + band) = (byte)Math.Max(0, pointValue - blackValue);
                    }
                    else if (dataType == 4)     // 4byte，float
                    {
                        // Float values are read four bytes at a time, so lineData and blackData
                        // each need at least 4 * bands bytes.
                        float pointValue = *((float*)pLineData + band);
                        float blackValue = *((float*)pBlackData + band);
                        *((float*)pResData + band) = Math.Max(0.0f, pointValue - blackValue);
                    }
                    else if (dataType == 12)    // ushort
                    {
                        // Codes 12 and 14 share the same two-byte unsigned path. Subtracting as
                        // int before clamping keeps 100 - 300 from wrapping to a large ushort; it
                        // becomes 0 instead.
                        int pointValue = *((ushort*)pLineData + band);
                        int blackValue = *((ushort*)pBlackData + band);
                        *((ushort*)pResData + band) = (ushort)Math.Max(0, pointValue - blackValue);
                    }
                    else if (dataType == 14)    // uint16
                    {
                        int pointValue = *((ushort*)pLineData + band);
                        int blackValue = *((ushort*)pBlackData + band);
                        *((ushort*)pResData + band) = (ushort)Math.Max(0, pointValue - blackValue);
                    }
                    else
                    {
                        // Any other code throws on the first band, before any output is returned.
                        throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
                    }
                }
            }

            return resData;
        }

        /// <summary>
        /// 绝对定标
        /// </summary>
        /// <param name="lineData">当前点的光谱</param>
        /// <param name="blackData">绝对定标的黑体值</param>
        /// <param name="bands">当前光谱的通道数</param>
        /// <param name="dataType">当前数据类型</param>
        public override unsafe byte[] BlackCalibration(byte[] lineData, float[] blackData, int bands, int dataType)
        {
            // Uses the same layout rules as the byte-dark overload, but the dark values arrive as
            // one float per band, so blackData needs bands entries.
            byte[] resData = new byte[lineData.Length];
            fixed (byte* pResData = resData, pPointData = lineData)
            {
                // 波段
                for (int band = 0; band < bands; band++)
                {
                    if (dataType == 0)  // 8bit
                    {
                        int pointValue = *(pPointData + band);
                        // The subtraction is done in float and the cast back to byte truncates, so
                        // 200 - 3.7 = 196.3 is stored as 196.
                        float blackValue = blackData[band];
                        *(pResData + band) = (byte)Math.Max(0.0f, pointValue - blackValue);
                    }
                    else if (dataType == 1)  // 1byte
                    {
                        int pointValue = *(pPointData + band);
                        float blackValue = blackData[band];
                        *(pResData + band) = (byte)Math.Max(0.0f, pointValue - blackValue);
                    }
                    else if (dataType == 4)     // 4byte，float
                    {
                        // The pixel is read as float, while the dark value is indexed by band
                        // directly from the float array.
                        float pointValue = *((float*)pPointData + band);
                        float blackValue = blackData[band];
                        *((float*)pResData + band) = Math.Max(0.0f, pointValue - blackValue);
                    }
                    else if (dataType == 12)    // ushort
                    {
                        int pointValue = *((ushort*)pPointData + band);
                        // Casting to ushort after the clamp drops the fraction the same way, so
                        // 1000 - 0.5 is stored as 999.
                        float blackValue = blackData[band];
                        *((ushort*)pResData + band) = (ushort)Math.Max(0.0f, pointValue - blackValue);
                    }
                    else if (dataType == 14)    // uint16
                    {
                        int pointValue = *((ushort*)pPointData + band);
                        float blackValue = blackData[band];
                        *((ushort*)pResData + band) = (ushort)Math.Max(0.0f, pointValue - blackValue);
                    }
                    else
                    {
                        // Unsupported codes throw before any band is written for the caller.
                        throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
                    }
                }
            }

            return resData;
        }

        /// <summary>
        /// 绝对定标
        /// </summary>
        /// <param name="pointData">当前点的光谱</param>
        /// <param name="blackData">绝对定标的黑体值</param>
        public override float[] BlackCalibration(float[] pointData, float[] blackData)
        {
            // The output length follows pointData, and blackData must have at least as many
            // entries.
            float[] resData = new float[pointData.Length];

            for (int i = 0; i < pointData.Length; i++)
            {
                float pointValue = pointData[i];
                float blackValue = blackData[i];
                // Negative results clamp to zero, so 5 - 8 gives 0 while 8 - 5 gives 3.
                resData[i] = Math.Max(0.0f, pointValue - blackValue);
            }

            return resData;
        }

        /// <summary>
        /// 相对定标
        /// </summary>
        /// <param name="pointData">当前点的光谱,bh表示每个通道的数据</param>
        /// <param name="blackPointData">该点的黑体值，bh每个波段都有一个黑体数据 </param>
        /// <param name="whitePointData">该点的白体值</param>
        /// <param name="whiteCoefficient">白板修正系数</param>
        /// <param name="bands">当前光谱的通道数</param>
        /// <param name="dataType">当前数据类型</param>
        /// <returns></returns>
        public override unsafe byte[] ReflexCalibrationFromPoint(byte[] pointData, float[] blackPointData, float[] whitePointData, float[] whiteCoefficient, int bands, int dataType)
        {
            // The output keeps the input byte length. The dark, white and coefficient arrays are
            // indexed by band, so each needs at least bands entries.
            byte[] resData = new byte[pointData.Length];
            fixed (byte* pResData = resData, pPointData = pointData)
            {
                // 波段
                for (int band = 0; band < bands; band++)
                {
                    // All three reference values are read before the type switch, so a short
                    // reference array throws even when dataType is unsupported.
                    float blackValue_1 = blackPointData[band];
                    float whiteValue_1 = whitePointData[band];
                    float whiteCoe_1 = whiteCoefficient[band];

                    if (dataType == 0)  // 8bit
                    {
                        // The value from Tools.Calculate.ReflexCalibration is cast back to the
                        // pixel's own storage type before it is written.
                        byte pointValue = *(pPointData + band);
                        *(pResData + band) = (byte)Tools.Calculate.ReflexCalibration(pointValue, blackValue_1, whiteValue_1, whiteCoe_1);
                    }
                    else if (dataType == 1)  // 1byte
                    {
                        byte pointValue = *(pPointData + band);
                        *(pResData + band) = (byte)Tools.Calculate.ReflexCalibration(pointValue, blackValue_1, whiteValue_1, whiteCoe_1);
                    }
                    else if (dataType == 12)    //uint16
                    {
                        // Codes 12 and 14 read and write two-byte unsigned elements through a
                        // ushort pointer.
                        ushort pointValue = *((ushort*)pPointData + band);
                        *((ushort*)pResData + band) = (ushort)Tools.Calculate.ReflexCalibration(pointValue, blackValue_1, whiteValue_1, whiteCoe_1);
                    }
                    else if (dataType == 14)    //uint16
                    {
                        ushort pointValue = *((ushort*)pPointData + band);
                        *((ushort*)pResData + band) = (ushort)Tools.Calculate.ReflexCalibration(pointValue, blackValue_1, whiteValue_1, whiteCoe_1);
                    }
                    else if (dataType == 4)     // 4byte，float
                    {
                        // Float pixels keep the calibrated value without a narrowing cast.
                        float pointValue = *((float*)pPointData + band);
                        *((float*)pResData + band) = Tools.Calculate.ReflexCalibration(pointValue, blackValue_1, whiteValue_1, whiteCoe_1);
                    }
                    else
                    {
                        // Unsupported codes throw after the first band's reference values have
                        // been read.
                        throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
                    }
                }
            }

            return resData;
        }

        /// <summary>
        /// 相对定标
        /// </summary>
        /// <param name="pointData">当前点的光谱</param>
        /// <param name="blackPointData">该点的黑体值</param>
        /// <param name="whitePointData">该点的白体值</param>
        /// <param name="whiteCoefficient">白板修正系数</param>
        /// <returns></returns>
        public override float[] ReflexCalibrationFromPoint(float[] pointData, float[] blackPointData, float[] whitePointData, float[] whiteCoefficient)
        {
            // White data and coefficients are required and must match the spectrum's length. A
            // violation throws ArgumentException before any work is done.
            if (pointData == null || whitePointData == null || whiteCoefficient == null ||
                pointData.Length != whitePointData.Length || pointData.Length != whiteCoefficient.Length)
                throw new ArgumentException("The input array must be the same length。");

            // The dark spectrum is optional. When given it must match the length too; when null,
            // each band uses 0 as its dark value.
            if (blackPointData != null && pointData.Length != blackPointData.Length)
                throw new ArgumentException("The input array must be the same length。");

            float[] resData = new float[pointData.Length];

            for (int i = 0; i < pointData.Length; i++)
            {
                float pointValue = pointData[i];
                float whiteValue = whitePointData[i];
                float blackValue = (blackPointData == null ? 0 : blackPointData[i]);
                float whiteCoe = whiteCoefficient[i];
                // Each band is calibrated independently from its own four values.
                resData[i] = Tools.Calculate.ReflexCalibration(pointValue, blackValue, whiteValue, whiteCoe);
            }

            return resData;
        }

        /// <summary>
        /// 相对定标
        /// </summary>
        /// <param name="pointData">当前点的光谱,注意：该数组的长度从要len=bands </param>
        /// <param name="samples">每行的采样数(列号)</param>
        /// <param name="bands">当前光谱的通道数</param>
        /// <param name="curSample">当前点所在该行的采样号(从0开始)</param>
        /// <param name="blackLineData">黑体整幅图像数据</param>
        /// <param name="whiteLineData">白板整幅图像数据</param>
        /// <param name="whiteCoefficient">白板修正系数</param>
        public override float[] ReflexCalibrationFromLine(float[] pointData, int samples, int bands, int curSample, float[] blackLineData, float[] whiteLineData, float[] whiteCoefficient)
        {
            // The result has one value per band, taken at a single sample position of the white
            // and dark lines.
            float[] resData = new float[bands];

            // 基本参数校验
            if (pointData.Length != bands) throw new Expections.InvalidArgumentsException();
            if (bands != whiteCoefficient.Length) throw new Expections.InvalidArgumentsException();
            if (curSample > samples) throw new Expections.InvalidArgumentsException();

            // The white line must be a full BIL line of samples * bands values. The dark line is
            // optional but must be the same size when present.
            if (samples * bands != whiteLineData.Length) throw new Expections.InvalidArgumentsException();
            if (blackLineData != null)
                if (samples * bands != blackLineData.Length) throw new Expections.InvalidArgumentsException();

            for (int b = 0; b < bands; b++)
            {
                // Looks up this band of the pixel in the reference line. With samples = 3 and
                // curSample = 1, band 1 reads index 4.
                int index = b * samples + curSample;

                var pointValue = pointData[b];
                var whiteValue = whiteLineData[index];
                // A missing dark line means a dark value of 0 for every band.
                var blackValue = (blackLineData == null ? 0 : blackLineData[index]);
                // The coefficient is per band only, so every sample on a line shares it.
                var whiteCoe = whiteCoefficient[b];

                resData[b] = Tools.Calculate.ReflexCalibration(pointValue, blackValue, whiteValue, whiteCoe);
            }

            return resData;
        }

        /// <summary>
        /// 波长定标
        /// </summary>
        /// <param name="srcWavelengths">原通道的波段</param>
        /// <param name="targetWavelengths">目标需要的通道的波段</param>
        /// <param name="data">当前点的光谱,bh 格式</param>
        /// <param name="dataType">数据类型</param>
        /// <returns></returns>
        public override unsafe byte[] GetTargetWavelengthData(float[] srcWavelengths, byte[] data, float[] targetWavelengths, int dataType)
        {
            // Keeps the bytes per source band and multiplies by the number of targets. For
            // example, 16 bytes over 4 source bands with 3 targets gives 12 bytes.
            byte[] resData = new byte[data.Length / srcWavelengths.Length * targetWavelengths.Length];
            fixed (byte* pResData = resData, pPointData = data)
            {
                // Each target wavelength is resolved on its own, and the output is written at the
                // target's index.
                for (int targetIndex = 0; targetIndex < targetWavelengths.Length; targetIndex++)
                {
                    float targetWave = targetWavelengths[targetIndex];

                    if (dataType == 0)  // 8bit
                    {
                        // Targets at or beyond either end of the source range take the nearest
                        // edge band's value instead of extrapolating.
                        if (targetWave <= srcWavelengths.First())
                        {
                            *(pResData + targetIndex) = *(pPointData);
                        }
                        else if (targetWave >= srcWavelengths.Last())
                        {
                            *(pResData + targetIndex) = *(pPointData + srcWavelengths.Length - 1);
                        }
                        else
                        {
                            // The upper neighbour is the first source wavelength greater than the
                            // target. Because the edge checks above exclude targets at or outside
                            // the ends, this index is at least 1 and never -1, so down_i is valid.
                            int up_i = srcWavelengths.ToList().FindIndex((v) => v > targetWave);
                            int down_i = up_i - 1;

                            float srcWave_down = srcWavelengths[down_i];
                            float srcWave_up = srcWavelengths[up_i];

                            // In the one-byte path the neighbours are read straight from the
                            // array, since one byte is one band.
                            var down_v = data[down_i];
                            var up_v = data[up_i];

                            // 求出线性函数 y = kx+b
                            float k = (up_v - down_v) / (srcWave_up - srcWave_down);
                            // Together with the slope k above, this forms the line through the two
                            // neighbours. For example, 400 and 500 nm holding 20 and 40 give k =
                            // 0.2 and b = -60, so a 450 nm target yields 30.
                            float b = down_v - k * srcWave_down;
                            // The byte cast truncates the interpolated value, so 30.8 is stored as
                            // 30.
                            float targetValue = k * targetWave + b;

                            *(pResData + targetIndex) = (byte)targetValue;
                        }
                    }
                    else if (dataType == 1)  // 1byte
                    {
                        // Code 1 repeats the code 0 steps exactly.
                        if (targetWave <= srcWavelengths.First())
                        {
                            *(pResData + targetIndex) = *(pPointData);
                        }
                        else if (targetWave >= srcWavelengths.Last())
                        {
                            *(pResData + targetIndex) = *(pPointData + srcWavelengths.Length - 1);
                        }
                        else
                        {
                            int up_i = srcWavelengths.ToList().FindIndex((v) => v > targetWave);
                            int down_i = up_i - 1;

                            float srcWave_down = srcWavelengths[down_i];
                            float srcWave_up = srcWavelengths[up_i];

                            var down_v = data[down_i];
                            var up_v = data[up_i];

                            // 求出线性函数 y = kx+b
                            float k = (up_v - down_v) / (srcWave_up - srcWave_down);
                            float b = down_v - k * srcWave_down;
                            float targetValue = k * targetWave + b;

                            *(pResData + targetIndex) = (byte)targetValue;
                        }
                    }
                    else if (dataType == 4)     // 4byte，float
                    {
                        // Float data is read through a float pointer, so the edge and neighbour
                        // values are whole four-byte elements.
                        if (targetWave <= srcWavelengths.First())
                        {
                            *((float*)pResData + targetIndex) = *((float*)pPointData);
                        }
                        else if (targetWave >= srcWavelengths.Last())
                        {
                            *((float*)pResData + targetIndex) = *((float*)pPointData + srcWavelengths.Length - 1);
                        }
                        else
                        {
                            int up_i = srcWavelengths.ToList().FindIndex((v) => v > targetWave);
                            int down_i = up_i - 1;

                            float srcWave_down = srcWavelengths[down_i];
                            float srcWave_up = srcWavelengths[up_i];

                            // The neighbours are read as floats at band offsets, not byte offsets.
                            var down_v = *((float*)pPointData + down_i);
                            var up_v = *((float*)pPointData + up_i);

                            // 求出线性函数 y = kx+b
                            float k = (up_v - down_v) / (srcWave_up - srcWave_down);
                            float b = down_v - k * srcWave_down;
                            float targetValue = k * targetWave + b;

                            *((float*)pResData + targetIndex) = targetValue;
                        }
                    }
                    else if (dataType == 12)    // ushort
                    {
                        // Codes 12 and 14 follow the same steps, and the interpolated float is
                        // truncated when cast to ushort.
                        if (targetWave <= srcWavelengths.First())
                        {
                            *((ushort*)pResData + targetIndex) = *((ushort*)pPointData);
                        }
                        else if (targetWave >= srcWavelengths.Last())
                        {
                            *((ushort*)pResData + targetIndex) = *((ushort*)pPointData + srcWavelengths.Length - 1);
                        }
                        else
                        {
                            int up_i = srcWavelengths.ToList().FindIndex((v) => v > targetWave);
                            int down_i = up_i - 1;

                            float srcWave_down = srcWavelengths[down_i];
                            float srcWave_up = srcWavelengths[up_i];

                            // The ushort neighbours widen to int for the subtraction, so a falling
                            // spectrum gives a negative slope rather than wrapping.
                            var down_v = *((ushort*)pPointData + down_i);
                            var up_v = *((ushort*)pPointData + up_i);

                            // 求出线性函数 y = kx+b
                            float k = (up_v - down_v) / (srcWave_up - srcWave_down);
                            float b = down_v - k * srcWave_down;
                            float targetValue = k * targetWave + b;

                            *((ushort*)pResData + targetIndex) = (ushort)targetValue;
                        }
                    }
                    else if (dataType == 14)    // uint16
                    {
                        // Code 14 duplicates the code 12 path.
                        if (targetWave <= srcWavelengths.First())
                        {
                            *((ushort*)pResData + targetIndex) = *((ushort*)pPointData);
                        }
                        else if (targetWave >= srcWavelengths.Last())
                        {
                            *((ushort*)pResData + targetIndex) = *((ushort*)pPointData + srcWavelengths.Length - 1);
                        }
                        else
                        {
                            int up_i = srcWavelengths.ToList().FindIndex((v) => v > targetWave);
                            int down_i = up_i - 1;

                            float srcWave_down = srcWavelengths[down_i];
                            float srcWave_up = srcWavelengths[up_i];

                            var down_v = *((ushort*)pPointData + down_i);
                            var up_v = *((ushort*)pPointData + up_i);

                            // 求出线性函数 y = kx+b
                            float k = (up_v - down_v) / (srcWave_up - srcWave_down);
                            float b = down_v - k * srcWave_down;
                            float targetValue = k * targetWave + b;

                            *((ushort*)pResData + targetIndex) = (ushort)targetValue;
                        }
                    }
                    else
                    {
                        // Unsupported codes throw on the first target wavelength.
                        throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
                    }
                }
            }

            return resData;
        }

        /// <summary>
        /// 波长定标
        /// </summary>
        /// <param name="srcWavelengths">原通道的波段</param>
        /// <param name="targetWavelengths">目标需要的通道的波段</param>
        /// <param name="data">当前点的光谱,bh 格式</param>
        public override float[] GetTargetWavelengthData(float[] srcWavelengths, float[] data, float[] targetWavelengths)
        {
            // There is one output per target wavelength, and data must run parallel to
            // srcWavelengths.
            float[] resData = new float[targetWavelengths.Length];

            for (int targetIndex = 0; targetIndex < targetWavelengths.Length; targetIndex++)
            {
                float targetWave = targetWavelengths[targetIndex];

                // Below-range and above-range targets copy the first or last value of data, so the
                // ends are held constant rather than extrapolated.
                if (targetWave <= srcWavelengths.First())
                {
                    resData[targetIndex] = data.First();
                }
                else if (targetWave >= srcWavelengths.Last())
                {
                    resData[targetIndex] = data.Last();
                }
                else
                {
                    // Because the edges were handled above, this search cannot return 0 or -1, so
                    // both neighbour indices are valid.
                    int up_i = srcWavelengths.ToList().FindIndex((v) => v > targetWave);
                    int down_i = up_i - 1;

                    float srcWave_down = srcWavelengths[down_i];
                    float srcWave_up = srcWavelengths[up_i];

                    var down_v = data[down_i];
                    var up_v = data[up_i];

                    // 求出线性函数 y = kx+b
                    float k = (up_v - down_v) / (srcWave_up - srcWave_down);
                    float b = down_v - k * srcWave_down;
                    // Same interpolation as the byte overload. For example, src 500 and 600 with
                    // values 20 and 40 and target 550 gives k = 0.2, b = -80, result 30.
                    float targetValue = k * targetWave + b;

                    resData[targetIndex] = targetValue;
                }
            }

            return resData;
        }

        /// <summary>
        /// 逐点定标
        /// </summary>
        /// <param name="pointData"></param>
        /// <param name="pointK"></param>
        /// <param name="pointB"></param>
        /// <returns></returns>
        public override float[] ReflexCalibrationFromPoint(float[] pointData, float[] pointK, float[] pointB)
        {
            float[] res;

            // The null-conditional lengths make a null pointK with a non-null pointData count as a
            // mismatch and throw ArgumentException.
            if (pointData?.Length != pointK?.Length)
                throw new ArgumentException("The lengths of pointData and pointK are inconsistent");

            res = new float[pointData.Length];
            for (int i = 0; i < pointData.Length; i++)
            {
                // pointB is indexed directly here, so it needs at least as many entries as
                // pointData; the gain comes from pointK.
                res[i] = Tools.Calculate.ReflexCalibration(pointData[i], pointK[i], pointB[i]);

            }

            return res;

        }

        /// <summary>
        /// 逐点定标
        /// </summary>
        /// <param name="pointData"></param>
        /// <param name="pointK"></param>
        /// <param name="pointB"></param>
        /// <returns></returns>
        public override unsafe byte[] ReflexCalibrationFromPoint(byte[] pointData, float[] pointK, float[] pointB, int samples, int bands, int dataType)
        {
            // samples takes no part in the indexing. Only the first bands elements of this pixel
            // are calibrated, and the rest of the output stays zero.
            byte[] resData = new byte[pointData.Length];
            fixed (byte* pResData = resData, pPointData = pointData)
            {
                // 波段
                for (int band = 0; band < bands; band++)
                {
                    // pointK is required for every band, while a null pointB means an offset of 0.
                    if (dataType == 0 || dataType == 1)  // 8bit
                    {
                        byte pointValue = *(pPointData + band);
                        *(pResData + band) = (byte)Tools.Calculate.ReflexCalibration(pointValue, pointK[band], pointB == null ? 0 : pointB[band]);
                    }
                    else if (dataType == 12 || dataType == 14)     // uint16
                    {
                        // Codes 12 and 14 are merged here into one ushort branch.
                        ushort pointValue = *((ushort*)pPointData + band);
                        *((ushort*)pResData + band) = (ushort)Tools.Calculate.ReflexCalibration(pointValue, pointK[band], pointB == null ? 0 : pointB[band]);
                    }
                    else if (dataType == 4)     // float
                    {
                        float pointValue = *((float*)pPointData + band);
                        *((float*)pResData + band) = Tools.Calculate.ReflexCalibration(pointValue, pointK[band], pointB == null ? 0 : pointB[band]);
                    }
                    else
                    {
                        // Any other code throws on the first band.
                        throw new ArgumentException(string.Format("Not support dataType = {0}", dataType));
                    }
                }
            }

            return resData;
        }

        /// <summary>
        /// 逐线定标
        /// </summary>
        /// <param name="pointData"></param>
        /// <param name="appointSample"></param>
        /// <param name="lineK"></param>
        /// <param name="lineB"></param>
        /// <returns></returns>
        public override float[] ReflexCalibrationFromPoint(float[] pointData, int appointSample, int samples, int bands, float[] lineK, float[] lineB)
        {
            float[] resData;

            // The spectrum must hold exactly one value per band.
            if (pointData == null || pointData.Length != bands)
                throw new ArgumentException("The lengths of pointData and bands are inconsistent");
            // lineK and lineB must both be full BIL lines of samples * bands coefficients.
            if (lineK?.Length != lineB.Length || lineK?.Length != samples * bands)
                throw new ArgumentException("The lengths of lineK and lineB are inconsistent");

            // appointSample must lie in 0..samples-1 so that the index below stays inside the
            // coefficient lines.
            if (appointSample < 0 || appointSample >= samples)
                throw new ArgumentException("The appointSample and samples are inconsistent");

            resData = new float[pointData.Length];
            for (int i = 0; i < pointData.Length; i++)
            {
                // Gives the BIL offset of this band at the chosen sample. For example, samples =
                // 4, appointSample = 2 and band 3 give index 14.
                var index = appointSample + i * samples;
                resData[i] = Tools.Calculate.ReflexCalibration(pointData[i], lineK[index], lineB[index]);
            }

            return resData;
        }

        /// <summary>
        /// 单点提取光谱伪彩色
        /// </summary>
        public override byte[] ToBGR(SpectralFile.SPE spe, Point point, (int channel_r, int channel_g, int channel_b) channels, (float threshold_r, float threshold_g, float threshold_b) thresholds)
        {
            // Holds three bytes in blue, green, red order, as filled below; if the callback never
            // runs they stay 0.
            var res = new byte[3];
            // The callback runs for the single point, with null passed for both trailing
            // arguments.
            spe.ParallelFor(new Point[] { point }, (x, y, data) =>
            {
                // Each channel is scaled so that a value equal to its threshold maps to 255. For
                // example, 0.5 with threshold 1.0 gives 127.5 before Tools.Numbers.ToByte converts
                // it.
                res[0] = Tools.Numbers.ToByte(data[channels.channel_b] / thresholds.threshold_b * 255);
                res[1] = Tools.Numbers.ToByte(data[channels.channel_g] / thresholds.threshold_g * 255);
                // Red goes last, so the channel triple is written in reverse of its r, g, b
                // parameter order.
                res[2] = Tools.Numbers.ToByte(data[channels.channel_r] / thresholds.threshold_r * 255);
            }, null, null);
            return res;
        }
    }
}
