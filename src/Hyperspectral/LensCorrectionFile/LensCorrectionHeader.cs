/*
 * Holds the fields of a lens correction file header and converts them to and from a
 * LensProtocolHeader made of numbered declarations. The mapped-file constructor looks up
 * declarations 0 to 21 and decodes each one into an integer, float, boolean, UTF-8 string, enum
 * name or float array. Save checks a few required fields, encodes the same properties under the
 * same numbers and writes the result with LensProtocolHeader.Write. Declarations 16 to 21 may be
 * missing when reading, and Offset records the Size of the parsed header.
 */
using Hyperspectral.ReflCharFile;
using static Hyperspectral.ReflCharFile.LensCorrectionProtocol;
using Hyperspectral.SpectralFile;
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace Hyperspectral.LensCorrectionFile
{
    public class LensCorrectionHeader
    {

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="mappedFile"> 镜头文件</param>
        public LensCorrectionHeader(MemoryMappedFile mappedFile)
        {
            // Each property below comes from the declaration whose number is passed to
            // GetFunctionDeclaration. These numbers must stay identical to the ones Save assigns
            // to the same properties, or saved files will read back into the wrong fields.
            var protocolData = LensProtocolHeader.Read(mappedFile);

            var versionCode = protocolData.GetFunctionDeclaration(0);
            // Integer fields are decoded from the first four bytes of the value in the machine's
            // byte order. This matches BitConverter.GetBytes in Save on the same byte order.
            this.VersionCode = BitConverter.ToInt32(versionCode.Value, 0);

            var lines = protocolData.GetFunctionDeclaration(1);
            this.Lines = BitConverter.ToInt32(lines.Value, 0);

            var samplesBinning = protocolData.GetFunctionDeclaration(2);
            this.SamplesBinning = BitConverter.ToInt32(samplesBinning.Value, 0);

            var samples = protocolData.GetFunctionDeclaration(3);
            this.Samples = BitConverter.ToInt32(samples.Value, 0);

            var bandsBinning = protocolData.GetFunctionDeclaration(4);
            this.BandsBinning = BitConverter.ToInt32(bandsBinning.Value, 0);

            var bands = protocolData.GetFunctionDeclaration(5);
            this.Bands = BitConverter.ToInt32(bands.Value, 0);

            var sensorSn = protocolData.GetFunctionDeclaration(6);
            // Text fields are decoded as UTF-8 from the whole value array, which matches
            // Encoding.UTF8.GetBytes in Save.
            this.SensorSn = Encoding.UTF8.GetString(sensorSn.Value);

            var lensModel = protocolData.GetFunctionDeclaration(7);
            this.LensModel = Encoding.UTF8.GetString(lensModel.Value);

            var aperture = protocolData.GetFunctionDeclaration(8);
            this.Aperture = BitConverter.ToSingle(aperture.Value, 0);
            var focalLength = protocolData.GetFunctionDeclaration(9);
            this.FocalLength = BitConverter.ToSingle(focalLength.Value, 0);

            var description = protocolData.GetFunctionDeclaration(10);
            this.Description = Encoding.UTF8.GetString(description.Value);

            var caliberStart = protocolData.GetFunctionDeclaration(11);
            this.CaliberStart = BitConverter.ToSingle(caliberStart.Value, 0);

            var caliberEnd = protocolData.GetFunctionDeclaration(12);
            this.CaliberEnd = BitConverter.ToSingle(caliberEnd.Value, 0);

            var saveType = protocolData.GetFunctionDeclaration(13);
            string interleaveStr = Encoding.UTF8.GetString(saveType.Value);
            // Enum.Parse matches the stored text against member names, case-sensitively, and
            // throws ArgumentException for unknown text. Save writes SaveType.ToString(), so a
            // header it produced parses back; for example, the text bil becomes
            // EnumInterleave.bil.
            this.SaveType = (EnumInterleave)Enum.Parse(typeof(EnumInterleave), interleaveStr);

            var type = protocolData.GetFunctionDeclaration(14);
            string typeStr = Encoding.UTF8.GetString(type.Value);
            // The correction kind is decoded by name in the same way: Line maps to 0 and Surface
            // to 1.
            this.Type = (CorrectionType)Enum.Parse(typeof(CorrectionType), typeStr);
            var md5 = protocolData.GetFunctionDeclaration(15);
            MD5 = Encoding.UTF8.GetString(md5.Value);

            // For this declaration and those up to 21, a null lookup leaves the property at its
            // initializer or default. WaveLength then stays null, InstrumentSN and DisplayModel
            // stay empty, and the reverse flags stay false.
            var waveLength = protocolData.GetFunctionDeclaration(16);
            if (waveLength != null)
            {
                // Length is taken as a byte count at four bytes per float. For example, a 16-byte
                // value gives four wavelengths read at offsets 0, 4, 8 and 12, and any leftover
                // bytes past a multiple of four are ignored.
                this.WaveLength = new float[waveLength.Length / 4];
                for (int i = 0; i < this.WaveLength.Length; i++)
                {
                    this.WaveLength[i] = BitConverter.ToSingle(waveLength.Value, i * 4);
                }

            }

            var instrumentSN = protocolData.GetFunctionDeclaration(17);
            if (instrumentSN != null)
            {
                this.InstrumentSN = Encoding.UTF8.GetString(instrumentSN.Value);
            }
            var displayModel = protocolData.GetFunctionDeclaration(18);
            if (displayModel != null)
            {
                this.DisplayModel = Encoding.UTF8.GetString(displayModel.Value);
            }

            var lineReverse = protocolData.GetFunctionDeclaration(19);
            if (lineReverse != null)
            {
                // BitConverter.ToBoolean reads one byte and returns true for any non-zero value.
                // Save writes each flag as a single byte, 1 or 0.
                this.LineReverse = BitConverter.ToBoolean(lineReverse.Value, 0);
            }
            var sampleReverse = protocolData.GetFunctionDeclaration(20);
            if (sampleReverse != null)
            {
                this.SampleReverse = BitConverter.ToBoolean(sampleReverse.Value, 0);
            }
            var bandReverse = protocolData.GetFunctionDeclaration(21);
            if (bandReverse != null)
            {
                this.BandReverse = BitConverter.ToBoolean(bandReverse.Value, 0);
            }

            // Only this constructor can set Offset, because its setter is private. An object built
            // with the parameterless constructor keeps Offset at 0.
            Offset = protocolData.Size;
        }
        /// <summary>
        /// Creates a header with only the property defaults, to be filled in and passed to Save.
        /// </summary>
        public LensCorrectionHeader()
        {
        }
        /// <summary>
        /// 保存文件
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public void Save(string filename)
        {
            // Only SensorSn, InstrumentSN, MD5 and WaveLength are checked, and of these only
            // InstrumentSN is also rejected when empty. LensModel, Description and DisplayModel
            // depend on their empty-string defaults, because Encoding.UTF8.GetBytes throws on
            // null.
            if (SensorSn == null)
            {
                throw new ArgumentNullException("CameraSN is null");
            }

            if (string.IsNullOrEmpty(InstrumentSN))
            {
                throw new ArgumentNullException("InstrumentSN is null");
            }

            if (MD5 == null)
            {
                throw new ArgumentNullException("MD5 is null");
            }

            if (WaveLength == null)
            {
                throw new ArgumentNullException("WaveLength is null");
            }

            // Declarations are added in number order from 0 to 21, each holding its value's byte
            // length and bytes, and they mirror the reading constructor field for field.
            List<LensFunctionDeclaration> functions = new List<LensFunctionDeclaration>();

            byte[] value = BitConverter.GetBytes(this.VersionCode);
            functions.Add(new LensFunctionDeclaration(0, value.Length, value));

            value = BitConverter.GetBytes(this.Lines);
            functions.Add(new LensFunctionDeclaration(1, value.Length, value));

            value = BitConverter.GetBytes(this.SamplesBinning);
            functions.Add(new LensFunctionDeclaration(2, value.Length, value));

            value = BitConverter.GetBytes(this.Samples);
            functions.Add(new LensFunctionDeclaration(3, value.Length, value));

            value = BitConverter.GetBytes(this.BandsBinning);
            functions.Add(new LensFunctionDeclaration(4, value.Length, value));

            value = BitConverter.GetBytes(this.Bands);
            functions.Add(new LensFunctionDeclaration(5, value.Length, value));

            value = Encoding.UTF8.GetBytes(this.SensorSn);
            functions.Add(new LensFunctionDeclaration(6, value.Length, value));

            value = Encoding.UTF8.GetBytes(this.LensModel);
            functions.Add(new LensFunctionDeclaration(7, value.Length, value));

            value = BitConverter.GetBytes(this.Aperture);
            functions.Add(new LensFunctionDeclaration(8, value.Length, value));

            value = BitConverter.GetBytes(this.FocalLength);
            functions.Add(new LensFunctionDeclaration(9, value.Length, value));

            value = Encoding.UTF8.GetBytes(this.Description);
            functions.Add(new LensFunctionDeclaration(10, value.Length, value));

            value = BitConverter.GetBytes(this.CaliberStart);
            functions.Add(new LensFunctionDeclaration(11, value.Length, value));

            value = BitConverter.GetBytes(this.CaliberEnd);
            functions.Add(new LensFunctionDeclaration(12, value.Length, value));

            // Enums are written by member name rather than by numeric value, so the constructor
            // can read them back with Enum.Parse.
            value = Encoding.UTF8.GetBytes(this.SaveType.ToString());
            functions.Add(new LensFunctionDeclaration(13, value.Length, value));

            value = Encoding.UTF8.GetBytes(this.Type.ToString());
            functions.Add(new LensFunctionDeclaration(14, value.Length, value));

            value = Encoding.UTF8.GetBytes(this.MD5);
            functions.Add(new LensFunctionDeclaration(15, value.Length, value));

            // Buffer.BlockCopy copies the raw float bytes in machine order, four per wavelength.
            // This gives the layout the constructor reads back with BitConverter.ToSingle.
            value = new byte[this.WaveLength.Length * 4];
            Buffer.BlockCopy(this.WaveLength, 0, value, 0, value.Length);
            functions.Add(new LensFunctionDeclaration(16, value.Length, value));

            value = Encoding.UTF8.GetBytes(this.InstrumentSN);
            functions.Add(new LensFunctionDeclaration(17, value.Length, value));

            value = Encoding.UTF8.GetBytes(this.DisplayModel);
            functions.Add(new LensFunctionDeclaration(18, value.Length, value));

            value = BitConverter.GetBytes(this.LineReverse);
            functions.Add(new LensFunctionDeclaration(19, value.Length, value));

            value = BitConverter.GetBytes(this.SampleReverse);
            functions.Add(new LensFunctionDeclaration(20, value.Length, value));

            value = BitConverter.GetBytes(this.BandReverse);
            functions.Add(new LensFunctionDeclaration(21, value.Length, value));

            // The count passed is 22, the number of declarations built above.
            LensProtocolHeader protocol = new LensProtocolHeader(1, (ushort)functions.Count, functions);

            LensProtocolHeader.Write(filename, protocol);
        }

        /// <summary>
        /// The file stores this enum by member name, so renaming a member stops files saved under
        /// the old name from parsing.
        /// </summary>
        public enum CorrectionType : int
        {
            Line = 0,
            Surface
        }
        /// <summary>
        /// Defaults to 1 and round-trips as declaration 0.
        /// </summary>
        public int VersionCode { get; set; } = 1;
        public int Lines { get; set; }
        public int Samples { get; set; }
        public int Bands { get; set; }
        
        /// <summary>
        /// The binning factors default to 1 for headers built with the parameterless constructor.
        /// </summary>
        public int SamplesBinning { get; set; } = 1;
        public int BandsBinning { get; set; } = 1;

        public bool LineReverse { get; set; }

        public bool SampleReverse { get; set; }

        public bool BandReverse { get; set; }

        /// <summary>
        /// Band wavelengths as floats. Save rejects null, and the reading constructor leaves this
        /// null when declaration 16 is absent.
        /// </summary>
        public float[] WaveLength { get; set; }
        public float Aperture { get; set; }

        public float FocalLength { get; set; }

        public float CaliberStart { get; set; }

        public float CaliberEnd { get; set; }

        public CorrectionType Type { get; set; }

        /// <summary>
        /// Defaults to bil and is saved and parsed by its member name.
        /// </summary>
        public EnumInterleave SaveType { get; set; } = EnumInterleave.bil;
        public string MD5 { get; set; }

        public string DisplayModel { get; set; } = "";

        public string InstrumentSN { get; set; } = "";


        public string SensorSn { get; set; } = "";

        public string LensModel { get; set; } = "";

        public string Description { get; set; } = "";

        public long Offset { get; private set; }
    }
}
