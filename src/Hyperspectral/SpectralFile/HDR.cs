/*
 * Holds ENVI-style header metadata for a hyperspectral image and converts it to and from "key =
 * value" text. FromText and FromFile fill an HDR line by line, reading arrays either through
 * ParseFloatArray or by splitting a single line. ToString and Save write the same keys back
 * through the Append helpers, with unrecognised lines kept in UnknownFields and appended at the
 * end. Clone is a round trip through that text, so a property handled by only one of FromText and
 * ToString is lost in copies. The size properties derive byte counts from DataType, Bands, Samples
 * and Lines, and GetLocation maps pixel coordinates through a nine-element matrix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Hyperspectral.Expections;

namespace Hyperspectral.SpectralFile
{
    /// <summary>
    /// ENVI头文档定义
    /// </summary>
    public class HDR
    {
        /// <summary>
        /// Shared culture-independent format for every number the Append helpers write, so decimals
        /// always use "." whatever the current culture; FromText reads the same values back with
        /// InvariantCulture.
        /// </summary>
        static readonly NumberFormatInfo nfi = new NumberFormatInfo()
        {
            NumberDecimalSeparator = "."
        };
        public string FileType { get; set; } = "ENVI Standard";
        /// <summary>
        /// 图像存储方式,必须 例如BIL
        /// </summary>
        public EnumInterleave Interleave { get; set; } = EnumInterleave.bil;
        public string SensorType { get; set; } = "Unknown";
        /// <summary>
        /// 波长单位
        /// </summary>
        public EnumWavelengthUnits WavelengthUnits { get; set; } = EnumWavelengthUnits.Nanometers;
        /// <summary>
        /// 相机型号
        /// </summary>
        public string FXModel { get; set; } = string.Empty;
        /// <summary>
        /// 序列号
        /// </summary>
        public string SN { get; set; } = string.Empty;
        /// <summary>
        /// 未知字段
        /// </summary>
        public List<string> UnknownFields { get; set; } = new List<string>();
        /// <summary>
        /// 图像帧宽度,必须
        /// </summary>
        public int Samples { get; set; }
        /// <summary>
        /// 图像行数,必须
        /// </summary>
        public int Lines { get; set; }
        /// <summary>
        /// 波段数,必须
        /// </summary>
        public int Bands { get; set; }
        /// <summary>
        /// spe文档中载入的第一帧的偏移行数
        /// </summary>
        public int HeaderOffset { get; set; }
        /// <summary>
        /// 单个像元的位深,必须
        /// </summary>
        public int DataType { get; set; }
        /// <summary>
        /// 单波段扫描行占用字节数
        /// </summary>
        public int SizeOfBand 
        {
            get
            {
                // Maps the DataType code to bytes per value: 0 and 1 give 1, 4 gives 4, and 12 and
                // 14 give 2. Any other code throws DataTypeExpection, which also makes SizeOfLine,
                // Size and GetActualFrameNumber throw.
                switch (DataType)
                {
                    case 0:
                    case 1:
                        return 1;
                    case 4:
                        return 4;
                    case 12:
                    case 14:
                        return 2;
                        default:throw new DataTypeExpection();
                }
            }
        }
        /// <summary>
        /// 单行图的字节数
        /// </summary>
        public int SizeOfLine
        {
            get
            {
                // Bytes for one scan line across all bands; for example DataType 12, Bands 100 and
                // Samples 640 give 2 * 100 * 640 = 128000. This product is computed in int
                // arithmetic.
                return SizeOfBand * Bands * (Samples);
            }
        }
        /// <summary>
        /// 整个图像的总字节数量
        /// </summary>
        public long Size
        {
            get
            {
                // Casting Lines to long makes the multiplication 64-bit, so 128000 bytes per line
                // times 20000 lines = 2,560,000,000 does not wrap past int.MaxValue.
                return SizeOfLine * (long)Lines;
            }
        }
        //int16 类型数据使用的字节顺序，0表示符合x86的顺序，1表示符合非x86系统的顺序
        public int ByteOrder { get; set; }
        /// <summary>
        /// 待显示区域的起点X（列号）
        /// </summary>
        public int XStart { get; set; }
        /// <summary>
        /// 待显示区域的起点Y（行号）
        /// </summary>
        public int YStart { get; set; }
        /// <summary>
        /// default bands = {29,20,13}
        /// </summary>
        public uint[] DefaultBands { get; set; }
        /// <summary>
        /// wave length = {358.679688,361.808105 ... 进行辐射定标和反射定标时的波段
        /// </summary>
        public float[] WaveLength { get; set; }
        /// <summary>
        /// default thresholds = {16874,57634,642}
        /// </summary>
        public float[] DefaultThresholds { get; set; }
        /// <summary>
        /// 减去参考线
        /// </summary>
        public bool? RefAdjust { get; set; }
        /// <summary>
        /// 减去参考线
        /// </summary>
        public EnumRefAdjustMode? RefAdjustMode { get; set; }
        /// <summary>
        /// 镜头校正
        /// </summary>
        public bool? LensAdjust { get; set; }
        /// <summary>
        /// 镜头校正模式
        /// </summary>
        public EnumLensAdjustMode? LensAdjustMode { get; set; }
        /// <summary>
        /// spe地面飞行高度
        /// </summary>
        public float? FlightHeight { get; set; }
        /// <summary>
        /// spe空间合并系数
        /// </summary>
        public uint? SpaceBinning { get; set; }
        /// <summary>
        /// spe波段合并系数
        /// </summary>
        public uint? SpectrumBinning { get; set; }
        public uint? BinningMode { get; set; }
        public float? FocalLength { get; set; }
        public EnumMeasureMethod? GrabMethod { get; set; }
        public float? PixelSize { get; set; }
        public float? ExposureTime { get; set; }
        public float? Gain { get; set; }
        /// <summary>
        /// 是否做定标
        /// </summary>
        public bool? IrradianceCalibration { get; set; }
        /// <summary>
        /// 校正后获取的坐标点
        /// </summary>
        public double[] GeoPoints { get; set; }
        public double[] CPGpsMatrix { get; set; }
        /// <summary>
        /// 是否进行了暗电流处理
        /// </summary>
        public bool? DeductingDarkCurrent { get; set; }
        //是否重新调整线序
        public bool LineReverse { get; set; }
        //是否重置列顺序
        public bool SampleReverse { get; set; }
        //是否重置波段顺序
        public bool BandReverse { get; set; }

        public static double[] GetLocation(HDR hdr,double x,double y)
        {
            // Returns null unless exactly nine coefficients are present; ReCalculateGeoPoints
            // relies on this to detect a missing matrix.
            if (hdr.CPGpsMatrix == null || hdr.CPGpsMatrix.Length != 9) return null;
            // Treats the matrix as a row-major 3x3 projective transform: each result is a row
            // dotted with (x, y, 1), divided by the third row dotted with (x, y, 1). With
            // {1,0,0,0,1,0,0,0,1} the result is (x, y), and element 0 comes from the first row.
            return new double[]
            {(hdr.CPGpsMatrix[0] * x + hdr.CPGpsMatrix[1] * y + hdr.CPGpsMatrix[2])/ (hdr.CPGpsMatrix[6] * x + hdr.CPGpsMatrix[7] * y + hdr.CPGpsMatrix[8]),
            (hdr.CPGpsMatrix[3] * x + hdr.CPGpsMatrix[4] * y + hdr.CPGpsMatrix[5]) / (hdr.CPGpsMatrix[6] * x + hdr.CPGpsMatrix[7] * y + hdr.CPGpsMatrix[8])
            };
        }

        public static double[] ReCalculateGeoPoints(HDR hdr, int linesTarget, int samplesTarget)
        {
            // Only the first corner is null-checked, because GetLocation's null result depends
            // only on the matrix and not on the coordinates.
            var i000 = GetLocation(hdr, 0, 0);
            if (i000 == null) return null;
            // Here the line index is passed as x and the sample index as y.
            var i100 = GetLocation(hdr, linesTarget - 1, 0);
            var i110 = GetLocation(hdr, linesTarget - 1, samplesTarget - 1);
            var i001 = GetLocation(hdr, 0, samplesTarget - 1);
            // Builds four groups of (sample, line, location[1], location[0]) for the corners
            // (0,0), (0,last line), (last sample,last line) and (last sample,0). With an identity
            // matrix and 100 lines the second group is 0, 99, 0, 99.
            return new double[]
            {0,0, i000[1],i000[0],
            0,linesTarget-1, i100[1],i100[0],
            samplesTarget-1,linesTarget-1, i110[1],i110[0],
            samplesTarget-1, 0, i001[1],i001[0]
            };

        }

        public HDR Clone()
        {
            // Copies by serializing and re-parsing, so arrays and the UnknownFields list are new
            // instances. Any property missing from ToString or FromText is reset to its default in
            // the copy.
            return HDR.FromText(this.ToString());
        }


        public override string ToString()
        {
            return ToString(this);
        }
        public void Save(string filename)
        {
            Save(filename, this);
        }
        public static HDR FromText(string text)
        {
            // 预处理文本，将多行合并为一行，方便解析跨行的数组
            string processedText = text.Replace("\r\n", " ").Replace("\n", " ");
            // Starts from the property initializers, so a key absent from the text keeps its
            // default, such as FileType "ENVI Standard" or Interleave bil.
            HDR hdr = new HDR();
            // 解析文本，设置HDR属性
            foreach (var line in text.Split(new string[] { "\n", "\n\r" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.TrimEnd('\r')))
            {
                // Lines split on "\n" have any trailing '\r' trimmed. Lines without '=', such as
                // the leading "ENVI" or continuation lines of a multi-line array, are skipped
                // here.
                if (!string.IsNullOrEmpty(line) && line.Contains("="))
                {
                    // Only the text between the first and second '=' becomes the value in kvp[1].
                    // Keys are trimmed and matched case-sensitively.
                    string[] kvp = line.Split('=');
                    if (kvp.Length >= 2)
                    {
                        switch (kvp[0].Trim())
                        {
                            case "description": break;
                            // For numeric scalars, a value that fails to parse leaves the property
                            // unchanged instead of raising an error.
                            case "samples":
                                if (int.TryParse(kvp[1].Trim(), out int samples))
                                    hdr.Samples = samples;
                                break;
                            case "lines":
                                if (int.TryParse(kvp[1].Trim(), out int lines))
                                    hdr.Lines = lines;
                                break;
                            case "bands":
                                if (int.TryParse(kvp[1].Trim(), out int bands))
                                    hdr.Bands = bands;
                                break;
                            case "header offset":
                                if (int.TryParse(kvp[1].Trim(), out int headerOffset))
                                    hdr.HeaderOffset = headerOffset;
                                break;
                            case "file type":
                                hdr.FileType = kvp[1].Trim();
                                break;
                            case "data type":
                                if (int.TryParse(kvp[1].Trim(), out int dataType))
                                    hdr.DataType = dataType;
                                break;
                            case "interleave":
                                if (Enum.TryParse(kvp[1].Trim(), out EnumInterleave interleave))
                                    hdr.Interleave = interleave;
                                break;
                            case "sensor type":
                                hdr.SensorType = kvp[1].Trim();
                                break;
                            case "byte order":
                                if (int.TryParse(kvp[1].Trim(), out int byteOrder))
                                    hdr.ByteOrder = byteOrder;
                                break;
                            case "x start":
                                if (int.TryParse(kvp[1].Trim(), out int xStart))
                                    hdr.XStart = xStart;
                                break;
                            case "y start":
                                if (int.TryParse(kvp[1].Trim(), out int yStart))
                                    hdr.YStart = yStart;
                                break;
                            case "default bands":
                                // Default bands are read only from this line. Braces are stripped
                                // and each comma entry is parsed; entries that fail stay 0, so
                                // "{29,x,13}" gives {29,0,13}.
                                var stringArray = kvp[1].Trim().TrimStart('{').TrimEnd('}').Split(',');
                                hdr.DefaultBands = new uint[stringArray.Length];
                                for (int i = 0; i < stringArray.Length; i++)
                                {
                                    if (uint.TryParse(stringArray[i], out uint band))
                                    {
                                        hdr.DefaultBands[i] = band;
                                    }
                                }
                                break;
                            case "default thresholds":
                                // Thresholds and wavelengths are read from processedText, the
                                // whole header joined into one line, so their brace lists may span
                                // several lines. The first occurrence of the exact key followed by
                                // " = {" is used.
                                hdr.DefaultThresholds = ParseFloatArray(processedText, "default thresholds = {");
                                break;
                            case "wavelength units":
                                // Enum.TryParse here is case-sensitive and matches the enum names
                                // that ToString writes.
                                if (Enum.TryParse(kvp[1].Trim(), out EnumWavelengthUnits units))
                                    hdr.WavelengthUnits = units;
                                break;
                            case "wavelength":
                                hdr.WaveLength = ParseFloatArray(processedText, "wavelength = {");
                                break;
                            case "lens adjust":
                                // bool.TryParse accepts "True" or "False" in any letter case,
                                // which matches what AppendField produces.
                                if (bool.TryParse(kvp[1].Trim(), out bool lensAdjust))
                                    hdr.LensAdjust = lensAdjust;
                                break;
                            case "lens adjust mode":
                                if (Enum.TryParse(kvp[1].Trim(), out EnumLensAdjustMode mod))
                                    hdr.LensAdjustMode = mod;
                                break;
                            case "ref adjust":
                                if (bool.TryParse(kvp[1].Trim(), out bool refadjust))
                                    hdr.RefAdjust = refadjust;    
                                break;
                            case "ref adjust mode":
                                if (Enum.TryParse(kvp[1].Trim(), out EnumRefAdjustMode RefAdjustMode))
                                    hdr.RefAdjustMode = RefAdjustMode;
                                break;
                            case "irradiance calibration":
                                if (bool.TryParse(kvp[1].Trim(), out bool ic))
                                    hdr.IrradianceCalibration = ic;
                                break;
                            case "deducting dark current":
                                if (bool.TryParse(kvp[1].Trim(), out bool ddc))
                                    hdr.DeductingDarkCurrent = ddc;
                                break;
                            case"fx model":
                                hdr.FXModel= kvp[1].Trim();break;
                            case "sn":
                                hdr.SN = kvp[1].Trim();break;
                            case "exposure time":
                                if (float.TryParse(kvp[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float et))
                                hdr.ExposureTime = et;
                                break;
                            case "gain":
                                if (float.TryParse(kvp[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float gain))
                                    hdr.Gain = gain;
                                break;
                            case "geo points":
                                // Geo points and the GPS matrix must sit on this one line.
                                // Unparsable entries become 0, so the array length equals the
                                // entry count that GetLocation's nine-element check sees.
                                var GeoPoints = kvp[1].Trim().Trim(new char[] { '{', '}' }).Split(',');
                                hdr.GeoPoints = new double[GeoPoints.Length];
                                for (int i = 0; i < GeoPoints.Length; i++)
                                {
                                    if (double.TryParse(GeoPoints[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double ds))
                                    {
                                        hdr.GeoPoints[i] = ds;
                                    }
                                    else hdr.GeoPoints[i] = 0;
                                }
                                break;
                            case "cp gps matrix":
                                var cpGpsMatrix = kvp[1].Trim().Trim(new char[] { '{', '}' }).Split(',');
                                hdr.CPGpsMatrix = new double[cpGpsMatrix.Length];
                                for (int i = 0; i < cpGpsMatrix.Length; i++)
                                {
                                    if (double.TryParse(cpGpsMatrix[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double ds))
                                    {
                                        hdr.CPGpsMatrix[i] = ds;
                                    }
                                    else hdr.CPGpsMatrix[i] = 0;
                                }
                                break;
                            case "flight height":
                                if (float.TryParse(kvp[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float fh))
                                    hdr.FlightHeight = fh;
                                break;
                            case "pixel size":
                                if (float.TryParse(kvp[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float ps))
                                    hdr.PixelSize = ps;
                                break;
                            case "focal length":
                                if (float.TryParse(kvp[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float fl))
                                    hdr.FocalLength = fl;
                                break;
                            case "space binning":
                                // NumberStyles.Float also lets a whole value written with a
                                // decimal point or an exponent, such as "2.0", parse into these
                                // unsigned fields.
                                if (uint.TryParse(kvp[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out uint sb))
                                    hdr.SpaceBinning = sb;
                                break;
                            case "spectrum binning":
                                if (uint.TryParse(kvp[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out uint stb))
                                    hdr.SpectrumBinning = stb;
                                break;
                            case "binning mode":
                                if (uint.TryParse(kvp[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out uint bm))
                                    hdr.BinningMode = bm;
                                break;
                            case "line reverse":
                                if (bool.TryParse(kvp[1].Trim(), out bool lr))
                                    hdr.LineReverse = lr;
                                break;
                            case "sample reverse":
                                if (bool.TryParse(kvp[1].Trim(), out bool sr))
                                    hdr.SampleReverse = sr;
                                break;
                            case "band reverse":
                                if (bool.TryParse(kvp[1].Trim(), out bool br))
                                    hdr.BandReverse = br;
                                break;
                            case "grab method":
                                if (Enum.TryParse(kvp[1].Trim(), out EnumMeasureMethod gm))
                                    hdr.GrabMethod = gm;
                                break;
                            default:
                                // An unrecognised key is stored as the whole original line and
                                // written back verbatim by ToString, so extra entries survive a
                                // load and save.
                                hdr.UnknownFields.Add(line);
                                break;
                        };
                    }
                }
            }

            return hdr;
        }
        /// <summary>
        /// Finds searchKey in the joined text and takes everything up to the next '}'. It splits on
        /// commas, dropping empty entries, and parses each trimmed entry with InvariantCulture;
        /// failed entries become 0. It returns null if the key or the closing brace is missing. For
        /// example, "wavelength = {358.5, 361.8 ,}" gives {358.5f, 361.8f}.
        /// </summary>
        private static float[] ParseFloatArray(string hdrContent, string searchKey)
        {
            // 找到开始的索引
            int start = hdrContent.IndexOf(searchKey);
            if (start < 0) return null;
            start += searchKey.Length;

            // 找到结束的索引
            int end = hdrContent.IndexOf('}', start);
            if (end < 0) return null;

            // 提取数组内容并拆分
            string[] arrayContents = hdrContent.Substring(start, end - start)
                .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // 将字符串转换为浮点数
            float[] floatArray = new float[arrayContents.Length];
            for (int i = 0; i < arrayContents.Length; i++)
            {
                if (float.TryParse(arrayContents[i].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float ds))
                {
                    floatArray[i] = ds;
                }
                else floatArray[i] = 0;

            }

            return floatArray;
        }
        private static void SetIntProperty(ref int property, string value)
        {
            if (int.TryParse(value, out int result))
            {
                property = result;
            }
        }
        public static HDR FromFile(string fileName)
        {
            // Existence is checked before the extension. The extension comparison is exact, so a
            // name ending in ".HDR" gets a FormatException.
            if (!File.Exists(fileName))
                throw new FileNotFoundException("文件不存在");
            if (Path.GetExtension(fileName) != ".hdr")
                throw new FormatException("文档格式错误");
            return HDR.FromText(File.ReadAllText(fileName));
        }
        public static string ToString(HDR hdr)
        {
            StringBuilder sb = new StringBuilder();
            // Always writes "ENVI" first and then a fixed description; any description read by
            // FromText is discarded and replaced by this text.
            sb.AppendLine("ENVI");
            sb.AppendLine("description = {File Imported into ENVI.}");
            // Plain scalar properties are always written, even when 0 or false. Nullable ones are
            // written only when set, strings only when non-empty, and arrays only when non-null
            // and non-empty.
            AppendField(sb, "samples", hdr.Samples);
            AppendField(sb, "lines", hdr.Lines);
            AppendField(sb, "bands", hdr.Bands);
            AppendField(sb, "header offset", hdr.HeaderOffset);
            AppendField(sb, "file type", hdr.FileType);
            AppendField(sb, "data type", hdr.DataType);
            AppendField(sb, "interleave", hdr.Interleave);
            AppendField(sb, "sensor type", hdr.SensorType);
            AppendField(sb, "byte order", hdr.ByteOrder);
            AppendField(sb, "x start", hdr.XStart);
            AppendField(sb, "y start", hdr.YStart);
            AppendField(sb, "line reverse", hdr.LineReverse);
            AppendField(sb, "sample reverse", hdr.SampleReverse);
            AppendField(sb, "band reverse", hdr.BandReverse);
            AppendArrayField(sb, "default bands", hdr.DefaultBands);
            AppendArrayField(sb, "default thresholds", hdr.DefaultThresholds);
            AppendField(sb, "wavelength units", hdr.WavelengthUnits);
            AppendArrayField(sb, "wavelength", hdr.WaveLength);
            AppendNullableField(sb, "lens adjust", hdr.LensAdjust);
            AppendNullableField(sb, "lens adjust mode", hdr.LensAdjustMode);
            AppendNullableField(sb, "ref adjust", hdr.RefAdjust);
            AppendNullableField(sb, "ref adjust mode", hdr.RefAdjustMode);
            AppendNullableField(sb, "grab method", hdr.GrabMethod);
            AppendNullableField(sb, "flight height", hdr.FlightHeight);
            AppendNullableField(sb, "pixel size", hdr.PixelSize);
            AppendNullableField(sb, "binning mode", hdr.BinningMode);
            AppendNullableField(sb, "space binning", hdr.SpaceBinning);
            AppendNullableField(sb, "spectrum binning", hdr.SpectrumBinning);
            AppendNullableField(sb, "focal length", hdr.FocalLength);
            AppendNonEmptyField(sb, "fx model", hdr.FXModel);
            AppendNonEmptyField(sb, "sn", hdr.SN);
            AppendNullableField(sb, "exposure time", hdr.ExposureTime);
            AppendNullableField(sb, "irradiance calibration", hdr.IrradianceCalibration);
            AppendNullableField(sb, "deducting dark current", hdr.DeductingDarkCurrent);
            AppendNullableField(sb, "gain", hdr.Gain);
            AppendArrayField(sb, "geo points", hdr.GeoPoints);
            AppendArrayField(sb, "cp gps matrix", hdr.CPGpsMatrix);
            // Unknown fields go last, in their original text form.
            foreach (var field in hdr.UnknownFields)
            {
                sb.AppendLine(field);
            }

            return sb.ToString();
        }

        /// <summary>
        /// 将hdr中的属性添加至StringBuilder用于构造hdr文件的文本内容
        /// </summary>
        private static void AppendField(StringBuilder sb, string key, object value)
        {
            // Formats through nfi, so a float such as 1.5 is written "1.5" in any culture. Bools
            // and enums come out as their names, which FromText's TryParse calls accept.
            string formattedValue = string.Format(nfi, "{0}", value);
            sb.AppendLine($"{key} = {formattedValue}");
        }
        private static void AppendNullableField<T>(StringBuilder sb, string key, T? value) where T : struct
        {
            if (value.HasValue)
            {
                string formattedValue = string.Format(nfi, "{0}", value.Value);
                sb.AppendLine($"{key} = {formattedValue}");
            }
        }

        private static void AppendNonEmptyField(StringBuilder sb, string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                sb.AppendLine($"{key} = {value}");
            }

        }
        private static void AppendArrayField<T>(StringBuilder sb, string key, T[] array)
        {
            if (array != null && array.Length > 0)
            {
                nfi.NumberDecimalSeparator = ".";
                // Produces a single-line list such as "wavelength = {358.5,361.8}", the brace form
                // that FromText's array parsers read.
                string[] formattedArray = Array.ConvertAll(array, x => string.Format(nfi, "{0}", x));
                sb.AppendLine($"{key} = {{" + string.Join(",", formattedArray) + "}");
            }
        }

        public static void Save(string fileName, HDR hdr)
        {
            try
            {
                // Writes UTF-8 without a byte-order mark, so the file begins with the bytes
                // "ENVI"; an existing file is overwritten.
                using (StreamWriter sw = new StreamWriter(fileName, false, new UTF8Encoding(false)))
                {
                    sw.Write(hdr.ToString());
                }
            }
            catch (Exception ex)
            {
                // Reports the error on standard error, then rethrows it with its original stack so
                // callers still see the failure.
                Console.Error.WriteLine($"保存文件时发生错误: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// 计算里面包含的实际帧数
        /// </summary>
        /// <param name="speSize">spe文件的大小</param>
        public int GetActualFrameNumber(long speSize)
        {
            // Integer division drops a trailing partial frame: 1,000,000 bytes at 128000 bytes per
            // line gives 7. A SizeOfLine of 0 throws DivideByZeroException, and an unsupported
            // DataType throws from SizeOfBand.
            return (int)(speSize / SizeOfLine);
        }
    }
}
