/*
 * Reads and writes the header of a reflectance correction file as a list of typed records. The
 * file starts with a 4-byte protocol version and a 4-byte record count. Each record then holds a
 * 2-byte type, an 8-byte length and that many value bytes. CorrectionHeader maps each field to a
 * fixed type number from 0 to 17: its mapped-file constructor parses the records through
 * ProtocolHeader.Read and decodes them, and Save encodes the fields back into records and writes
 * them through ProtocolHeader.Write.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace Hyperspectral.ReflCharFile
{
    /// <summary>
    /// Field values of one correction file, either built empty and filled for writing or decoded
    /// from a mapped file.
    /// </summary>
    public class CorrectionHeader
    {
        #region +变量

        #region -基础描述
        #region -版本号
        /// <summary>
        /// Travels as record 0. The default of 1 survives only in headers built with the
        /// parameterless constructor.
        /// </summary>
        public int VersionCode { get; set; } = 1;
        #endregion

        #region -图像行数
        public int Lines { get; set; }
        #endregion

        #region -图像列数
        public int Samples { get; set; }
        #endregion

        #region -波段数
        public int Bands { get; set; }
        #endregion

        #region -采集抽样
        /// <summary>
        /// 默认为1
        /// </summary>
        public int SamplesBinning { get; set; } = 1;
        #endregion

        #region -采集波段抽样
        /// <summary>
        /// 默认为1
        /// </summary>
        public int BandsBinning { get; set; } = 1;
        #endregion

        #region -偏移行
        /// <summary>
        /// 协议内容的大小
        /// </summary>
        public long Offset { get; private set; }
        #endregion

        #region -相机序列号
        public string CameraSN { get; set; }
        #endregion

        #region -存储方式
        /// <summary>
        /// 默认存储方式为Bil
        /// </summary>
        public SpectralFile.EnumInterleave SaveType { get; set; } = SpectralFile.EnumInterleave.bil;
        #endregion

        #region -创建时间
        /// <summary>
        /// Defaults to the construction time, so a file without record 16 reports when it was
        /// loaded.
        /// </summary>
        private DateTime _createTime = DateTime.Now;
        public DateTime CreateTime
        {
            get
            {
                return _createTime;
            }
            set
            {
                _createTime = value;
            }
        }
        #endregion

        #endregion

        #region -校正描述

        /// <summary>
        /// Member names are written as UTF-8 text in record 8 and parsed back by name, so renaming
        /// a member makes previously saved files unreadable.
        /// </summary>
        public enum CorrectionDataType
        {
            /// <summary>
            /// 黑场校正
            /// </summary>
            BlackCorrection,
            /// <summary>
            /// 白场校正
            /// </summary>
            WhiteCorrection
        }
        /// <summary>
        /// Member names, Suface included, are the exact strings stored in record 9 and matched by
        /// Enum.Parse on read.
        /// </summary>
        public enum CorrectionType
        {
            /// <summary>
            /// 点校正
            /// </summary>
            Point,
            /// <summary>
            /// 线校正
            /// </summary>
            Line,
            /// <summary>
            /// 面校正
            /// </summary>
            Suface
        }
        
        #region -数据类型

        public CorrectionDataType DataType { get; set; }

        #endregion

        #region -校正类型
        public CorrectionType Type { get; set; }
        #endregion

        #region -曝光时间
        public float ExposureTime { get; set; }
        #endregion

        #region -增益
        public float Gain { get; set; }
        #endregion

        #region -帧率
        public float FrameRate { get; set; }
        #endregion

        #region -波长
        public float[] WaveLength { get; set; }
        #endregion

        #region -反射系数
        private float[] reflexCoefficient { get; set; }
        public float[] ReflexCoefficient
        {
            get
            {
                return reflexCoefficient;
            }
            set
            {
                // Values above 2 are treated as percentages and divided by 100, so 85 becomes 0.85
                // while 0.9 and 1.5 stay as they are. A null or empty value is ignored and the
                // previous coefficients remain. The input is copied, so later changes to the
                // caller's array do not reach the header.
                if (value!=null && value.Length>0)
                {
                    reflexCoefficient = new float[value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        reflexCoefficient[i] = value[i] > 2 ? value[i] / 100 : value[i];
                    }
                }
                
            }
        }
        #endregion
        #region -采集模式
        public int BinningMode { get; set; }
        #endregion

        #endregion

        public string MD5 { get; set; }
        #endregion

        #region +构造函数
        /// <summary>
        /// 通过内存映射文件协议头初始化反射率校正文件对象
        /// </summary>
        /// <param name="mappedFile"></param>
        public CorrectionHeader(MemoryMappedFile mappedFile)
        {
            //按照通用原则读取协议头
            CorrectionProtocol.ProtocolHeader protocolHeader = CorrectionProtocol.ProtocolHeader.Read(mappedFile);
            // The header's byte size is 8 plus, for each record, 10 bytes and its value length.
            // The data rows start at this offset.
            this.Offset = protocolHeader.Size;
            using (MemoryMappedViewAccessor mappedView = mappedFile.CreateViewAccessor())
            {
                // Records 0 to 11 are decoded without a null check, so each must be present.
                // Records 12 to 17 are optional and keep their defaults when absent.
                CorrectionProtocol.FunctionDeclaration versionCode = protocolHeader.GetFunctionDeclaration(0);
                // Numbers are decoded with BitConverter's native byte order, the same order Save
                // writes them in.
                this.VersionCode = BitConverter.ToInt32(versionCode.Value, 0);
                CorrectionProtocol.FunctionDeclaration lines = protocolHeader.GetFunctionDeclaration(1);
                this.Lines = BitConverter.ToInt32(lines.Value, 0);
                CorrectionProtocol.FunctionDeclaration samplesBinning = protocolHeader.GetFunctionDeclaration(2);
                this.SamplesBinning = BitConverter.ToInt32(samplesBinning.Value, 0);
                CorrectionProtocol.FunctionDeclaration samples = protocolHeader.GetFunctionDeclaration(3);
                this.Samples = BitConverter.ToInt32(samples.Value, 0);
                CorrectionProtocol.FunctionDeclaration bandsBinning = protocolHeader.GetFunctionDeclaration(4);
                this.BandsBinning = BitConverter.ToInt32(bandsBinning.Value, 0);
                CorrectionProtocol.FunctionDeclaration bands = protocolHeader.GetFunctionDeclaration(5);
                this.Bands = BitConverter.ToInt32(bands.Value, 0);
                CorrectionProtocol.FunctionDeclaration cameraSN = protocolHeader.GetFunctionDeclaration(6);
                this.CameraSN = Encoding.UTF8.GetString(cameraSN.Value);
                CorrectionProtocol.FunctionDeclaration saveType = protocolHeader.GetFunctionDeclaration(7);
                string saveTypeStr = Encoding.UTF8.GetString(saveType.Value);
                // Enum.Parse needs the exact member name, and an unknown string throws.
                this.SaveType = (SpectralFile.EnumInterleave)Enum.Parse(typeof(SpectralFile.EnumInterleave), saveTypeStr);
                CorrectionProtocol.FunctionDeclaration dataType = protocolHeader.GetFunctionDeclaration(8);
                string dataTypeStr = Encoding.UTF8.GetString(dataType.Value);
                this.DataType = (CorrectionDataType)Enum.Parse(typeof(CorrectionDataType), dataTypeStr);
                CorrectionProtocol.FunctionDeclaration correctionType = protocolHeader.GetFunctionDeclaration(9);
                string correctionTypeStr = Encoding.UTF8.GetString(correctionType.Value);
                this.Type = (CorrectionType)Enum.Parse(typeof(CorrectionType), correctionTypeStr);
                CorrectionProtocol.FunctionDeclaration exposureTime = protocolHeader.GetFunctionDeclaration(10);
                this.ExposureTime = BitConverter.ToSingle(exposureTime.Value, 0);
                CorrectionProtocol.FunctionDeclaration gain = protocolHeader.GetFunctionDeclaration(11);
                this.Gain = BitConverter.ToSingle(gain.Value, 0);
                CorrectionProtocol.FunctionDeclaration wl = protocolHeader.GetFunctionDeclaration(12);
                if (wl != null)
                {
                    // Values are packed as consecutive 4-byte floats, so a 40-byte record yields
                    // 10 wavelengths.
                    float[] wls = new float[wl.Length / 4];
                    for (int i = 0; i < wls.Length; i++)
                    {
                        wls[i] = BitConverter.ToSingle(wl.Value, i * 4);
                    }
                    this.WaveLength = wls;
                }
                CorrectionProtocol.FunctionDeclaration reflex = protocolHeader.GetFunctionDeclaration(13);
                if (reflex != null)
                {
                    float[] coefficients =new float[reflex.Length/4];
                    for (int i = 0; i < coefficients.Length; i++)
                    {
                        coefficients[i] = BitConverter.ToSingle(reflex.Value, i * 4);
                    }
                    // Assigned through the property, so percentage-style values above 2 are also
                    // scaled when read.
                    this.ReflexCoefficient = coefficients;
                }
                CorrectionProtocol.FunctionDeclaration mD5 = protocolHeader.GetFunctionDeclaration(14);
                if (mD5 != null)
                {
                    this.MD5 = Encoding.UTF8.GetString(mD5.Value);
                }
                CorrectionProtocol.FunctionDeclaration frameRate = protocolHeader.GetFunctionDeclaration(15);
                if (frameRate != null)
                {
                    this.FrameRate = BitConverter.ToSingle(frameRate.Value, 0);
                }
                CorrectionProtocol.FunctionDeclaration createTime = protocolHeader.GetFunctionDeclaration(16);
                if (createTime!=null)
                {
                    // The time is stored as DateTime ticks, so the value round-trips but its
                    // DateTimeKind does not.
                    this.CreateTime = new DateTime(BitConverter.ToInt64(createTime.Value, 0));
                }
                var binningMode = protocolHeader.GetFunctionDeclaration(17);
                if (binningMode!=null)
                {
                    this.BinningMode = BitConverter.ToInt32(binningMode.Value, 0);
                }
            }
        }
        public CorrectionHeader()
        {
        }
        #endregion

        #region +方法
        /// <summary>
        /// 保存反射率校正文件协议头
        /// </summary>
        /// <param name="filename">filename</param>
        public void Save(string filename)
        {
            // CameraSN and MD5 are required because encoding a null string to UTF-8 throws.
            if (this.CameraSN == null)
            {
                throw new ArgumentNullException("CameraSN is null");
            }
            if (this.MD5 == null)
            {
                throw new ArgumentNullException("MD5 is null");
            }
            // Records are added in type order 0 to 17. Reading looks records up by type, so the
            // order affects only the byte layout.
            List<CorrectionProtocol.FunctionDeclaration> declarations = new List<CorrectionProtocol.FunctionDeclaration>();
            //类型1·int版本号
            byte[] bytes = BitConverter.GetBytes(this.VersionCode);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(0, bytes.Length, bytes));
            //类型2·int图像行数
            bytes = BitConverter.GetBytes(this.Lines);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(1, bytes.Length, bytes));
            //类型3·int采集抽样
            bytes = BitConverter.GetBytes(this.SamplesBinning);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(2, bytes.Length, bytes));
            //类型4·int图像列数(原始图像)
            bytes = BitConverter.GetBytes(this.Samples);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(3, bytes.Length, bytes));
            //类型5·int采集波段抽样
            bytes = BitConverter.GetBytes(this.BandsBinning);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(4, bytes.Length, bytes));
            //类型6·int图像波段数(原始图像)
            bytes = BitConverter.GetBytes(this.Bands);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(5, bytes.Length, bytes));
            //类型7·char[]相机编号
            bytes = Encoding.UTF8.GetBytes(this.CameraSN);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(6, bytes.Length, bytes));
            //类型8·char[]存储方式
            bytes = Encoding.UTF8.GetBytes(this.SaveType.ToString());
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(7, bytes.Length, bytes));
            //类型9·char[]校正数据类型
            bytes = Encoding.UTF8.GetBytes(this.DataType.ToString());
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(8, bytes.Length, bytes));
            //类型10·char[]校正类型
            bytes = Encoding.UTF8.GetBytes(this.Type.ToString());
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(9, bytes.Length, bytes));
            //类型11·float型曝光度
            bytes = BitConverter.GetBytes(this.ExposureTime);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(10, bytes.Length, bytes));
            //类型12·float型增益
            bytes = BitConverter.GetBytes(this.Gain);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(11, bytes.Length, bytes));
            //类型13·float[]图像波长数组
            if (this.WaveLength != null)
            {
                // Each float becomes 4 bytes at i*4, the layout that the constructor decodes.
                bytes = new byte[this.WaveLength.Length * 4];
                //将WaveLength数组转为bytes
                for (int i = 0; i < this.WaveLength.Length; i++)
                {
                    byte[] swapByte = BitConverter.GetBytes(this.WaveLength[i]);
                    for (int j = 0; j < swapByte.Length; j++)
                    {
                        bytes[i * 4 + j] = swapByte[j];
                    }
                }
                declarations.Add(new CorrectionProtocol.FunctionDeclaration(12, bytes.Length, bytes));
            }
            //类型14·float[]图像反射率数组
            if (this.ReflexCoefficient != null)
            {
                bytes = new byte[this.ReflexCoefficient.Length * 4];
                //将ReflexCoefficient数组转为bytes
                for (int i = 0; i < this.ReflexCoefficient.Length; i++)
                {
                    byte[] swapByte = BitConverter.GetBytes(this.ReflexCoefficient[i]);
                    for (int j = 0; j < swapByte.Length; j++)
                    {
                        bytes[i * 4 + j] = swapByte[j];
                    }
                }
                declarations.Add(new CorrectionProtocol.FunctionDeclaration(13, bytes.Length, bytes));
            }
            //类型15·string校正值校验码
            bytes = Encoding.UTF8.GetBytes(this.MD5);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(14, bytes.Length, bytes));
            //类型16·float型帧率
            bytes = BitConverter.GetBytes(this.FrameRate);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(15, bytes.Length, bytes));
            //类型17·long文件创建时间
            bytes = BitConverter.GetBytes(this.CreateTime.Ticks);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(16, bytes.Length, bytes));
            //类型18·int采集模式
            bytes = BitConverter.GetBytes(this.BinningMode);
            declarations.Add(new CorrectionProtocol.FunctionDeclaration(17, bytes.Length, bytes));
            //构建协议头
            CorrectionProtocol.ProtocolHeader header = new CorrectionProtocol.ProtocolHeader(1, (ushort)declarations.Count, declarations);
            // Writes with FileMode.Create, so an existing file is replaced by the header alone;
            // any data must be appended afterwards.
            CorrectionProtocol.ProtocolHeader.Write(filename, header);
        }
        #endregion
    }
    /// <summary>
    /// Pairs a mapped file with its parsed header. The nested types do the parsing and writing.
    /// </summary>
    public class CorrectionProtocol
    {
        public interface IProtocol
        {
            /// <summary>
            /// 序列化
            /// </summary>
            /// <returns></returns>
            List<FunctionDeclaration> Serialize();

            /// <summary>
            /// 反序列化
            /// </summary>
            /// <typeparam name="T"></typeparam>
            /// <param name="functionDeclarations"></param>
            /// <returns></returns>
            T Deserialize<T>(List<FunctionDeclaration> functionDeclarations);
        }

        /// <summary>
        /// In-memory form of the record list. FunctionDeclarationLength is the record count that is
        /// stored at byte 4.
        /// </summary>
        public class ProtocolHeader
        {
            public int VersionCode { get; private set; }
            public int FunctionDeclarationLength { get; private set; }
            public List<FunctionDeclaration> FunctionDeclarations { get; private set; }
            /// <summary>
            /// Sums 4 + 4 bytes, then for each record 2 for the ushort type, 8 for the long length,
            /// and the value bytes. For example, one record with a 4-byte value gives 22.
            /// </summary>
            public long Size
            {
                get
                {
                    long size = BitConverter.GetBytes(VersionCode).Length;
                    size += BitConverter.GetBytes(FunctionDeclarationLength).Length;
                    foreach (var declaration in FunctionDeclarations)
                    {
                        size += BitConverter.GetBytes(declaration.Type).Length;
                        size += BitConverter.GetBytes(declaration.Length).Length;
                        size += declaration.Value.Length;
                    }
                    return size;
                }
            }
            public ProtocolHeader(int versionCode, int functionDeclarationLength, List<FunctionDeclaration> functionDeclarations)
            {
                VersionCode = versionCode;
                FunctionDeclarationLength = functionDeclarationLength;
                FunctionDeclarations = functionDeclarations;
            }
            public FunctionDeclaration GetFunctionDeclaration(ushort type)
            {
                // Returns the first record with that type, or null when none matches.
                return FunctionDeclarations.Find((v) => v.Type == type);
            }
            public static ProtocolHeader Read(MemoryMappedFile mappedFile)
            {
                using (MemoryMappedViewAccessor mappedView = mappedFile.CreateViewAccessor())
                {
                    int versionCode = mappedView.ReadInt32(0);
                    int functionDeclarationLength = mappedView.ReadInt32(4);
                    List<FunctionDeclaration> functionDeclarations = new List<FunctionDeclaration>();
                    long position = 8;
                    // Records are read back to back, each advancing position by 10 plus its
                    // declared length, which also sizes the value array.
                    for (int i = 0; i < functionDeclarationLength; i++)
                    {
                        ushort type = mappedView.ReadUInt16(position);
                        position += 2;
                        long length = mappedView.ReadInt64(position);
                        position += 8;
                        byte[] value = new byte[length];
                        mappedView.ReadArray(position, value, 0, value.Length);
                        functionDeclarations.Add(new FunctionDeclaration(type, length, value));
                        position += length;
                    }
                    return new ProtocolHeader(versionCode, functionDeclarationLength, functionDeclarations);
                }
            }
            /// <summary>
            /// Writes the same layout into a map, whose capacity must hold at least Size bytes.
            /// </summary>
            public static void Write(MemoryMappedFile mappedFile, ProtocolHeader header)
            {
                using (MemoryMappedViewAccessor mappedView = mappedFile.CreateViewAccessor())
                {
                    long position = 0;
                    mappedView.Write(position, header.VersionCode);
                    position += BitConverter.GetBytes(header.VersionCode).Length;

                    mappedView.Write(position, header.FunctionDeclarationLength);
                    position += BitConverter.GetBytes(header.FunctionDeclarationLength).Length;

                    foreach (var declaration in header.FunctionDeclarations)
                    {
                        mappedView.Write(position, declaration.Type);
                        position += BitConverter.GetBytes(declaration.Type).Length;

                        mappedView.Write(position, declaration.Length);
                        position += BitConverter.GetBytes(declaration.Length).Length;

                        mappedView.WriteArray(position, declaration.Value, 0, declaration.Value.Length);
                        position += declaration.Value.Length;
                    }
                }
            }
            /// <summary>
            /// File counterpart of the map writer. FileMode.Create truncates any existing file
            /// before the header is written.
            /// </summary>
            public static void Write(string fileName, ProtocolHeader header)
            {
                using (System.IO.FileStream fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                {
                    byte[] bytes = BitConverter.GetBytes(header.VersionCode);
                    fileStream.Write(bytes, 0, bytes.Length);
                    bytes = BitConverter.GetBytes(header.FunctionDeclarationLength);
                    fileStream.Write(bytes, 0, bytes.Length);
                    foreach (var fd in header.FunctionDeclarations)
                    {
                        bytes = BitConverter.GetBytes(fd.Type);
                        fileStream.Write(bytes, 0, bytes.Length);
                        bytes = BitConverter.GetBytes(fd.Length);
                        fileStream.Write(bytes, 0, bytes.Length);
                        fileStream.Write(fd.Value, 0, fd.Value.Length);
                    }

                }
            }
        }
        /// <summary>
        /// One record: Type identifies the field, Length is the byte count written before the
        /// value, and Value holds the raw bytes.
        /// </summary>
        public class FunctionDeclaration
        {
            public ushort Type { get; private set; }
            public long Length { get; private set; }
            public byte[] Value { get; private set; }
            public FunctionDeclaration(ushort type, long length, byte[] value)
            {
                Type = type;
                Length = length;
                Value = value;
            }
        }

        public MemoryMappedFile Raw { get; private set; }
        public ProtocolHeader Header { get; private set; }
        /// <summary>
        /// The header is parsed as soon as the object is created. The map is kept in Raw and is not
        /// disposed here.
        /// </summary>
        public CorrectionProtocol(MemoryMappedFile mappedFile)
        {
            Raw = mappedFile;
            Header = ProtocolHeader.Read(Raw);
        }
    }
}
