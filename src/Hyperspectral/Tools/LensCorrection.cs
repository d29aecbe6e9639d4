/*
 * Loads, saves and applies lens calibration coefficients for hyperspectral data, and matches
 * wavelengths to band indices. LensAdjustInfo holds per-band coefficient rows keyed by band
 * number, read from and written to JSON through the internal LensCalibrationCoefficient and
 * Coefficients shapes. The LensCorrection extensions multiply a raw line buffer in place. For each
 * band they pick the nearest calibrated key, and for each sample a position scaled across the
 * coefficient row. SizeOfBand maps a numeric data type code to the element width that selects the
 * byte, two-byte or float branch.
 */
using Hyperspectral.Expections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hyperspectral.Tools
{

    /// <summary>
    /// 光谱定标信息
    /// </summary>
    public class LensAdjustInfo
    {
        /// <summary>
        /// 通道
        /// </summary>
        public Dictionary<int, float[][]> Surface { get; set; } = new Dictionary<int, float[][]>();

        /// <summary>
        /// 视线
        /// </summary>
        public Dictionary<int, float[]> Line { get; set; } = new Dictionary<int, float[]>();

        /// <summary>
        /// These are the calibration's band and sample counts. The correction methods receive them
        /// as coefficient_band and coefficient_samples to scale image positions into coefficient
        /// positions.
        /// </summary>
        public int Bands { get; set; }

        public int Samples { get; set; }

        /// <summary>
        /// FromFile accepts only these two extensions, compared case-sensitively, so ".TXT" is
        /// rejected.
        /// </summary>
        public const string FILE_EXTENSION = ".briretolenstxt";
        public const string FILE_EXTENSION2 = ".txt";

        /// <summary>
        /// Every coefficient entry goes into Line, and only entries with a SurfaceValue also go
        /// into Surface. A repeated Key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static LensAdjustInfo FromText(string text)
        {
            LensAdjustInfo lens = new LensAdjustInfo();
            LensCalibrationCoefficient coeff = Newtonsoft.Json.JsonConvert.DeserializeObject<LensCalibrationCoefficient>(text);
            lens.Bands = coeff.Bands;
            lens.Samples = coeff.Samples;
            foreach (var item in coeff.Coefficients)
            {
                lens.Line.Add(item.Key, item.Value);
                if (item.SurfaceValue != null)
                {
                    lens.Surface.Add(item.Key, item.SurfaceValue);
                }
            }
            return lens;
        }
        /// <summary>
        /// Existence is checked before the extension, so a missing file reports
        /// FileNotFoundException even when its suffix is also wrong.
        /// </summary>
        public static LensAdjustInfo FromFile(string fileName)
        {
            if (!System.IO.File.Exists(fileName))
            {
                throw new System.IO.FileNotFoundException(fileName);
            }
            var ext = System.IO.Path.GetExtension(fileName);
            if (ext != FILE_EXTENSION && ext != FILE_EXTENSION2)
            {
                throw new FormatException("文件后缀不正确，应该为\".briretolenstxtor.txt\"");
            }
            return FromText(System.IO.File.ReadAllText(fileName));
        }
        /// <summary>
        /// Writes one Coefficients entry per Line key. A band without a Surface entry gets a null
        /// SurfaceValue, which FromText skips on reload, so Save followed by FromFile restores both
        /// dictionaries. Surface keys absent from Line are not written.
        /// </summary>
        public static void Save(string fileName, LensAdjustInfo lens)
        {
            var info = new LensCalibrationCoefficient()
            {
                Bands = lens.Bands,
                Samples = lens.Samples,
                Coefficients = new List<Coefficients>()
            };
            foreach (var item in lens.Line)
            {
                float[][] surfaceValue;
                lens.Surface.TryGetValue(item.Key, out surfaceValue);
                info.Coefficients.Add(new Coefficients()
                {
                    Key = item.Key,
                    Value = item.Value,
                    SurfaceValue = surfaceValue,
                });
            }
            System.IO.File.WriteAllText(fileName, Newtonsoft.Json.JsonConvert.SerializeObject(info));
        }
    }

    /// <summary>
    /// JSON shape of the calibration file; its property names are the field names in the file.
    /// </summary>
    internal class LensCalibrationCoefficient
    {
        public int Samples { get; set; }

        public int Bands { get; set; }

        public List<Coefficients> Coefficients { get; set; } = new List<Coefficients>();
    }

    /// <summary>
    /// Key is the band position, Value holds the per-sample coefficients used by Line, and
    /// SurfaceValue holds the per-line rows used by Surface.
    /// </summary>
    internal class Coefficients
    {
        public int Key { get; set; }
        public float[] Value { get; set; }
        public float[][] SurfaceValue { get; set; }
    }
    /// <summary>
    /// 镜头校正
    /// </summary>
    public static class LensCorrection
    {
        /// <summary>
        /// Corrects one line in place. The line is stored band after band, with samples values per
        /// band, so element b*samples+sam is band b, sample sam. Each value is multiplied by a
        /// coefficient chosen by scaling band and sample positions into the calibration grid.
        /// </summary>
        public unsafe static void Line(this byte[] lineData, int dataType, int band, int samples, Dictionary<int, float[]> coefficient, int coefficient_band, int coefficient_samples)
        {
            int bandSize = SizeOfBand(dataType);
            // Maps image band indices into calibration key space: 100 calibrated bands for a
            // 200-band image gives 0.5, so band 50 looks up the key nearest 25.
            float ratio_band = (float)coefficient_band / band;
            float ratio_sample = (float)coefficient_samples / samples;
            fixed (byte* dataPtr = lineData)
            {
                if (bandSize == sizeof(byte))
                {
                    //去除该通道对应标定文件中拟合得到的镜头响应值
                    for (int b = 0; b < band; b++)
                    {
                        // Finds the nearest key by absolute distance. OrderBy is stable, so on a
                        // tie the key met first in dictionary order wins. An empty dictionary
                        // makes First throw InvalidOperationException.
                        int key = coefficient.Keys.OrderBy(i => Math.Abs(i - (b * ratio_band))).First();
                        var cof = coefficient[key];
                        int cofLastIndex = cof.Length - 1;
                        for (int sam = 0; sam < samples; sam++)
                        {
                            // Convert.ToInt32 rounds to nearest and sends halves to the even
                            // integer, so 2.5 gives 2 and 3.5 gives 4. The next line then clamps
                            // the result to the row's last index.
                            int index = Convert.ToInt32(sam * ratio_sample);
                            index = index > cofLastIndex ? cofLastIndex : index;
                            var value = dataPtr[sam + b * samples];
                            dataPtr[sam + b * samples] = Numbers.ToByte(value * cof[index]);
                        }
                    }
                }
                else if (bandSize == sizeof(float))
                {
                    for (int b = 0; b < band; b++)
                    {
                        int key = coefficient.Keys.OrderBy(i => Math.Abs(i - (b * ratio_band))).First();
                        var cof = coefficient[key];
                        int cofLastIndex = cof.Length - 1;
                        for (int sam = 0; sam < samples; sam++)
                        {
                            int index = Convert.ToInt32(sam * ratio_sample);
                            index = index > cofLastIndex ? cofLastIndex : index;
                            // Float data is addressed through a float pointer, so the offset
                            // counts elements rather than bytes.
                            var ptr = ((float*)dataPtr) + (b * samples) + sam;
                            var value = *ptr;
                            *ptr = value * cof[index];
                        }
                    }
                }
                else if (bandSize == sizeof(ushort))
                {
                    for (int b = 0; b < band; b++)
                    {
                        int key = coefficient.Keys.OrderBy(i => Math.Abs(i - (b * ratio_band))).First();
                        var cof = coefficient[key];
                        int cofLastIndex = cof.Length - 1;
                        for (int sam = 0; sam < samples; sam++)
                        {
                            int index = Convert.ToInt32(sam * ratio_sample);
                            index = index > cofLastIndex ? cofLastIndex : index;
                            // Codes 12, 14 and 16 all land in this branch and are read as ushort.
                            // The product is capped at ushort.MaxValue before the cast.
                            var ptr = ((ushort*)dataPtr) + (b * samples) + sam;
                            var value = *ptr;
                            *ptr = (ushort)Math.Min(value * cof[index], ushort.MaxValue);
                        }
                    }
                }
                else
                {
                    throw new DataTypeExpection();
                }
            }
        }
        /// <summary>
        /// Same correction as Line, but each band's coefficients form a grid of rows and the row at
        /// index line is used, so the correction can vary from line to line.
        /// </summary>
        public unsafe static void Surface(this byte[] lineData, int dataType, int line, int band, int samples, Dictionary<int, float[][]> coefficient, int coefficient_band, int coefficient_samples)
        {
            int bandSize = SizeOfBand(dataType);
            float ratio_band = (float)coefficient_band / band;
            float ratio_sample = (float)coefficient_samples / samples;
            fixed (byte* dataPtr = lineData)
            {
                if (bandSize == sizeof(byte))
                {
                    //去除该通道对应标定文件中拟合得到的镜头响应值
                    for (int b = 0; b < band; b++)
                    {
                        int key = coefficient.Keys.OrderBy(i => Math.Abs(i - (b * ratio_band))).First();
                        var cof = coefficient[key];

                        // line is clamped to this band's last row and written back, so a band with
                        // fewer rows also lowers line for every band after it.
                        line = Math.Min(cof.GetLength(0) - 1, line);

                        int cofLastIndex = cof[line].Length - 1;
                        for (int sam = 0; sam < samples; sam++)
                        {
                            int index = Convert.ToInt32(sam * ratio_sample);
                            index = index > cofLastIndex ? cofLastIndex : index;
                            var value = dataPtr[sam + b * samples];
                            dataPtr[sam + b * samples] = Numbers.ToByte(value * cof[line][index]);
                        }
                    }
                }
                else if (bandSize == sizeof(float))
                {
                    for (int b = 0; b < band; b++)
                    {
                        int key = coefficient.Keys.OrderBy(i => Math.Abs(i - (b * ratio_band))).First();
                        var cof = coefficient[key];
                        line = Math.Min(cof.GetLength(0) - 1, line);

                        int cofLastIndex = cof[line].Length - 1;
                        for (int sam = 0; sam < samples; sam++)
                        {
                            int index = Convert.ToInt32(sam * ratio_sample);
                            index = index > cofLastIndex ? cofLastIndex : index;
                            var ptr = ((float*)dataPtr) + (b * samples) + sam;
                            var value = *ptr;
                            *ptr = value * cof[line][index];
                        }
                    }
                }
                else if (bandSize == sizeof(ushort))
                {
                    for (int b = 0; b < band; b++)
                    {
                        int key = coefficient.Keys.OrderBy(i => Math.Abs(i - (b * ratio_band))).First();
                        var cof = coefficient[key];

                        line = Math.Min(cof.GetLength(0) - 1, line);

                        int cofLastIndex = cof[line].Length - 1;
                        for (int sam = 0; sam < samples; sam++)
                        {
                            int index = Convert.ToInt32(sam * ratio_sample);
                            index = index > cofLastIndex ? cofLastIndex : index;
                            var ptr = ((ushort*)dataPtr) + (b * samples) + sam;
                            var value = *ptr;
                            *ptr = (ushort)Math.Min(value * cof[line][index], ushort.MaxValue);
                        }
                    }
                }
                else
                {
                    throw new DataTypeExpection();
                }
            }
        }

        /// <summary>
        /// Maps a data type code to bytes per value: 0 and 1 give 1, 4 gives 4, and 12, 14 and 16
        /// give 2. Any other code throws DataTypeExpection.
        /// </summary>
        public static int SizeOfBand(int dataType)
        {
            switch (dataType)
            {
                case 0: return sizeof(byte);
                case 1: return sizeof(sbyte);
                case 12: return sizeof(ushort);
                case 14: return sizeof(ushort);
                case 16: return sizeof(short);
                case 4: return sizeof(float);
                default: throw new DataTypeExpection();
            }
        }

        /// <summary>
        /// Returns, for each target wavelength, the index of the closest entry in fullWaveLength.
        /// Array.BinarySearch needs fullWaveLength sorted ascending.
        /// </summary>
        public static int[] GetTargetWaveIndex(float[] targetWaveLength, float[] fullWaveLength)
        {
            // fullWaveLength must be non-null and at least as long as the target list, otherwise
            // InvalidOperationException is thrown.
            if (fullWaveLength == null || fullWaveLength.Length < targetWaveLength.Length)
            {
                throw new InvalidOperationException("WaveLength is error");
            }
            var r = new int[targetWaveLength.Length];
            for (int i = 0; i < targetWaveLength.Length; i++)
            {
                int index = Array.BinarySearch(fullWaveLength, targetWaveLength[i]);
                if (index >= 0)
                {
                    r[i] = index;
                }
                else
                {
                    // A negative search result is the bitwise complement of the insertion point,
                    // which is the index of the first larger element.
                    int insertIndex = ~index;

                    // 如果没有找到且不是第一个元素，则检查前一个元素
                    if (insertIndex == 0)
                    {
                        r[i] = 0;
                    }
                    else if (insertIndex == fullWaveLength.Length)
                    {
                        r[i] = fullWaveLength.Length - 1;
                    }
                    else
                    {
                        float diffBelow = Math.Abs(targetWaveLength[i] - fullWaveLength[insertIndex - 1]);
                        float diffAbove = Math.Abs(targetWaveLength[i] - fullWaveLength[insertIndex]);
                        // The closer of the two neighbours wins, and an exact tie goes to the
                        // upper one. With [400,410,420], 404 gives 0 and 405 gives 1, while
                        // targets outside the range clamp to the first or last index.
                        r[i] = diffBelow < diffAbove ? insertIndex - 1 : insertIndex;
                    }
                }
            }
            return r;
        }
    }
}
