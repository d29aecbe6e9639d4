/*
 * Holds a device's wavelength-fit description and its coefficient blocks, and converts them to and
 * from a "key = value" text that is encrypted with EncryptTool. ToString builds the plain text and
 * returns it encrypted; Save writes that string as UTF-8 without a BOM. FromFile decrypts with the
 * same key and hands the text to FromText. FromText parses line by line, where each
 * "coefficient.samples" key starts a new Coefficient and the following coefficient keys fill it
 * in.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.IO;
using Hyperspectral.Tools;
using Newtonsoft.Json;

namespace Hyperspectral.ZenratorFile
{
    /// <summary>
    /// Pairs a pixel position with the wavelength values for that position.
    /// </summary>
    class SampleWavelengths
    {
        public SampleWavelengths(double sample ,float[] waveLengths)
        {
            Sample = sample;
            WaveLengths = waveLengths;
        }

        /// <summary>
        /// 像素位置
        /// </summary>
        public double Sample { get; set; }

        /// <summary>
        /// 像素位置的波长值
        /// </summary>
        public float[] WaveLengths { get; set; }
    }

    /// <summary>
    /// One coefficient block; Values is filled from a comma-separated list and may be null when the
    /// text had no values line.
    /// </summary>
    public class Coefficient
    {
        public int Samples { get; set; }
        public int SampleBinning { get; set; }
        public int Bands { get; set; }
        public int BandBinning { get; set; }
        public int Index { get; set; }

        public List<Single> Values { get; set; }
        public bool IsStandard { get; set; }
    }

    /// <summary>
    /// sifcc格式解码
    /// </summary>
    public class BrireToZenrator
    {
        public int Version { get; set; } = 1;        // 非必须
        public string DisplayModel { get; set; }    // 非必须
        public int DeviceCode { get; set; }         // 非必须
        public string InternalSN { get; set; }      // 非必须
        public string InstrumentSN { get; set; }    // 非必须
        public string SensorSN { get; set; }        // 非必须
        /// <summary>
        /// Parsed case-insensitively from its enum name; when parsing fails it keeps its default
        /// value.
        /// </summary>
        public WavelengthFitType WavelengthFitType { get; set; }

        // 非必须，可能为空
        public List<Coefficient> Coefficients = new List<Coefficient>();

        /// <summary>
        /// 从文本中加载
        /// </summary>
        /// <param name="text"></param>
        /// <exception cref="FormatException"></exception>
        /// <returns></returns>
        public static BrireToZenrator FromText(string text)
        {
            // Keys are trimmed and lower-cased, so "Device Code = 7" and "device code=7" set the
            // same field.
            BrireToZenrator zenrator = new BrireToZenrator();
            // Splitting on '\n' alone leaves a trailing '\r' on each line, which Trim later strips
            // from the parsed key and value.
            string[] lines = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Coefficient coefficient = null;
            foreach (var line in lines)
            {
                // Lines with no '=' are skipped, including the leading "BrireTo" line that
                // ToString writes.
                if (string.IsNullOrEmpty(line) || !line.Contains("="))
                    continue;
                var info = line.Split('=');
                if (info.Length < 2)
                    continue;
                string title = info[0].Trim().ToLower();
                // Only the text between the first and second '=' becomes the value.
                string content = info[1].Trim();
                // Unknown keys such as "description" fall through, and values that fail to parse
                // leave the field at its current value.
                switch (title)
                {
                    case "version":
                        if (int.TryParse(content, out var version))
                            zenrator.Version = version;
                        break;
                    case "device code":
                        if (int.TryParse(content, out var deviceCode))
                            zenrator.DeviceCode = deviceCode;
                        break;
                    case "display model":
                        zenrator.DisplayModel = content;
                        break;
                    case "internal sn":
                        zenrator.InternalSN = content;
                        break;
                    case "instrument sn":
                        zenrator.InstrumentSN = content;
                        break;
                    case "sensor sn":
                        zenrator.SensorSN = content;
                        break;
                    case "wavelength fit type":
                        if (Enum.TryParse(content, true, out WavelengthFitType type))
                            zenrator.WavelengthFitType = type;
                        break;
                    case "coefficient.samples":
                        if (int.TryParse(content, out var samples))
                        {
                            // A block is created only when its sample count parses; later
                            // coefficient keys always apply to the most recent block, and keys
                            // before any block are ignored.
                            coefficient = new Coefficient() { Samples = samples };
                            zenrator.Coefficients.Add(coefficient);
                        }
                        break;
                    case "coefficient.samplebinning":
                        if (coefficient != null && int.TryParse(content, out var sampleBinning))
                            coefficient.SampleBinning = sampleBinning;
                        break;
                    case "coefficient.bands":
                        if (coefficient != null && int.TryParse(content, out var bands))
                            coefficient.Bands = bands;
                        break;
                    case "coefficient.bandbinning":
                        if (coefficient != null && int.TryParse(content, out var bandBinning))
                            coefficient.BandBinning = bandBinning;
                        break;
                    case "coefficient.index":
                        if (coefficient != null && int.TryParse(content, out var index))
                            coefficient.Index = index;
                        break;
                    case "coefficient.isstandard":
                        if (coefficient != null && bool.TryParse(content, out var isStandard))
                            coefficient.IsStandard = isStandard;
                        break;
                    case "coefficient.values":
                        if (coefficient != null)
                        {
                            // Numbers are parsed with the invariant culture to match ToString;
                            // unparseable entries are dropped, e.g. "1.5,x,2" gives [1.5, 2].
                            var values = content.Split(',');
                            coefficient.Values = new List<float>();
                            for (int i = 0; i < values.Length; i++)
                            {
                                if (Single.TryParse(values[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value))
                                    coefficient.Values.Add(value);
                            }
                        }
                        break;
                }
            }
            return zenrator;
        }

        /// <summary>
        /// 从文件中加载
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        /// <exception cref="FileNotFoundException"></exception>   
        /// <exception cref="FormatException"></exception>
        public static BrireToZenrator FromFile(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("文件不存在");
            // The extension comparison is exact and case-sensitive.
            if (Path.GetExtension(fileName) != ".briretosifcc")
                throw new FormatException("文档格式错误");
            // The file text is decrypted whole before parsing, with the same key ToString encrypts
            // with.
            return FromText(EncryptTool.Decrypt(File.ReadAllText(fileName), "ZENRATOR_ENCRYPTION_KEY_PLACEHOLDER"));
            
        }

        public static void Save(string fileName, BrireToZenrator zenrator)
        {
            try
            {
                // The extension is appended when missing, so "cal" is saved as "cal.briretosifcc".
                if (Path.GetExtension(fileName) != ".briretosifcc")
                    fileName += ".briretosifcc";
                using (var writer = new StreamWriter(fileName, false, new UTF8Encoding(false)))
                {
                    // ToString already returns encrypted text, so it is written as is.
                    writer.Write(zenrator.ToString());
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Returns the encrypted text, not the readable key-value lines; FromFile reverses this.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("BrireTo");
            stringBuilder.AppendLine("description = File Imported into BrireTo.");
            stringBuilder.AppendLine($"version = {Version}");
            stringBuilder.AppendLine($"device code = {DeviceCode}");
            stringBuilder.AppendLine("display model = " + DisplayModel);
            stringBuilder.AppendLine("internal sn = " + InternalSN);
            stringBuilder.AppendLine("instrument sn = " + InstrumentSN);
            stringBuilder.AppendLine("sensor sn = " + SensorSN);
            stringBuilder.AppendLine($"wavelength fit type = {WavelengthFitType}");
            // The samples line comes first in each block because FromText starts a new Coefficient
            // on that key.
            if (Coefficients != null && Coefficients.Count > 0)
            {
                foreach (var coefficient in Coefficients)
                {
                    stringBuilder.AppendLine($"coefficient.samples = {coefficient.Samples}");
                    stringBuilder.AppendLine($"coefficient.samplebinning = {coefficient.SampleBinning}");
                    stringBuilder.AppendLine($"coefficient.bands = {coefficient.Bands}");
                    stringBuilder.AppendLine($"coefficient.bandbinning = {coefficient.BandBinning}");
                    stringBuilder.AppendLine($"coefficient.index = {coefficient.Index}");
                    stringBuilder.AppendLine($"coefficient.isstandard = {coefficient.IsStandard}");
                    // The values line is left out for an empty or null list, so such a block reads
                    // back with Values null.
                    if (coefficient.Values != null && coefficient.Values.Count > 0)
                    {
                        var values = string.Join(",", coefficient.Values.ConvertAll(v => v.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                        stringBuilder.AppendLine("coefficient.values = " + values);
                    }
                }
            }
            return EncryptTool.Encrypt(stringBuilder.ToString(),"ZENRATOR_ENCRYPTION_KEY_PLACEHOLDER");
        }
    }
}
