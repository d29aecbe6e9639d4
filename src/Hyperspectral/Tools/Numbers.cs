/*
 * Provides conversion helpers for raw sensor buffers, spectra and image geometry, all as extension
 * methods. Byte buffers are read by a numeric data type code as bytes, native-endian floats or
 * 16-bit unsigned samples, and float arrays are packed back the same way. The bit-depth methods
 * shift those 16-bit samples in place and return the same array. Other methods average spectra
 * position by position or over an image rectangle, split or transpose byte buffers, and turn a 31-
 * or 43-value reflectance spectrum into RGB through ColorFormula. The rest adjust a row-major 3×3
 * homography or fit an affine transform to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using MathNet.Numerics.LinearAlgebra;

namespace Hyperspectral.Tools;

/// <summary>
/// 数字扩展类
/// </summary>
public static class Numbers
{
    /// <summary>
    /// 将浮点数转换为字节
    /// </summary>
    /// <param name="value">浮点</param>
    /// <returns>结果</returns>
    public static byte ToByte(this float value)
    {
        // Clamps to 0..255 before the cast, so 300f gives 255 and -5f gives 0; the cast truncates
        // fractions, so 12.9f gives 12.
        return (byte)Math.Max(Math.Min(255.0f, value), 0);
    }

    /// <summary>
    /// 将一个XYZ或Lab最大值限定颜色空间的各个值转换为0~255的值
    /// </summary>
    /// <param name="origin">源</param>
    /// <param name="threshold">阈值</param>
    /// <returns>结果</returns>
    public static (byte r, byte g, byte b) ToRGB(this (float, float, float) origin, (float, float, float) threshold)
    {
        // Each channel is divided by its own threshold component, scaled to 0..255 and clamped;
        // e.g. 50 with threshold 100 gives 127.5, stored as 127.
        var r = ToByte(origin.Item1 / threshold.Item1 * 255f);
        var g = ToByte(origin.Item2 / threshold.Item2 * 255f);
        var b = ToByte(origin.Item3 / threshold.Item3 * 255f);
        return (r, g, b);
    }

    public static unsafe float[] ToFloat(this byte[] data)
    {
        // Pinning keeps the array in place while it is read through a float pointer. Values come
        // out in the machine's byte order, and bytes beyond a multiple of 4 are dropped, so 10
        // bytes give 2 floats.
        fixed (byte* p = data)
        {
            var ptr = (float*)p;
            var values = new float[data.Length / 4];
            for (int i = 0; i < values.Length; i++)
                values[i] = ptr[i];
            return values;
        }
    }

    public static float AverageInc(this float prvAvg, float val, int i)
    {
        // Running-mean update where val is the element at zero-based position i and prvAvg is the
        // mean of the i elements before it; e.g. prvAvg 2, val 5, i 2 gives 2 + 3/3 = 3.
        return prvAvg + ((val - prvAvg) / (i + 1));
    }

    /// <summary>
    /// Averages jagged rows position by position. The result is as long as the longest row, each
    /// position divides only by the rows that reach it, and null rows are skipped; e.g. [1, 2] and
    /// [3] give [2, 2]. Sums are kept in double.
    /// </summary>
    public static float[] ToAverage(this float[][] datas)
    {
        if (datas == null || datas.Length == 0)
        {
            return Array.Empty<float>();
        }

        // When every row is null the longest length is 0, so an empty array comes back.
        int maxLength = datas.Select(row => row?.Length ?? 0).Max();
        float[] average = new float[maxLength];

        for (int i = 0; i < maxLength; i++)
        {
            double sum = 0;
            int count = 0;
            for (int j = 0; j < datas.Length; j++)
            {
                if (datas[j] != null && i < datas[j].Length)
                {
                    sum += datas[j][i];
                    count++;
                }
            }
            average[i] = count == 0 ? 0 : (float)(sum / count);
        }

        return average;
    }

    /// <summary>
    /// Same per-position averaging as the float overload; the double sum keeps large ushort totals
    /// from wrapping.
    /// </summary>
    public static float[] ToAverage(this ushort[][] datas)
    {
        if (datas == null || datas.Length == 0)
        {
            return Array.Empty<float>();
        }

        int maxLength = datas.Select(row => row?.Length ?? 0).Max();
        float[] average = new float[maxLength];

        for (int i = 0; i < maxLength; i++)
        {
            double sum = 0;
            int count = 0;
            for (int j = 0; j < datas.Length; j++)
            {
                if (datas[j] != null && i < datas[j].Length)
                {
                    sum += datas[j][i];
                    count++;
                }
            }
            average[i] = count == 0 ? 0 : (float)(sum / count);
        }

        return average;
    }

    /// <summary>
    /// Mean of a row-major width×height image inside rectangle after clipping it to the image
    /// bounds. Null or empty data and a rectangle wholly outside the image return 0, and a length
    /// other than width×height throws.
    /// </summary>
    public static float ToAverage(this float[] datas, int width, int height, Rectangle rectangle)
    {
        if (datas == null || datas.Length == 0)
        {
            return 0f;
        }

        if (datas.Length != width * height)
        {
            throw new ArgumentException("数据长度与指定的宽度和高度不匹配");
        }

        // Clipping first keeps every index below in range; e.g. a 4×3 image with rectangle (2, 1,
        // 5, 5) is cut to (2, 1, 2, 2).
        rectangle = Rectangle.Intersect(rectangle, new Rectangle(0, 0, width, height));

        if (rectangle.Width <= 0 || rectangle.Height <= 0)
        {
            return 0f;
        }

        double sum = 0;
        int count = 0;

        for (int y = rectangle.Top; y < rectangle.Bottom; y++)
        {
            for (int x = rectangle.Left; x < rectangle.Right; x++)
            {
                // E.g. with width 4, pixel (x 1, y 2) sits at 2·4 + 1 = 9.
                int index = y * width + x;
                sum += datas[index];
                count++;
            }
        }

        return (float)(sum / count);
    }

    public static unsafe ushort[] ToUShort(this byte[] data)
    {
        // Reads two bytes per sample in the machine's byte order; an odd trailing byte is dropped.
        fixed (byte* p = data)
        {
            var ptr = (ushort*)p;
            var values = new ushort[data.Length / 2];
            for (int i = 0; i < values.Length; i++)
                values[i] = ptr[i];
            return values;
        }
    }

    public static byte[] ToByte(this ushort[] data)
    {
        byte[] byteArray = new byte[data.Length * 2];
        // BlockCopy copies the raw memory, so each ushort becomes two bytes in the machine's byte
        // order.
        System.Buffer.BlockCopy(data, 0, byteArray, 0, byteArray.Length);
        return byteArray;
    }

    public static float[] ToFloat(this byte[] data, int dataType)
    {
        // Codes 0 and 1 take one byte per sample, 4 reads 4-byte floats, and 12 and 14 read 2-byte
        // unsigned samples widened to float; any other code throws.
        if (dataType == 0 || dataType == 1)
            return data.Select(v => (float)v).ToArray();
        else if (dataType == 4)
            return ToFloat(data);
        else if (dataType == 12 || dataType == 14)
        {
            var values = ToUShort(data);
            var values2 = new float[values.Length];
            for (int i = 0; i < values2.Length; i++)
                values2[i] = values[i];
            return values2;
        }

        throw new ArgumentException($"Not support dataType = {dataType}");
    }

    public static unsafe byte[] ToByte(this float[] data, int dataType)
    {
        // Packs floats back for the same codes as ToFloat(byte[], int): casts truncate fractions,
        // codes 12 and 14 write 2-byte samples, and any other code throws NotImplementedException.
        if (dataType == 0 || dataType == 1)
            return data.Select(v => (byte)v).ToArray();
        else if (dataType == 4)
        {
            byte[] _bytes = new byte[data.Length * 4];
            fixed (byte* pBuffer = _bytes)
                for (int i = 0; i < data.Length; i++)
                    ((float*)pBuffer)[i] = data[i];
            return _bytes;
        }
        else if (dataType == 12 || dataType == 14)
        {
            byte[] _bytes = new byte[data.Length * 2];
            fixed (byte* pBuffer = _bytes)
                for (int i = 0; i < data.Length; i++)
                    ((ushort*)pBuffer)[i] = (ushort)data[i];
            return _bytes;
        }

        throw new NotImplementedException();
    }

    public static byte[] ToByteArray(this float[] value)
    {
        byte[] byteArray = new byte[value.Length * 4];
        // Raw copy of 4 bytes per float in the machine's byte order, the same layout as the
        // dataType 4 branch of ToByte.
        Buffer.BlockCopy(value, 0, byteArray, 0, byteArray.Length);
        return byteArray;
    }

    /// <summary>
    /// 将SpecFlow的反射率数据转换为RGB数据
    /// </summary>
    /// <param name="spectrum">反射率数据</param>
    /// <returns>RGB</returns>
    /// <exception cref="ArgumentNullException">参数为换空</exception>
    /// <exception cref="ArgumentOutOfRangeException">参数的长度不是31或43</exception>
    public static (byte r, byte g, byte b) ToRGB(this float[] spectrum)
    {
        if (spectrum == null)
        {
            throw new ArgumentNullException(nameof(spectrum));
        }

        if (spectrum.Length != 43 && spectrum.Length != 31)
        {
            throw new ArgumentOutOfRangeException(nameof(spectrum));
        }

        // A 43-value spectrum is copied to a fresh array, so the color conversion below works on
        // the copy rather than the caller's array.
        if (spectrum.Length == 43)
        {
            var spectrum2 = new float[43];
            System.Array.Copy(spectrum, 0, spectrum2, 0, spectrum.Length);
            spectrum = spectrum2;
        }

        // A 31-value spectrum is placed from index 4 of a 43-value array, so slots 0–3 and 35–42
        // stay zero. After the 43-value branch the length is still 43, so this branch never runs
        // on that copy, and ColorFormula always receives 43 values.
        if (spectrum.Length == 31)
        {
            var spectrum3 = new float[43];
            spectrum.CopyTo(spectrum3, 4);
            spectrum = spectrum3;
        }

        // 将反射率转换为XYZ
        var (X, Y, Z) = ColorFormula.Spectrum2XYZ(spectrum, LightSource.D65, Angle.TenDegree);

        // 将XYZ转换为LAB
        var (L, A, B) = ColorFormula.XYZ2LAB(X, Y, Z, LightSource.D65, Angle.TenDegree);

        // 将LAB转换为RGB
        return ColorFormula.Lab2RGB(L, A, B);
    }

    /// <summary>
    /// 将12位数据转为16位数据
    /// </summary>
    /// <param name="bytes">数据</param>
    /// <returns>结果</returns>
    public static unsafe byte[] To16BitBy12Bit(this byte[] bytes)
    {
        // Works in place and returns the same array: each sample is shifted left 4 bits, so 12-bit
        // 4095 becomes 65520, and bits above bit 11 are lost in the ushort cast.
        var length = bytes.Length / 2;
        fixed (byte* bytesPtr = bytes)
        {
            var dst = (ushort*)bytesPtr;
            for (int i = 0; i < length; i++)
                dst[i] = (ushort)(dst[i] << 4);
        }

        return bytes;
    }

    /// <summary>
    /// 将14位数据转为16位数据
    /// </summary>
    /// <param name="bytes">数据</param>
    /// <returns>结果</returns>
    public static unsafe byte[] To16BitBy14Bit(this byte[] bytes)
    {
        // Same in-place shift by 2 bits, so 14-bit 16383 becomes 65532.
        var length = bytes.Length / 2;
        fixed (byte* bytesPtr = bytes)
        {
            var dst = (ushort*)bytesPtr;
            for (int i = 0; i < length; i++)
                dst[i] = (ushort)(dst[i] << 2);
        }

        return bytes;
    }

    /// <summary>
    /// 转换
    /// </summary>
    /// <param name="bytes">数据</param>
    /// <param name="obit">原位数</param>
    /// <param name="nbit">新位数</param>
    /// <returns>结果</returns>
    /// <exception cref="ArgumentOutOfRangeException">obit不合法</exception>
    /// <exception cref="ArgumentOutOfRangeException">nbit不合法</exception>
    public static unsafe byte[] ToConvertBitDepth(this byte[] bytes, int obit, int nbit)
    {
        // Rescales 16-bit containers in place by the bit-depth difference and returns the same
        // array; both depths must lie in 1..16.
        if (obit <= 0 || obit > 16)
            throw new ArgumentOutOfRangeException(nameof(obit), "Bits must be between 1 and 16.");

        if (nbit <= 0 || nbit > 16)
            throw new ArgumentOutOfRangeException(nameof(nbit), "Bits must be between 1 and 16.");

        // An odd length would leave half a sample, so it is rejected before any shifting.
        if ((bytes.Length % 2) != 0)
            throw new ArgumentException("Input array length must be even for 16-bit data.", nameof(bytes));

        if (obit == nbit)
            return bytes;

        if (obit > nbit)
        {
            // Going down discards low bits; e.g. 16 to 12 bits shifts right by 4, and 65535
            // becomes 4095.
            int shiftAmount = obit - nbit;
            int length = bytes.Length / 2;

            fixed (byte* bytesPtr = bytes)
            {
                var dst = (ushort*)bytesPtr;
                for (int i = 0; i < length; i++)
                    dst[i] = (ushort)(dst[i] >> shiftAmount);
            }
        }
        else
        {
            // Going up shifts left and fills the low bits with zero; e.g. 10 to 16 bits turns 1023
            // into 65472.
            int shiftAmount = nbit - obit;
            int length = bytes.Length / 2;

            fixed (byte* bytesPtr = bytes)
            {
                var dst = (ushort*)bytesPtr;
                for (int i = 0; i < length; i++)
                    dst[i] = (ushort)(dst[i] << shiftAmount);
            }
        }

        return bytes;
    }

    /// <summary>
    /// 将字节数组按照指定的大小分割为多个字节数组
    /// </summary>
    /// <param name="source">数组</param>
    /// <param name="chunkSize">分割大小</param>
    /// <returns>结果</returns>
    /// <exception cref="ArgumentNullException">空参数</exception>
    /// <exception cref="ArgumentException">不合法的分割大小</exception>
    public static byte[][] ToByteArray(this byte[] source, int chunkSize)
    {
        if (source is null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        if (chunkSize <= 0)
        {
            throw new ArgumentException("Chunk size must be greater than 0.", nameof(chunkSize));
        }

        int totalLength = source.Length;
        // Ceiling division, so 10 bytes with chunkSize 4 give 3 chunks of 4, 4 and 2 bytes; an
        // empty source gives no chunks.
        int numberOfChunks = (int)Math.Ceiling((double)totalLength / chunkSize);

        byte[][] result = new byte[numberOfChunks][];

        for (int i = 0; i < numberOfChunks; i++)
        {
            // 计算当前块的起始索引
            int startIndex = i * chunkSize;

            // 计算当前块的长度（最后一块可能较小）
            int currentChunkSize = Math.Min(chunkSize, totalLength - startIndex);

            // 分配结果块
            byte[] chunk = new byte[currentChunkSize];

            // 复制数据到目标块
            Buffer.BlockCopy(source, startIndex, chunk, 0, currentChunkSize);

            // 保存到结果数组
            result[i] = chunk;
        }

        return result;
    }

    /// <summary>
    /// 将一维图像数据反彩色图像的列数据(宽数据 * 异高数据)
    /// </summary>
    /// <param name="pixelData">图像数据</param>
    /// <param name="width">宽</param>
    /// <param name="height">高</param>
    /// <returns>结果</returns>
    public static byte[][] ToByteArray(this byte[] pixelData, int width, int height)
    {
        // Transposes a row-major buffer of 3-byte pixels with no row padding into one array per
        // column. pixels[x] holds column x from top to bottom, 3 bytes per pixel, keeping the byte
        // order inside each pixel.
        byte[][] pixels = new byte[width][];

        int rowWidth = width * 3;

        for (int x = 0; x < width; x++)
        {
            pixels[x] = new byte[height * 3];

            for (int y = 0; y < height; y++)
            {
                // E.g. with width 4, pixel (x 1, y 2) starts at 2·12 + 3 = 27 in the source and at
                // 6 in its column array.
                int pixel1 = y * rowWidth + x * 3;

                int pixel2 = y * 3;

                pixels[x][pixel2] = pixelData[pixel1];
                pixels[x][pixel2 + 1] = pixelData[pixel1 + 1];
                pixels[x][pixel2 + 2] = pixelData[pixel1 + 2];
            }
        }

        return pixels;
    }

    /// <summary>
    /// 将一个字节数组按照给定元素大小反转
    /// </summary>
    /// <param name="bytes">字节数组</param>
    /// <param name="elementSize">元素大小</param>
    public static void Reverse(this byte[] bytes, int elementSize)
    {
        // Reverses the order of elementSize-byte elements in place while keeping the bytes inside
        // each element; e.g. [1, 2, 3, 4, 5, 6] with size 2 becomes [5, 6, 3, 4, 1, 2]. The walk
        // stops when start reaches end, so a middle element stays put.
        for (int start = 0, end = bytes.Length - elementSize; start < end; start += elementSize, end -= elementSize)
        {
            for (int k = 0; k < elementSize; k++)
            {
                // 准备交换的数据
                byte temp1 = bytes[end + k];
                byte temp2 = bytes[start + k];

                // 直接交换 ref 变量
                ref byte ref1 = ref bytes[start + k];
                ref byte ref2 = ref bytes[end + k];

                ref1 = temp1;
                ref2 = temp2;
            }
        }
    }

    /// <summary>
    /// 根据裁剪参数快速调整单应性矩阵（无需重新RANSAC）
    /// 适用于仅通过裁剪进行对齐的场景
    /// </summary>
    /// <param name="h1">原始单应性矩阵（3x3拍平）</param>
    /// <param name="cropX">水平裁剪偏移量（正数向右）</param>
    /// <param name="cropY">垂直裁剪偏移量（正数向下）</param>
    /// <returns>调整后的单应性矩阵</returns>
    public static double[] GetCroppedHomographySimple(this double[] h1, int cropX, int cropY)
    {
        // 复制原始矩阵
        double[] croppedMatrix = (double[])h1.Clone();

        // 调整矩阵最后一列的分量
        croppedMatrix[2] = h1[0] * cropX + h1[1] * cropY + h1[2]; // 调整tx分量
        croppedMatrix[5] = h1[3] * cropX + h1[4] * cropY + h1[5]; // 调整ty分量

        // 调整h33分量
        croppedMatrix[8] = h1[6] * cropX + h1[7] * cropY + h1[8];
        // Entries 2, 5 and 8 become H·(cropX, cropY, 1), so the result equals H multiplied on the
        // right by a translation of (cropX, cropY). The first two columns stay as cloned; e.g. the
        // identity with crop (10, 5) gets tx 10 and ty 5.
        return croppedMatrix;
    }

    /// <summary>
    /// 通过关键点对应关系计算模型变换
    /// </summary>
    /// <param name="homography">单应矩阵（3x3拍平）</param>
    /// <param name="width">图像宽度</param>
    /// <param name="height">图像高度</param>
    /// <returns>4x4变换矩阵</returns>
    public static double[] CalculateModelTransformFromKeyPoints(this double[] homography, int width, int height)
    {
        // 1. 准备关键点对应关系
        var keyPoints = new List<(double X, double Y, double u, double v)>();

        // 图像角点
        var cubeCornerOffsets = new[]
        {
                (0, 0),
                (width - 1, 0),
                (width - 1, height - 1),
                (0, height - 1),
                (width / 2.0, height / 2.0), // 中心点
	            // 边缘中点
	            (width / 2.0, 0),
                (width - 1, height / 2.0),
                (width / 2.0, height - 1),
                (0, height / 2.0)
            };

        // 计算每个点的2D投影
        foreach (var (x, y) in cubeCornerOffsets)
        {
            // 齐次坐标（Z=1）
            double X = x;
            double Y = y;

            // 应用单应矩阵
            double denominator = homography[6] * X + homography[7] * Y + homography[8];
            // Perspective projection through the row-major homography: both coordinates are
            // divided by the third row evaluated at the point.
            double projectedX = (homography[0] * X + homography[1] * Y + homography[2]) / denominator;
            double projectedY = (homography[3] * X + homography[4] * Y + homography[5]) / denominator;
            keyPoints.Add((X, Y, projectedX, projectedY));
        }

        // 2. 构建最小二乘方程系统
        int n = keyPoints.Count;
        // Least squares over 2n rows: rows 0..n−1 fit u with unknowns 0–2 (a, b, tx), and rows
        // n..2n−1 fit v with unknowns 3–5 (c, d, ty), so the two halves share no unknowns. The
        // solution comes from the normal equations (AᵀA)⁻¹Aᵀb; the nine sample points give an 18×6
        // system.
        var A = Matrix<double>.Build.Dense(n * 2, 6);
        var b = Vector<double>.Build.Dense(n * 2);
        for (int i = 0; i < n; i++)
        {
            var p = keyPoints[i];

            // X坐标关系: u = a * X + b * Y + tx
            A[i, 0] = p.X; A[i, 1] = p.Y; A[i, 2] = 1;
            b[i] = p.u;

            // Y坐标关系: v = c * X + d * Y + ty
            A[i + n, 3] = p.X; A[i + n, 4] = p.Y; A[i + n, 5] = 1;
            // The fitted 2D affine is returned as a row-major 4×4 matrix with Z passed through
            // unchanged and the translation in the last column.
            b[i + n] = p.v;
        }

        // 3. 求解最小二乘解
        var solution = (A.Transpose() * A).Inverse() * A.Transpose() * b;

        // 4. 构建4x4变换矩阵
        return new double[]
        {
            solution[0], solution[1], 0, solution[2],  // X行
	        solution[3], solution[4], 0, solution[5],  // Y行
	        0, 0, 1, 0,                               // Z行: 保持自身
	        0, 0, 0, 1                                // 齐次坐标行
	    };
    }
}
