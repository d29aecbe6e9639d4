/*
 * Implements spectral-image operations for data stored band-interleaved by line. Each frame (one x
 * value, called a line) holds every band, and each band is a run of Samples values, so a value
 * sits at byte (sample + band * Samples) * SizeOfBand within its frame. The averaging, threshold
 * and band-choice methods produce the inputs for the two ToBGR renderers, which use Lines as image
 * width and Samples as height. Copy, Rotaion and ShiftX move whole frames through the SPE line
 * indexer. CorrectWavelengthAndSaveSpe builds per-pixel interpolation tables once, then streams
 * each frame through memory-mapped views into a new file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Hyperspectral.SpectralFile;
using Hyperspectral.Tools;
using Hyperspectral.ZenratorFile;
using System.IO.MemoryMappedFiles;
using System.IO;
using System.Runtime.InteropServices;

namespace Hyperspectral.SpectralProc.BIL
{
    /// <summary>
    /// Every operation receives the SPE it works on as an argument, and the class keeps no fields,
    /// so one instance can serve several files and calls.
    /// </summary>
    public class SPEBIL : SpectraOfSPE
    {
        /// <summary>
        /// 获取矩形窗的平均光谱
        /// </summary>
        /// <param name="spe"></param>
        /// <param name="rect"></param>
        /// <param name="supportBands"></param>
        /// <param name="stepX"></param>
        /// <param name="stepY"></param>
        /// <returns></returns>
        public override float[] GetAverageData(SPE spe, Rectangle rect, int[] supportBands = null, int stepX = 1, int stepY = 1)
        {
            // The output has one slot per requested band, in the order given by supportBands, or
            // one per band of the file when no filter is passed.
            float[] result = new float[supportBands == null ? spe.Bands : supportBands.Length];
            // This counts the spectra already folded in. The first spectrum seeds the result, and
            // each later one is merged through AverageInc with this count; for example, the third
            // spectrum arrives with index 2.
            int index = 0;

            // ParallelFor visits the rectangle on several threads with the given steps, so every
            // update to result and index happens under the lock to keep the running average
            // consistent.
            spe.ParallelFor(rect, (x, y, progress, data) =>
            {
                lock (result)
                {
                    if (index == 0)
                    {
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = data[i];
                        }
                    }
                    else
                    {
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = result[i].AverageInc(data[i], index);
                        }
                    }
                    index++;
                }
            }, stepX, stepY, supportBands);
            // An empty rectangle leaves every band at 0, because the callback never runs.
            return result;

        }

        /// <summary>
        /// 获取矩形窗的平均光谱
        /// </summary>
        /// <param name="spe"></param>
        /// <param name="rect"></param>
        /// <param name="supportBands"></param>
        /// <param name="stepX"></param>
        /// <param name="stepY"></param>
        /// <returns></returns>
        public override float[] GetAverageData(SPE spe, RectangleF rect, int[] supportBands = null, int stepX = 1, int stepY = 1)
        {
            float[] result = new float[supportBands == null ? spe.Bands : supportBands.Length];
            // This uses the same running average as the Rectangle overload, for a floating-point
            // rectangle handed to the RectangleF overload of ParallelFor. The count is a long and
            // is cast back to int for AverageInc.
            long index = 0;

            spe.ParallelFor(rect, (x, y, progress, data) =>
            {
                lock (result)
                {
                    Interlocked.Read(ref index);
                    if (index == 0)
                    {
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = data[i];
                        }
                    }
                    else
                    {
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = result[i].AverageInc(data[i], (int)index);
                        }
                    }
                    // The increment stays inside the lock, so the next thread to enter sees the
                    // updated count.
                    Interlocked.Increment(ref index);
                }
            }, stepX, stepY, supportBands);
            return result;
        }

        /// <summary>
        /// 获取多个点的平均光谱
        /// </summary>
        /// <param name="spe"></param>
        /// <param name="points"></param>
        /// <param name="supportBands"></param>
        /// <returns></returns>
        public override float[] GetAverageData(SPE spe, List<Point> points, int[] supportBands = null)
        {
            float[] result = new float[supportBands == null ? spe.Bands : supportBands.Length];
            // Sums are kept in double, so adding many float spectra loses less precision before
            // the single division at the end.
            double[] sum = new double[result.Length];
            int count = 0;
            spe.ParallelFor(points, (x, y, data) =>
            {
                // The lock guards both sum and count, which several worker threads update.
                lock (result)
                {
                    for (int i = 0; i < result.Length; i++)
                    {
                        sum[i] += data[i];
                    }
                    count++;
                }
            }, supportBands);
            for (int i = 0; i < result.Length; i++)
            {
                // With no points, count stays 0 and the double division yields NaN for every band.
                result[i] = (float)(sum[i] / count);
            }
            return result;
        }

        /// <summary>
        /// 获取多个点的平均光谱
        /// </summary>
        /// <param name="spe"></param>
        /// <param name="points"></param>
        /// <param name="supportBands"></param>
        /// <returns></returns>
        public override float[] GetAverageData(SPE spe, Point[] points, int[] supportBands = null)
        {
            // This is the same sum-then-divide mean as the List overload, for an array of points.
            float[] result = new float[supportBands == null ? spe.Bands : supportBands.Length];
            double[] sum = new double[result.Length];
            int count = 0;
            spe.ParallelFor(points, (x, y, data) =>
            {
                lock (result)
                {
                    for (int i = 0; i < result.Length; i++)
                    {
                        sum[i] += data[i];
                    }
                    count++;
                }
            }, supportBands);
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (float)(sum[i] / count);
            }
            return result;
        }

        /// <summary>
        /// 获取多帧平均光谱: 例如生产过程中的多个扫描区域获取平均光谱
        /// </summary>
        /// <param name="spe"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public override float[] GetAveragedFrameFromMultiple(SPE spe, int start, int count, int step = 1)
        {
            // The result is one whole frame of Bands * Samples values kept in the file's
            // band-interleaved order, not a single spectrum.
            float[] result = new float[spe.Bands * spe.Samples];
            double[] sum = new double[result.Length];
            int _count = 0;
            // Each raw frame arrives as bytes and is converted to floats according to the file's
            // data type, then summed element by element into the matching slot.
            spe.ParallelForFrame(start, count, (i, data) =>
            {
                lock (result)
                {
                    var temp = Numbers.ToFloat(data, spe.DataType);
                    for (int j = 0; j < temp.Length; j++)
                    {
                        sum[j] += temp[j];
                    }
                    _count++;
                }
            }, step);
            for (int i = 0; i < result.Length; i++)
            {
                // Dividing by _count rather than count uses the number of frames ParallelForFrame
                // actually delivered. With a step above 1 this can be fewer than count, and with
                // no frames every element becomes NaN.
                result[i] = (float)(sum[i] / _count);
            }
            return result;
        }

        /// <summary>
        /// 获取通道波段阈值,限定在SPE的数据区间内
        /// </summary>
        /// <param name="spe">光谱文件</param>
        /// <param name="channels">通道列表, 一般为3个</param>
        /// <param name="ratio">百分比 (0～1)</param>
        /// <param name="stepX"></param>
        /// <param name="stepY"></param>
        public override float[] GetThreshold(SPE spe, int[] channels, float ratio, int stepX, int stepY)
        {
            // There is one threshold per requested channel, left at 0 for a channel with no
            // non-zero values.
            float[] result = new float[channels.Length];
            float[][] values_array = new float[channels.Length][];
            for (int i = 0; i < channels.Length; i++)
            {
                // Each channel gets a full Lines * Samples buffer. Pixels skipped by stepX or
                // stepY stay 0 and are later discarded together with real zeros.
                values_array[i] = new float[spe.Lines * spe.Samples];
            }

            // data holds only the requested channels in the order of channels, so data[i] belongs
            // to values_array[i]. The flat index x + y * Lines gives each pixel its own slot.
            spe.ParallelFor(0, 0, spe.Lines, spe.Samples, (x, y, progress, data) =>
            {
                for (int i = 0; i < data.Length; i++)
                {
                    values_array[i][x + y * spe.Lines] = data[i];
                }
            }, stepX, stepY, channels);

            for (int i = 0; i < values_array.Length; i++)
            {
                //获得通道波段可用的值: 0代表空值,不可接受
                var list = values_array[i].AsParallel().Where(x => x != 0f).OrderBy(x => x).ToList();
                if (list.Count != 0)
                {
                    // This takes the value at the ratio percentile of the sorted non-zero values,
                    // clamped to the last element. For example, 1000 values with ratio 0.99 take
                    // index 990, and ratio 1 takes index 999 instead of running past the end.
                    result[i] = list[Math.Min((int)(list.Count * ratio), Math.Max(0, list.Count - 1))];
                }
            }
            return result;
        }

        /// <summary>
        /// 获取RGB通道
        /// </summary>
        /// <param name="spe"></param>
        /// <param name="stepX"></param>
        /// <param name="stepY"></param>
        /// <returns></returns>
        public override int[] GetRGBChannels(SPE spe, int stepX = 1, int stepY = 1)
        {
            // The band choice depends on the header wavelengths. If any fall in 430–780, each
            // colour gets the brightest band in its own range; otherwise one band is used for all
            // three outputs.
            var waveLength = spe.Hdr.WaveLength.ToList();
            if (waveLength.Exists(x => x >= 430 && x <= 780))
            {
                // A colour whose range has no band keeps 0 in its slot, which selects band 0, even
                // when another range does have bands.
                int[] result = new int[3];
                if (waveLength.Exists(x => x >= 620 && x <= 780))
                {
                    // This collects the indexes of bands whose wavelength lies in 620–780, then
                    // averages the whole image over only those bands.
                    var rWaveSupportBands = waveLength.AsParallel().Select((v, i) => new { i, inRange = v >= 620 && v <= 780 }).Where(v => v.inRange).Select(v => v.i).ToArray();
                    var AverageData = GetAverageData(spe, new Rectangle(0, 0, spe.Lines, spe.Samples), rWaveSupportBands, stepX, stepY);
                    // AverageData is indexed in the order of rWaveSupportBands, so position i is
                    // mapped back to the real band number before the band with the largest mean is
                    // taken.
                    var max = AverageData.AsParallel().Select((v, i) => new { Index = rWaveSupportBands[i], Value = v }).OrderByDescending(v => v.Value).First();
                    result[0] = max.Index;
                }
                // A wavelength of exactly 500 falls in both this green range and the blue range
                // below, so the same band can be chosen for both.
                if (waveLength.Exists(x => x >= 500 && x <= 570))
                {
                    var gWaveSupportBands = waveLength.AsParallel().Select((v, i) => new { i, inRange = v >= 500 && v <= 570 }).Where(v => v.inRange).Select(v => v.i).ToArray();
                    var AverageData = GetAverageData(spe, new Rectangle(0, 0, spe.Lines, spe.Samples), gWaveSupportBands, stepX, stepY);
                    var max = AverageData.AsParallel().Select((v, i) => new { Index = gWaveSupportBands[i], Value = v }).OrderByDescending(v => v.Value).First();
                    result[1] = max.Index;
                }
                if (waveLength.Exists(x => x >= 430 && x <= 500))
                {
                    var bWaveSupportBands = waveLength.AsParallel().Select((v, i) => new { i, inRange = v >= 430 && v <= 500 }).Where(v => v.inRange).Select(v => v.i).ToArray();
                    var AverageData = GetAverageData(spe, new Rectangle(0, 0, spe.Lines, spe.Samples), bWaveSupportBands, stepX, stepY);
                    var max = AverageData.AsParallel().Select((v, i) => new { Index = bWaveSupportBands[i], Value = v }).OrderByDescending(v => v.Value).First();
                    result[2] = max.Index;
                }
                return result;
            }
            else
            {
                // Without wavelengths in the visible ranges, the brightest band over the whole
                // image is returned three times, which renders the image in grey.
                var AverageData = GetAverageData(spe, new Rectangle(0, 0, spe.Lines, spe.Samples), null, stepX, stepY);
                int maxIndex = 0;
                if (AverageData.Length != 0)
                {
                    // IndexOf returns the first band that holds the maximum, so ties resolve to
                    // the lowest band number.
                    maxIndex = Array.IndexOf(AverageData, AverageData.Max());
                }
                return new int[] { maxIndex, maxIndex, maxIndex };
            }
        }

        public override unsafe void ToBGR(SPE spe, (int Red, int Green, int Blue) channel, (float Red, float Green, float Blue) threshold, Action<byte[], int, int, bool> onProgress = null, int interval = 500)
        {
            // This counts finished frames. The worker threads share it, and it is used only for
            // progress reporting.
            int index = 0;
            // The output is a BGR byte image with one column per frame and one row per sample, at
            // three bytes per pixel, so a row spans Lines * 3 bytes.
            var stride = spe.Lines * 3;
            var data = new byte[spe.Samples * stride];
            Parallel.For(0, spe.Lines, (int x) =>
            {
                // Each worker maps only its own frame of SizeOfLine bytes from the raw file, and
                // the offset is computed in long so it does not overflow int on large files.
                var offset = (long)x * spe.SizeOfLine;
                var stream = spe.Raw.CreateViewStream(offset, spe.SizeOfLine);
                byte* ptr = null;
                stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
                // AcquirePointer points at the start of the mapped page, so PointerOffset is added
                // to reach the start of the requested frame.
                ptr += stream.PointerOffset;
                for (int y = 0; y < spe.Samples; y++)
                {
                    byte r = 0, g = 0, b = 0;
                    // These are the element indexes of this sample in each chosen band within the
                    // frame; for example, with 640 samples, sample 10 of band 50 is element 32010.
                    // The data type below decides how many bytes one element takes.
                    int rIndex = y + channel.Red * spe.Samples, gIndex = y + channel.Green * spe.Samples, bIndex = y + channel.Blue * spe.Samples;
                    // Type code 4 is read as 32-bit float, 12 and 14 as 16-bit unsigned, and 0 and
                    // 1 as single bytes. Any other code leaves the pixel black.
                    if (spe.DataType == 4)
                    {
                        float* pData = (float*)ptr;
                        // Each value is scaled so that its channel threshold maps to 255. For
                        // example, a value of 1000 with threshold 2000 gives 127.5 before ToByte
                        // converts it.
                        r = (pData[rIndex] / threshold.Red * 255f).ToByte();
                        g = (pData[gIndex] / threshold.Green * 255f).ToByte();
                        b = (pData[bIndex] / threshold.Blue * 255f).ToByte();
                    }
                    else
                    if (spe.DataType == 12 || spe.DataType == 14)
                    {
                        ushort* pData = (ushort*)ptr;
                        r = (pData[rIndex] / threshold.Red * 255f).ToByte();
                        g = (pData[gIndex] / threshold.Green * 255f).ToByte();
                        b = (pData[bIndex] / threshold.Blue * 255f).ToByte();
                    }
                    else
                    if (spe.DataType == 1 || spe.DataType == 0)
                    {
                        r = (ptr[rIndex] / threshold.Red * 255f).ToByte();
                        g = (ptr[gIndex] / threshold.Green * 255f).ToByte();
                        b = (ptr[bIndex] / threshold.Blue * 255f).ToByte();
                    }
                    data[y * stride + x * 3] = b;
                    data[y * stride + x * 3 + 1] = g;
                    data[y * stride + x * 3 + 2] = r;

                }
                // Frames finish out of order, so a progress callback sees a buffer where only the
                // completed columns are filled. Callbacks fire whenever the finished count is a
                // multiple of interval.
                int current = Interlocked.Increment(ref index);
                if (current % interval == 0)
                {
                    onProgress?.Invoke(data, current, spe.Lines, false);
                }
                // The pointer and view are released per frame, so mapped views do not pile up
                // across the loop.
                stream.SafeMemoryMappedViewHandle.ReleasePointer();
                stream.Dispose();
            });
            // After all frames are done, one last callback passes the full buffer with the
            // completed flag set.
            onProgress?.Invoke(data, spe.Lines, spe.Lines, true);
        }

        /// <summary>
        /// 图像文件导出(可自定义, 通常作为其它灰度化算法重载的实现参考代码)
        /// </summary>
        /// <param name="spe">SPE文件</param>
        /// <param name="handleRGB">自定义灰度化算法, handleRGB(spectrum, lineIndex, pixelIndex)</param>
        /// <param name="onProgress">进度回调, onProgress(bgrData, progress, total, completed)</param>
        /// <param name="interval">进度回调频率间隔(越低, 频率越高)</param>
        /// <param name="cts">中断取消</param>
        /// <param name="cancel">回调函数</param>
        public override unsafe void ToBGR(SPE spe, Func<float[], int, int, byte[]> handleRGB, Action<byte[], int, int, bool> onProgress = null, int interval = 500,
            CancellationTokenSource cts = null, Action cancel = null)
        {
            // This uses the same column-per-frame, row-per-sample BGR layout as the channel-based
            // overload, so (lineIndex + pixelIndex * Lines) * 3 below addresses pixel (x = line, y
            // = sample).
            var bgrData = new byte[spe.Samples * spe.Lines * 3];
            int currentLine = 0;
            // Frames 0 through Lines - 1 are handed over with step 1. The token and cancel
            // callback go to ParallelForFrame so it can stop early.
            spe.ParallelForFrame(0, spe.Lines, (lineIndex, data) =>
            {
                // The frame bytes are pinned so they can be read as float or ushort depending on
                // the data type code.
                fixed (byte* bptr = data)
                {
                    if (spe.DataType == 4)
                    {
                        float* fptr = (float*)(bptr);
                        for (int pixelIndex = 0; pixelIndex < spe.Samples; pixelIndex++)
                        {
                            // A fresh spectrum is gathered for every pixel from the band values,
                            // which lie Samples elements apart in a frame. handleRGB can therefore
                            // keep or change it without affecting other pixels.
                            var spectrum = new float[spe.Bands];
                            for (int bandIndex = 0; bandIndex < spe.Bands; bandIndex++)
                            {
                                spectrum[bandIndex] = fptr[pixelIndex + bandIndex * spe.Samples];
                            }
                            // handleRGB returns red, green and blue in that order, and the writes
                            // below reverse it into BGR.
                            var bgr = handleRGB.Invoke(spectrum, lineIndex, pixelIndex);
                            var index = (lineIndex + pixelIndex * spe.Lines) * 3;
                            bgrData[index] = bgr[2];
                            bgrData[index + 1] = bgr[1];
                            bgrData[index + 2] = bgr[0];
                        }
                    }
                    else
                    if (spe.DataType == 12 || spe.DataType == 14)
                    {
                        ushort* sptr = (ushort*)(bptr);
                        for (int pixelIndex = 0; pixelIndex < spe.Samples; pixelIndex++)
                        {
                            var spectrum = new float[spe.Bands];
                            for (int bandIndex = 0; bandIndex < spe.Bands; bandIndex++)
                            {
                                spectrum[bandIndex] = sptr[pixelIndex + bandIndex * spe.Samples];
                            }
                            var bgr = handleRGB.Invoke(spectrum, lineIndex, pixelIndex);
                            var index = (lineIndex + pixelIndex * spe.Lines) * 3;
                            bgrData[index] = bgr[2];
                            bgrData[index + 1] = bgr[1];
                            bgrData[index + 2] = bgr[0];
                        }
                    }
                    else
                    if (spe.DataType == 1 || spe.DataType == 0)
                    {
                        for (int pixelIndex = 0; pixelIndex < spe.Samples; pixelIndex++)
                        {
                            var spectrum = new float[spe.Bands];
                            for (int bandIndex = 0; bandIndex < spe.Bands; bandIndex++)
                            {
                                spectrum[bandIndex] = bptr[pixelIndex + bandIndex * spe.Samples];
                            }
                            var bgr = handleRGB.Invoke(spectrum, lineIndex, pixelIndex);
                            var index = (lineIndex + pixelIndex * spe.Lines) * 3;
                            bgrData[index] = bgr[2];
                            bgrData[index + 1] = bgr[1];
                            bgrData[index + 2] = bgr[0];
                        }
                    }
                }

                int current = Interlocked.Increment(ref currentLine);
                // Besides the callback every interval frames, one is forced when the finished
                // count reaches Lines, and only that one carries the completed flag. Because
                // frames finish out of order, earlier callbacks see a partly filled image.
                if (current % interval == 0 || current == spe.Lines)
                {
                    onProgress?.Invoke(bgrData, current, spe.Lines, current == spe.Lines);
                }
            }, 1, cts, cancel);

        }

        public override void ToCIEBGR(SPE spe, Spectrum43Finder finder, LightSource lightSource, Angle angle, Func<float[], int, int, float[]> onReflexCalibration = null, Action<byte[], int, int, bool> onProgress = null, int interval = 500,
                CancellationTokenSource cts = null, Action cancel = null, float brightness=1.0f)
        {
            // Non-float data must come with a calibration callback that converts raw values. Float
            // data is used as it is unless a callback is given.
            if (spe.DataType != 4 && onReflexCalibration == null)
            {
                throw new ArgumentException("Only support reflex data");
            }
            // Colour conversion runs per pixel inside the handleRGB overload of ToBGR. The
            // lambda's x and y are that overload's line index and pixel index.
            ToBGR(spe, (spectrum, x, y) =>
             {
                 if (spectrum != null && onReflexCalibration != null)
                 {
                     // The calibrated spectrum replaces the raw one and is computed with the same
                     // line and pixel indexes.
                     spectrum = onReflexCalibration?.Invoke(spectrum, x, y);
                 }
                 // finder.Find's output is multiplied by 100. The chain then goes from spectrum to
                 // XYZ to Lab to RGB, using the given light source and angle.
                 var finded = finder.Find(spectrum).Select(v => v * 100).ToArray();
                 var XYZ = ColorFormula.Spectrum2XYZ(finded, lightSource, angle);
                 var LAB = ColorFormula.XYZ2LAB(XYZ.Item1, XYZ.Item2, XYZ.Item3, lightSource, angle);
                 var RGB = ColorFormula.Lab2RGB(LAB.Item1, LAB.Item2, LAB.Item3);
                 // Brightness scales each RGB component before ToByte; for example, 1.2 lifts a
                 // component of 200 to 240.
                 return new byte[] { (RGB.Item1*brightness).ToByte(), (RGB.Item2 * brightness).ToByte(), (RGB.Item3 * brightness).ToByte() };
             }
            , onProgress, interval, cts, cancel);
        }

        public override void Copy(SPE src, SPE dst, Point dstPosition, Rectangle srcRect,
            CancellationTokenSource cts = null, Action cancel = null)
        {
            // Bytes are copied without any conversion, so both files need the same band count and
            // data type.
            if (src.Bands != dst.Bands || src.DataType != dst.DataType)
            {
                throw new ArgumentException();
            }
            // The destination must hold the whole rectangle: its width runs along dst lines and
            // its height along dst samples. For example, a rectangle 10 wide placed at X = 95
            // needs at least 105 lines.
            if (dstPosition.X + srcRect.Width > dst.Lines || dstPosition.Y + srcRect.Height > dst.Samples)
            {
                throw new ArgumentOutOfRangeException();
            }
            int x = srcRect.X, count = srcRect.Width;
            // Only source frames X through X + Width - 1 are read, and each is patched into its
            // destination frame in its own callback.
            src.ParallelForFrame(x, count, (int srcLineIndex, byte[] srcLineData) =>
            {
                //copy frame data
                int dstLineIndex = srcLineIndex - x + dstPosition.X;
                // The destination frame is read in full and written back after patching, so
                // samples outside the rectangle keep their old values.
                var dstLineData = dst[dstLineIndex];
                for (int i = 0; i < srcRect.Height; i++)
                {
                    int srcPixelIndex = srcRect.Y + i;
                    int dstPixelIndex = dstPosition.Y + i;
                    //copy pixel data
                    for (int j = 0; j < src.Bands; j++)
                    {
                        //copy band data
                        int dstOffset = (dstPixelIndex + j * dst.Samples) * dst.SizeOfBand;
                        // This is the offset of one sample in one band within a frame. The
                        // destination and source each use their own Samples, so files of different
                        // widths are addressed correctly.
                        int srcOffset = (srcPixelIndex + j * src.Samples) * src.SizeOfBand;
                        // One value spans SizeOfBand bytes and is copied byte by byte.
                        for (int k = 0; k < src.SizeOfBand; k++)
                        {
                            dstLineData[dstOffset + k] = srcLineData[srcOffset + k];
                        }
                    }
                }
                dst[dstLineIndex] = dstLineData;
            }, 1, cts, cancel);
        }

        public override SPE Rotaion(SPE spe, int angle)
        {
            if (angle % 90 != 0)
            {
                throw new ArgumentException();
            }
            // The angle is normalised into 0–359. For example, 450 becomes 90, and -90 stays -90
            // after the modulo and is then raised to 270.
            angle %= 360;
            angle = angle < 0 ? 360 + angle : angle;
            switch (angle)
            {
                case 0:
                    {
                        // Each result is a new SPE named by a fresh Guid and built from a cloned
                        // header.
                        var temp = new SPE(Guid.NewGuid().ToString(), spe.Hdr.Clone(), "");
                        for (int line = 0; line < spe.Lines; line++)
                        {
                            // Angle 0 is a frame-by-frame copy into the new file.
                            temp[line] = spe[line];
                        }
                        return temp;
                    }
                case 180:
                    {
                        var temp = new SPE(Guid.NewGuid().ToString(), spe.Hdr.Clone(), "");
                        // The loop walks frames from both ends towards the middle. Each pair is
                        // mirrored in sample order and stored at the other's position, which turns
                        // the image by 180 degrees.
                        for (int l = 0, la = spe.Lines - 1; l <= la; l++, la--)
                        {
                            var line_l = spe[l];
                            var line_la = spe[la];
                            for (int band = 0; band < spe.Bands; band++)
                            {
                                // Sample order within one band is reversed by swapping from the
                                // ends inward; with an odd sample count, the middle sample stays
                                // in place.
                                for (int i = 0, j = spe.Samples - 1; i < j; i++, j--)
                                {
                                    int _i = i + band * spe.Samples;
                                    int _j = j + band * spe.Samples;
                                    var i_offset = _i * spe.SizeOfBand;
                                    var j_offset = _j * spe.SizeOfBand;

                                    // One value spans SizeOfBand bytes, so each swap moves that
                                    // many bytes one at a time.
                                    for (int k = 0; k < spe.SizeOfBand; k++)
                                    {
                                        (line_l[j_offset + k], line_l[i_offset + k]) = (line_l[i_offset + k], line_l[j_offset + k]);
                                        (line_la[j_offset + k], line_la[i_offset + k]) = (line_la[i_offset + k], line_la[j_offset + k]);
                                    }
                                }
                            }
                            temp[la] = line_l;
                            temp[l] = line_la;
                        }
                        return temp;
                    }
                case 90:
                case 270:
                    {
                        // 行列互换 顺时针90度: 新(行,列) = 原(列, Samples-1-行); 270度: 新(行,列) = 原(Lines-1-列, 行)
                        var hdr = spe.Hdr.Clone();
                        (hdr.Lines, hdr.Samples) = (spe.Samples, spe.Lines);
                        // The header's Lines and Samples were swapped above, so a source of L
                        // lines by S samples becomes S lines by L samples.
                        var temp = new SPE(Guid.NewGuid().ToString(), hdr, "");
                        for (int line = 0; line < temp.Lines; line++)
                        {
                            var lineData = new byte[temp.SizeOfLine];
                            for (int sample = 0; sample < temp.Samples; sample++)
                            {
                                // As an example at 90 degrees with 3 source samples: output frame
                                // 0, sample 2 reads source frame 2, sample 2, and output frame 2,
                                // sample 0 reads source frame 0, sample 0.
                                var point = angle == 90 ? spe.GetPointData(sample, spe.Samples - 1 - line) : spe.GetPointData(spe.Lines - 1 - sample, line);
                                for (int band = 0; band < spe.Bands; band++)
                                {
                                    // GetPointData returns the pixel's bands back to back,
                                    // SizeOfBand bytes each. Each band is scattered to its
                                    // band-interleaved position in the new frame.
                                    Array.Copy(point, band * spe.SizeOfBand, lineData, (sample + band * temp.Samples) * spe.SizeOfBand, spe.SizeOfBand);
                                }
                            }
                            temp[line] = lineData;
                        }
                        return temp;
                    }
                // This is unreachable after the normalisation above, because only 0, 90, 180 and
                // 270 remain.
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// 获取协方差矩阵
        /// </summary>
        /// <param name="spe">SPE文件</param>
        /// <param name="supportBands">波段过滤器</param>
        /// <param name="onProgress">进度回调</param>
        /// <param name="cts">任务取消</param>
        /// <param name="cancel">取消注册</param>
        public override MathNet.Numerics.LinearAlgebra.Matrix<float> GetCovarianceMatrix(SPE spe, int[] supportBands = null, Action<float> onProgress = null, CancellationTokenSource cts = null, Action cancel = null)
        {
            // The matrix size is the number of selected bands, or every band when no filter is
            // given.
            var incCov = new IncrementalCovarianceMatrix(supportBands?.Length ?? spe.Bands);
            // Spectra from the parallel readers go into a thread-safe queue that one dedicated
            // thread consumes, so IncrementalCovarianceMatrix.Update is only ever called from that
            // thread.
            var dataQueue = new ConcurrentQueue<float[]>();

            bool threadRunning = true;
            Thread computationThread = new Thread(() =>
            {
                // The loop keeps draining after the flag is cleared, so spectra queued before the
                // stop are still added. When the queue is empty it sleeps 10 ms instead of
                // spinning.
                while (threadRunning || !dataQueue.IsEmpty)
                {
                    if (dataQueue.TryDequeue(out var spectrum))
                    {
                        incCov.Update(spectrum);
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
            });
            computationThread.Start();
            //计算获取波段对
            try
            {
                // Every pixel is read with step 1. The file pass reports up to 90% of progress and
                // leaves the rest for the final computation.
                spe.ParallelFor(0, 0, spe.Lines, spe.Samples, (cx, cy, progress, spectrum) =>
                {
                    dataQueue.Enqueue(spectrum);
                    onProgress?.Invoke(progress * 0.9f);
                }, 1, 1, supportBands, cts, cancel);
            }
            finally
            {
                // This runs in finally so the consumer thread is stopped and joined even when the
                // scan throws.
                threadRunning = false;
                computationThread.Join();
            }


            // The covariance is computed only after Join, when every queued spectrum has been
            // added.
            var result = incCov.ComputeCovariance();

            onProgress?.Invoke(1.0f);

            return result;
        }

        /// <summary>
        /// SPE文件建议处理
        /// </summary>
        /// <param name="spe">SPE文件</param>
        /// <param name="offset">偏移量</param>
        public override void ShiftX(SPE spe, int offset)
        {
            if (offset == 0)
            {
                return;
            }
            // Large shifts are reduced modulo Lines; for example, 23 on 10 lines becomes 3 and -23
            // becomes -3. A multiple of Lines becomes 0, and the copy below then leaves the frames
            // in place.
            if (Math.Abs(offset) >= spe.Lines)
            {
                offset = offset % spe.Lines;
            }
            // Frames are shifted into a temporary SPE first, so reads from spe never see frames
            // already overwritten. The temporary file is disposed at the end of the using block.
            using (var tempSpe = new SPE(Guid.NewGuid().ToString(), spe.Hdr.Clone(), ""))
            {
                //对指定位置进行平移
                if (offset < 0)
                {

                    // A negative offset shifts frames to lower indexes and wraps the first ones to
                    // the end. For example, with 10 lines and -3, frames 3–9 move to 0–6 and
                    // frames 0–2 go to 7–9.
                    Parallel.For(0, spe.Lines + offset, i =>
                    {
                        tempSpe[i] = spe[i - offset];
                    });
                    Parallel.For(0, -offset, i =>
                    {
                        tempSpe[i + offset + spe.Lines] = spe[i];
                    });
                }
                else
                {
                    // A positive offset is a circular shift upward. For example, with 10 lines and
                    // 3, frames 0–6 move to 3–9 and frames 7, 8, 9 wrap to 0, 1, 2.
                    Parallel.For(0, spe.Lines - offset, i =>
                    {
                        tempSpe[i + offset] = spe[i];
                    });
                    Parallel.For(0, offset, i =>
                    {
                        tempSpe[offset - 1 - i] = spe[spe.Lines - 1 - i];
                    });
                }
                // The shifted frames are written back over the original, so the change is made in
                // place on spe.
                Parallel.For(0, spe.Lines, i =>
                {
                    spe[i] = tempSpe[i];
                });
            }
        }

        /// <summary>
        /// unsafe
        /// 输出波长校正后的光谱文件
        /// </summary>
        /// <param name="spe"></param>
        /// <param name="filename"></param>
        /// <param name="hdr"></param>
        /// <param name="cofficients"></param>
        /// <param name="onProgress"></param>
        /// <param name="interval"></param>
        /// <param name="cts"></param>
        /// <param name="cancel"></param>
        public override unsafe void CorrectWavelengthAndSaveSpe(SPE spe, string filename, HDR hdr, List<Coefficient> cofficients,
            Action<float, bool> onProgress = null, int interval = 10, CancellationTokenSource cts = null, Action cancel = null, WavelengthFitType fitType = WavelengthFitType.Quadratic)
        {
            // At least two coefficient sets are needed, since the fits below interpolate
            // wavelength across sample positions.
            if (cofficients == null || cofficients.Count < 2)
                throw new ArgumentException("Insufficient wavelength parameters");
            // Exactly one set must be marked standard, because its wavelengths are the target
            // every pixel is resampled to. Sets with fewer than two values are refused.
            if (cofficients.Count(i => i.IsStandard) != 1 || cofficients.Count(i => i.Values?.Count < 2) > 0)
                throw new ArgumentException("Invalid wavelength parameters");
            // The output header must keep the spatial shape; only the band content is remapped.
            if (hdr.Lines != spe.Lines || hdr.Samples != spe.Samples)
                throw new Exception($"Invalid Hdr Shape: {spe.Lines} * {spe.Samples} -> {hdr.Lines} * {hdr.Samples}");


            int dstSamples = spe.Samples;//光谱条数
            int dstBands = spe.Bands;//修正波长后的目标光谱波段数
            //可以认为hdr的waveLength参数与rawBands相等
            var list = new List<SampleWavelengths>();
            float[] standardWaveLength = null;

            //采样工具重采样数(e.g: 2048 -> 1024): 指resampleBands ~ rawBands * BandBinning
            int resampleBands = cofficients[0].Bands * cofficients[0].BandBinning;
            // The resampled band count is the first set's Bands times BandBinning, divided by the
            // file's SpectrumBinning and kept at or above the file's band count. For example, 1024
            // * 2 / 2 gives 1024.
            resampleBands = Math.Max(resampleBands / (int)spe.Hdr.SpectrumBinning.Value, spe.Bands);
            // For every set, a wavelength curve over resampleBands bands and the set's position
            // along the sample axis are recorded. The position is Index * SampleBinning /
            // SpaceBinning; for example, index 100 with binning 2 and space binning 4 gives 50.0.
            foreach (var f in cofficients)//cofficients:这是波长系数的列表
            {
                //重建重采样辐射度(有实际取样波长的光谱数据为辐射度)
                float[] waveLength = PolynomialFitter.GetWaveLength(f.Bands, f.Values.ToArray(), resampleBands);
                //实际取样数
                double sample = f.Index * f.SampleBinning * 1.0 / (int)spe.Hdr.SpaceBinning.Value;

                list.Add(new SampleWavelengths(sample, waveLength));
                if (f.IsStandard)
                {
                    standardWaveLength = waveLength;
                }
            }
            //按采样波长位置排序
            list = list.OrderBy(i => i.Sample).ToList();
            // xValues are the sorted sample positions shared by every band's fit, and yValues is
            // refilled for each band in the quadratic branch.
            double[] xValues = new double[list.Count];
            double[] yValues = new double[list.Count];
            for (int index = 0; index < list.Count; ++index)
            {
                xValues[index] = list[index].Sample;
            }
            //查找重采样波长的所在位置
            int[] bandIndexes = new int[dstBands];
            // When the file's band count differs from resampleBands, each file band is matched to
            // the nearest band of the standard curve by wavelength. The previous match is passed
            // on as the start of the next search.
            if (dstBands != resampleBands)
            {
                int lastClosestBandIndex = 0;
                for (int index = 0; index < dstBands; ++index)
                {
                    lastClosestBandIndex = PolynomialFitter.FindClosestBand(standardWaveLength, spe.Hdr.WaveLength[index], lastClosestBandIndex);
                    bandIndexes[index] = lastClosestBandIndex;
                }
            }
            else
            {
                // When the counts are equal, band i of the file is band i of every curve.
                for (int index = 0; index < dstBands; ++index)
                {
                    bandIndexes[index] = index;
                }
            }
            //多项式拟合
            double[][] polynomials = new double[dstBands][];
            // Polyline fits a straight segment between each pair of neighbouring calibrated
            // positions and stores it as intercept then slope. For example, positions 10 and 50
            // with wavelengths 500 and 504 give slope 0.1 and intercept 499.
            if (fitType == WavelengthFitType.Polyline)
            {
                for (int index = 0; index < dstBands; ++index)
                {
                    polynomials[index] = new double[(list.Count - 1) * 2];
                    for (int pIndex = 0; pIndex < list.Count - 1; ++pIndex)
                    {
                        double x1 = list[pIndex].Sample;
                        double x2 = list[pIndex + 1].Sample;
                        // Two sets at the same position would make the slope divide by almost
                        // zero, so they are rejected.
                        if (Math.Abs(x2 - x1) <= PolynomialFitter.TOLERANCE)
                        {
                            throw new ArgumentException("Invalid wavelength parameters");
                        }
                        double y1 = list[pIndex].WaveLengths[bandIndexes[index]];
                        double y2 = list[pIndex + 1].WaveLengths[bandIndexes[index]];
                        double k = (y2 - y1) / (x2 - x1);
                        double b = y1 - k * x1;
                        polynomials[index][pIndex * 2] = b;
                        polynomials[index][pIndex * 2 + 1] = k;
                    }
                }
            }
            else
            {
                for (int index = 0; index < dstBands; ++index)
                {
                    for (int pIndex = 0; pIndex < list.Count; ++pIndex)
                    {
                        yValues[pIndex] = list[pIndex].WaveLengths[bandIndexes[index]];
                    }
                    // Otherwise, a degree-2 polynomial in sample position is fitted for each band
                    // through all calibrated points.
                    polynomials[index] = PolynomialFitter.Fit(xValues, yValues, 2);
                }
            }

            //根据波长多项式，构建样本与波长的对应二维数组
            //记录光谱强度(y 轴)与波长(x 轴)的对应关系。
            float[][] wlMap = new float[dstSamples][];
            // wlMap[s][b] is the wavelength that band b measures at sample s, taken from the
            // segment covering s or from the quadratic.
            for (int sIndex = 0; sIndex < dstSamples; ++sIndex)
            {
                wlMap[sIndex] = new float[dstBands];
                // The segment is chosen once per sample, since every band uses the same positions.
                int regionIndex = fitType == WavelengthFitType.Polyline ? FindWaveFitLineIndex(xValues, sIndex) : 0;
                for (int bIndex = 0; bIndex < dstBands; ++bIndex)
                {
                    if (fitType == WavelengthFitType.Polyline)
                        wlMap[sIndex][bIndex] = (float)(polynomials[bIndex][regionIndex * 2] + polynomials[bIndex][regionIndex * 2 + 1] * sIndex);
                    else
                        wlMap[sIndex][bIndex] = PolynomialFitter.PredictFloat(polynomials[bIndex], sIndex);
                }
            }

            //抽取光谱的X偏移量(纵向)
            //及标准参数波长在对应波长映射中的近似光谱条数位置
            int[] offsetBands = new int[dstBands * dstSamples * 2];
            double[] ratios = new double[dstBands * dstSamples];
            // For each sample and band, this stores the two bands of wlMap that surround the
            // standard wavelength and the linear weight between them. For example, bands at 500.0
            // and 502.0 around a target of 500.5 give ratio 0.25.
            for (int sIndex = 0; sIndex < dstSamples; ++sIndex)
            {
                int lastIndex = 0;
                for (int bIndex = 0; bIndex < dstBands; ++bIndex)
                {
                    float value = standardWaveLength[bandIndexes[bIndex]];
                    (int fIndex, int tIndex) = PolynomialFitter.FindClosestBands(wlMap[sIndex], value, lastIndex);
                    // The previous lower match seeds the search for the next band.
                    lastIndex = fIndex;
                    double ratio = 1.0;
                    // When both indexes coincide or their wavelengths are too close, ratio stays
                    // 1.0 instead of dividing by a near-zero gap.
                    if (tIndex != fIndex && Math.Abs(wlMap[sIndex][tIndex] - wlMap[sIndex][fIndex]) > PolynomialFitter.TOLERANCE)
                    {
                        ratio = (value - wlMap[sIndex][fIndex]) / (wlMap[sIndex][tIndex] - wlMap[sIndex][fIndex]);
                    }
                    // Tables are laid out in frame order, sample + band * Samples, with two band
                    // indexes per entry in offsetBands, so one set of tables serves every frame.
                    int offset = sIndex + bIndex * dstSamples;
                    offsetBands[offset * 2] = fIndex;
                    offsetBands[offset * 2 + 1] = tIndex;
                    ratios[offset] = ratio;
                }
            }

            // A known extension is stripped so the pair of files is written as name.hdr and
            // name.spe.
            if (filename.EndsWith(".hdr") || filename.EndsWith(".spe") || filename.EndsWith(".gps"))
            {
                filename = filename.Substring(0, filename.Length - 4);
            }
            string destHdrPath = filename + ".hdr", destFilePath = filename + ".spe";
            // The output .spe is created at hdr.Size bytes. The map is named "tmp" except on
            // Linux, where .NET does not support named memory maps and null is passed.
            var destRaw = MemoryMappedFile.CreateFromFile(destFilePath, FileMode.Create, RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? null : "tmp", hdr.Size);
            int index_count = 0;
            // Parallelism is capped at the processor count and tied to the token, so cancelling
            // makes Parallel.For throw OperationCanceledException.
            var pOptions = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
            if (cts != null)
            {
                pOptions.CancellationToken = cts.Token;
            }
            // One LineBIL instance is shared by every worker thread.
            LineBIL bil = new LineBIL();
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                Parallel.For(0, spe.Lines, pOptions, x =>
                {
                    // Source and destination frames are both mapped at byte offset x *
                    // spe.SizeOfLine, and the destination view is sized by hdr.SizeOfLine.
                    var offset = (long)x * spe.SizeOfLine;
                    var srcStream = spe.Raw.CreateViewStream(offset, spe.SizeOfLine);
                    byte* srcPtr = null;
                    srcStream.SafeMemoryMappedViewHandle.AcquirePointer(ref srcPtr);
                    srcPtr += srcStream.PointerOffset;

                    var dstStream = destRaw.CreateViewStream(offset, hdr.SizeOfLine);
                    byte* dstPtr = null;
                    dstStream.SafeMemoryMappedViewHandle.AcquirePointer(ref dstPtr);
                    dstPtr += dstStream.PointerOffset;
                    //一行(扫描线方向)
                    bil.CorrectWavelengthPerFrame(srcPtr, dstPtr, offsetBands, ratios, spe.Samples, spe.Bands, spe.SizeOfBand, spe.DataType);
                    srcStream.SafeMemoryMappedViewHandle.ReleasePointer();
                    srcStream.Dispose();
                    dstStream.SafeMemoryMappedViewHandle.ReleasePointer();
                    dstStream.Dispose();
                    // Progress is reported as a percentage every interval frames. Since frames
                    // complete out of order, the shared count drives it rather than x.
                    int current = Interlocked.Increment(ref index_count);
                    if (current % interval == 0)
                    {
                        onProgress?.Invoke(current * 100.0f / spe.Lines, false);
                    }
                });

                sw.Stop();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is caught here and reported through the cancel callback. Other
                // exceptions still propagate after the finally block.
                cancel?.Invoke();
            }
            finally
            {
                // The header is saved and a 100% completion callback is sent whether the loop ends
                // normally, is cancelled or throws, before the output map is released.
                hdr.Save(destHdrPath);
                onProgress?.Invoke(100, true);
                destRaw.Dispose();
            }
        }

        /// <summary>
        /// Returns the segment between xValues[i] and xValues[i + 1] that contains sample, using
        /// segment 0 below the first position and the last segment beyond the last, so edge samples
        /// are extrapolated. For example, with {10, 50, 90}, samples 5 and 30 give 0, and 70 and
        /// 120 give 1. It needs at least two positions, which the count check in
        /// CorrectWavelengthAndSaveSpe guarantees.
        /// </summary>
        private static int FindWaveFitLineIndex(double[] xValues, double sample)
        {
            if (sample <= xValues[0])
            {
                return 0;
            }
            for (int i = 0; i < xValues.Length - 1; i++)
            {
                if (sample <= xValues[i + 1])
                {
                    return i;
                }
            }
            return xValues.Length - 2;
        }
    }
}
