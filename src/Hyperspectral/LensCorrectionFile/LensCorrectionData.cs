/*
 * Stores lens correction data as rows of 32-bit floats in a memory-mapped region, and moves it
 * between that region, the caller and a saved file. A file opened from disk is read-only, and its
 * rows start after the header's Offset bytes. The header-only constructors map a fresh writable
 * region with no header, so its rows start at 0. Line correction keeps one row at index 0, while
 * surface correction keeps Lines face rows plus one extra row at index Lines. Writers fill rows
 * through SetLineData and SetFaceData, which set _savedTags; CreateVerificationCode then hashes
 * the rows into Header.MD5, and Save writes the header and the rows to disk.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Hyperspectral.Tools;
using System.Linq;

namespace Hyperspectral.LensCorrectionFile
{
    /// <summary>
    /// 镜头校正数据协议
    /// 
    /// 协议头:
    /// [4 bytes] => 版本号
    /// [4 bytes] => 函数数量
    /// 
    /// 函数:
    /// [2 bytes] => 函数类型
    /// [8 bytes] => 函数值长度
    /// [N  bytes] => 函数声明
    /// 
    /// 数据:
    /// [L bytes] => 数据，L为行字节数，采用32位float存储
    /// </summary>
    public class LensCorrectionData:IDisposable
    {
        #region +变量
        /// <summary>
        /// 扩展名
        /// </summary>
        public const string FILE_EXTENSION = ".briretolens";

        /// <summary>
        /// Layout that every row address here is computed from. The header-only constructors assign
        /// it before reading Lines so that the map can be sized from it.
        /// </summary>
        public readonly LensCorrectionHeader Header;

        #endregion

        #region +属性
        /// <summary>
        /// 行数(对于面阵相机为采数数据的高值，对于线阵相机为采数次数)
        /// </summary>
        public int Lines
        {
            get
            {
                return Header.Lines;
            }
        }
        /// <summary>
        /// 列数(对于面阵相机为采数数据的宽值，对于线阵相机为固定值)
        /// </summary>
        public int Samples
        {
            get
            {
                return this.Header.Samples;
            }
        }
        /// <summary>
        /// 波段数
        /// </summary>
        public int Bands
        {
            get
            {
                return this.Header.Bands;
            }
        }
        /// <summary>
        /// 偏移行
        /// </summary>
        public long Offset
        {
            get
            {
                return this.Header.Offset;
            }
        }
        /// <summary>
        /// 行字节数
        /// </summary>
        public int SizeOfLine
        {
            get
            {
                // Each row holds every band for every sample as 4-byte floats. For example,
                // Samples 640 and Bands 200 give 640*200*4 = 512000 bytes per row.
                return Samples * Bands * 4;
            }
        }
        #endregion

        #region +构造器
        public LensCorrectionData(string fileName)
        {
            // The extension test is case-sensitive and runs before anything is mapped, so a wrong
            // name throws without opening the file.
            if (!fileName.EndsWith(FILE_EXTENSION))
            {
                throw new ArgumentException("Please check file extension");
            }
            // FileMode.Open requires the file to exist. The map covers the whole file, header
            // included, which is why every read adds Offset in read-only mode.
            _raw = MemoryMappedFile.CreateFromFile(fileName, FileMode.Open);
            try
            {
                Header = new LensCorrectionHeader(_raw);
            }
            catch
            {
                // The map is released here because the object is never returned when the header
                // cannot be parsed, so Dispose would never run.
                _raw.Dispose();
                throw;
            }
            this._readOnly = true;//打开文件既为只读模式   
        }
        public LensCorrectionData(MemoryMappedFile raw)
        {
            // The caller's map is used as given, with no extension check, and the header is parsed
            // from its start. _savedTags stays null; CreateVerificationCode and Save only look at
            // it in writable mode.
            _raw = raw;
            Header = new LensCorrectionHeader(_raw);
            this._readOnly = true;
        }
        public LensCorrectionData(LensCorrectionHeader header) : this(Guid.NewGuid().ToString(), header)
        {
        }
        public LensCorrectionData(string mapName, LensCorrectionHeader header)
        {
            Header = header;
            int lines = (header.Type == LensCorrectionHeader.CorrectionType.Surface) ? (Lines + 1) : Lines;
            _savedTags = new bool[lines];//获取行数
            // On Windows a named map without a backing file is created, or opened if one named
            // mapName already exists. Elsewhere the map is backed by a file in the temp folder,
            // which Dispose deletes.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Capacity is computed as long so that rows times row bytes cannot overflow int.
                _raw = MemoryMappedFile.CreateOrOpen(mapName, (long)lines * SizeOfLine, MemoryMappedFileAccess.ReadWrite);//创建内存映射文件
            }
            else
            {
                _tempMapPath = Path.Combine(Path.GetTempPath(), mapName);
                _raw = MemoryMappedFile.CreateFromFile(_tempMapPath, FileMode.Create, null, (long)lines * SizeOfLine, MemoryMappedFileAccess.ReadWrite);
            }
            this._readOnly = false;
        }
        #endregion

        #region +字段
        private readonly MemoryMappedFile _raw;
        private readonly bool _readOnly;//判断是否为只读模式
        private bool[] _savedTags;
        private readonly string _tempMapPath;
        #endregion

        #region +方法
        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="data"></param>
        public unsafe void SetLineData(float[] data)
        {
            if (this._readOnly)
            {
                throw new InvalidOperationException("This data is readOnly");
            }
            // data must hold exactly Samples*Bands floats, already in the stored band-by-band row
            // layout.
            if (data.Length != SizeOfLine / 4)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Line data goes to row 0, and surface data goes to the extra row after the face rows.
            // No Offset is added because writable maps hold no header.
            int line = Header.Type == LensCorrectionHeader.CorrectionType.Line ? 0 : Lines;
            long offset = (long)line * SizeOfLine;
            long length = data.Length * 4;
            MemoryMappedViewStream stream = this._raw.CreateViewStream(offset, length);
            byte* p = null;
            // AcquirePointer yields the start of the mapped view. PointerOffset is added because
            // the view can begin before the requested offset, on an allocation boundary.
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            p = p + stream.PointerOffset;
            // Pins the float array so its bytes can be copied one at a time into the mapped row.
            fixed (float* fp = data)
            {
                byte* bp = (byte*)fp;
                for (int i = 0; i < length; i++)
                {
                    *p = *bp;
                    p++;
                    bp++;
                }
            }
            // Marks the row as filled; CreateVerificationCode and Save refuse to run until every
            // entry is set.
            _savedTags[line] = true;
            MemoryMappedFileEx.ReleaseStream(stream);
        }

        public unsafe void SetFaceData(int lineIndex, float[] data)
        {
            if (this._readOnly)
            {
                throw new InvalidOperationException("This data is readOnly");
            }
            if (Header.Type != LensCorrectionHeader.CorrectionType.Surface)
            {
                throw new InvalidOperationException();
            }
            // lineIndex is checked only against Lines, so the extra row at index Lines stays
            // reserved for SetLineData.
            if (data.Length != SizeOfLine / 4 || lineIndex >= Lines)
            {
                throw new ArgumentOutOfRangeException();
            }
            long offset = (long)lineIndex * SizeOfLine;
            long length = data.Length * 4;
            MemoryMappedViewStream stream = this._raw.CreateViewStream(offset, length);
            byte* p = null;
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            p = p + stream.PointerOffset;
            fixed (float* fp = data)
            {
                byte* bp = (byte*)fp;
                for (int i = 0; i < length; i++)
                {
                    *p = *bp;
                    p++;
                    bp++;
                }
            }
            _savedTags[lineIndex] = true;//指示该行已被保存
            MemoryMappedFileEx.ReleaseStream(stream);
        }
        /// <summary>
        /// Byte overload: data must already be the row's raw bytes, exactly SizeOfLine long, in the
        /// same float layout.
        /// </summary>
        public unsafe void SetFaceData(int lineIndex, byte[] data)
        {
            if (this._readOnly)
            {
                throw new InvalidOperationException("This data is readOnly");
            }
            if (Header.Type != LensCorrectionHeader.CorrectionType.Surface)
            {
                throw new InvalidOperationException();
            }
            if (data.Length != SizeOfLine || lineIndex >= Lines)
            {
                throw new ArgumentOutOfRangeException();
            }
            long offset = (long)lineIndex * SizeOfLine;
            int length = data.Length;
            MemoryMappedViewStream stream = this._raw.CreateViewStream(offset, length);
            byte* p = null;
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            p = p + stream.PointerOffset;
            for (int i = 0; i < length; i++)
            {
                *p = data[i];
                p++;
            }
            _savedTags[lineIndex] = true;//指示该行已被保存
            MemoryMappedFileEx.ReleaseStream(stream);
        }
        /// <summary>
        /// 获取首行或尾行数据
        /// </summary>
        /// <param name="supportBands">需要获取的波段索引，为null时获取全部波段</param>
        /// <returns></returns>
        public unsafe float[] GetLineData(int[] supportBands = null)
        {
            // With supportBands the result holds only the chosen bands, each taking Samples
            // consecutive slots in the order given.
            float[] re = new float[supportBands == null ? SizeOfLine / 4 : Samples * supportBands.Length];//局部变量
            // Reads the same row that SetLineData writes: row 0 for line data or row Lines for
            // surface data, shifted past the header when the data came from a file.
            long offset = ((_readOnly) ? Offset : 0) + (long)((Header.Type == LensCorrectionHeader.CorrectionType.Line) ? 0 : Lines) * SizeOfLine;
            int length = SizeOfLine;
            MemoryMappedViewStream viewStream = _raw.CreateViewStream(offset, length);
            byte* p = null;
            viewStream.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            p = p + viewStream.PointerOffset;
            float* pArr = (float*)p;
            // Rows are band-interleaved, so sample i of band b sits at i + b*Samples. For example,
            // with Samples 4 and supportBands {2}, re[i] = pArr[i + 8] for i from 0 to 3.
            for (int i = 0; i < Samples; i++)
            {
                if (supportBands != null)
                {
                    for (int j = 0; j < supportBands.Length; j++)
                    {
                        int index = i + supportBands[j] * Samples;
                        re[i + j * Samples] = pArr[index];
                    }
                }
                else
                {
                    for (int b = 0; b < Bands; b++)
                    {
                        int index = i + b * Samples;
                        re[index] = pArr[index];
                    }
                }
            }
            MemoryMappedFileEx.ReleaseStream(viewStream);
            return re;
        }
        public unsafe float[] GetFaceData(int line, int[] supportBands = null)
        {
            if (Header.Type != LensCorrectionHeader.CorrectionType.Surface)
            {
                throw new InvalidOperationException();
            }
            // line is checked only against Lines, so the extra row holding the line data cannot be
            // read through this method.
            if (line >= Lines)
            {
                throw new ArgumentOutOfRangeException();
            }
            float[] re = new float[supportBands == null ? SizeOfLine / 4 : Samples * supportBands.Length];//局部变量
            // Face row line starts line*SizeOfLine bytes into the data, after Offset when the data
            // was read from a file.
            long offset = ((_readOnly) ? Offset : 0) + (long)line * SizeOfLine;
            int length = SizeOfLine;
            MemoryMappedViewStream viewStream = _raw.CreateViewStream(offset, length);
            byte* p = null;
            viewStream.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            p = p + viewStream.PointerOffset;
            float* pArr = (float*)p;
            for (int i = 0; i < Samples; i++)
            {
                if (supportBands != null)
                {
                    for (int j = 0; j < supportBands.Length; j++)
                    {
                        int index = i + supportBands[j] * Samples;
                        re[i + j * Samples] = pArr[index];
                    }
                }
                else
                {
                    for (int b = 0; b < Bands; b++)
                    {
                        int index = i + b * Samples;
                        re[index] = pArr[index];
                    }
                }
            }
            MemoryMappedFileEx.ReleaseStream(viewStream);
            return re;
        }
        /// <summary>
        /// 获取目标波长的索引
        /// </summary>
        /// <param name="targetWaveLength"></param>
        /// <returns></returns>
        public int[] GetTargetWaveIndex(float[] targetWaveLength)
        {
            // Array.BinarySearch requires Header.WaveLength to be sorted ascending.
            if (Header.WaveLength == null)
            {
                throw new InvalidOperationException("WaveLength is null");
            }
            int[] re = new int[targetWaveLength.Length];
            float[] wave = Header.WaveLength;
            for (int i = 0; i < targetWaveLength.Length; i++)
            {
                int index = Array.BinarySearch(wave, targetWaveLength[i]);
                if (index < 0)
                {
                    // A miss returns the complement of the first larger element's index. The
                    // nearer neighbour is then chosen, with ties going to the larger one. For wave
                    // {400,410,420}: 406 gives j 1, distances 6 and 4, so index 1; 390 gives 0 and
                    // 430 gives 2.
                    int j = ~index;
                    if (j == 0)
                    {
                        re[i] = 0;
                    }
                    else
                    {
                        if (j == wave.Length)
                        {
                            re[i] = wave.Length - 1;
                        }
                        else
                        {
                            float r1 = Math.Abs(targetWaveLength[i] - wave[j - 1]);
                            float r2 = Math.Abs(targetWaveLength[i] - wave[j]);
                            re[i] = r1 < r2 ? j - 1 : j;
                        }
                    }

                }
                else
                {
                    re[i] = index;
                }
            }
            return re;
        }
        /// <summary>
        /// 获取数据cube的某行
        /// </summary>
        /// <param name="targetBands"></param>
        /// <param name="targetSamples"></param>
        /// <param name="sampleReverse"></param>
        /// <returns></returns>
        public unsafe float[] GetTargetLineData(int line, int[] targetBands, int targetSamples, bool sampleReverse = false)
        {
            // Resamples one row to targetSamples columns by nearest sample. The result is
            // band-major, with each requested band taking targetSamples slots.
            float[] re = new float[targetSamples * targetBands.Length];
            float zoom = (float)this.Samples / targetSamples;
            int range = Samples - 1;

            line = (int)Math.Round(zoom * line, MidpointRounding.AwayFromZero);
            // Clamps the scaled line to the last face row.
            line = Math.Min(line, Lines - 1);

            // For line correction every requested line maps to row 0, so the scaled line only
            // matters for surface data.
            long offset = ((_readOnly) ? Offset : 0) + (long)((Header.Type == LensCorrectionHeader.CorrectionType.Line) ? 0 : line) * SizeOfLine;
            MemoryMappedViewStream viewStream = _raw.CreateViewStream(offset, SizeOfLine);
            byte* p = null;
            viewStream.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            p = p + viewStream.PointerOffset;
            float* pArr = (float*)p;
            for (int i = 0; i < targetSamples; i++)
            {
                int sample = (int)Math.Round(zoom * i, MidpointRounding.AwayFromZero);
                // Rounding can go past the last sample, so the value is clamped to Samples-1
                // before any mirroring.
                sample = sample > range ? range : sample;
                if (sampleReverse)
                {
                    // Mirrors the column; with Samples 640, sample 10 becomes 629.
                    sample = range - sample;
                }
                for (int j = 0; j < targetBands.Length; j++)
                {
                    int index = sample + targetBands[j] * Samples;
                    re[i + j * targetSamples] = pArr[index];
                }
            }
            MemoryMappedFileEx.ReleaseStream(viewStream);
            return re;
        }
        /// <summary>
        /// 获取数据cube的某个点
        /// </summary>
        /// <param name="line"></param>
        /// <param name="targetSample"></param>
        /// <param name="targetBands"></param>
        /// <param name="targetSamples"></param>
        /// <param name="sampleReverse"></param>
        /// <returns></returns>
        public unsafe float[] GetTargetPointData(int line, int targetSample, int[] targetBands, int targetSamples, bool sampleReverse = false)
        {
            // Uses the same scaling, clamping and mirroring as GetTargetLineData, but for one
            // target column, returning one value per requested band.
            float[] re = new float[targetBands.Length];
            float zoom = (float)this.Samples / targetSamples;
            int range = Samples - 1;

            line = (int)Math.Round(zoom * line, MidpointRounding.AwayFromZero);
            line = Math.Min(line, Lines - 1);

            long offset = ((_readOnly) ? Offset : 0) + (long)((Header.Type == LensCorrectionHeader.CorrectionType.Line) ? 0 : line) * SizeOfLine;
            MemoryMappedViewStream viewStream = _raw.CreateViewStream(offset, SizeOfLine);
            byte* p = null;
            viewStream.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
            p = p + viewStream.PointerOffset;
            float* pArr = (float*)p;
            int sample = (int)Math.Round(zoom * targetSample, MidpointRounding.AwayFromZero);
            sample = sample > range ? range : sample;
            if (sampleReverse)
            {
                sample = range - sample;
            }
            for (int j = 0; j < targetBands.Length; j++)
            {
                int index = sample + targetBands[j] * Samples;
                re[j] = pArr[index];
            }
            MemoryMappedFileEx.ReleaseStream(viewStream);
            return re;
        }

        private string GetMD5(Action<int, int, bool> progress = null)
        {
            byte[] hashBytes=null;
            using (MD5 md5 = MD5.Create())
            {
                switch (this.Header.Type)
                {
                    case LensCorrectionHeader.CorrectionType.Line:
                        {
                            var dataArr = GetLineData();
                            // Only SizeOfLine bytes of the converted array are fed in, which is
                            // exactly one full row.
                            md5.TransformFinalBlock(Numbers.ToByteArray(dataArr), 0, SizeOfLine);
                            progress?.Invoke(1, 1, true);
                            break;
                        }
                    case LensCorrectionHeader.CorrectionType.Surface:
                        {
                            for (int i = 0; i < Lines; i++)
                            {
                                var dataArr = GetFaceData(i);
                                md5.TransformBlock(Numbers.ToByteArray(dataArr), 0, SizeOfLine, null, 0);
                                progress?.Invoke(i + 1, Lines + 1, false);
                            }
                            var dataArr2 = GetLineData();
                            md5.TransformFinalBlock(Numbers.ToByteArray(dataArr2), 0, SizeOfLine);
                            progress?.Invoke(Lines + 1, Lines + 1, true);
                            break;
                        }
                    default:
                        {
                            throw new NotImplementedException();
                        }
                }
                hashBytes = md5.Hash;
            }
            // ToMd5 turns the digest bytes into the string that is kept in Header.MD5.
            return hashBytes.ToMd5();
        }
        /// <summary>
        /// 生成校验码，使用生成的行数据产生的MD5
        /// </summary>
        public void CreateVerificationCode(Action<int, int, bool> progress = null)
        {
            // Writable data must have every row saved first. Data opened from a file skips this
            // check.
            if (!_readOnly)
            {
                if (_savedTags.ToList().Exists(v => v == false))
                {
                    throw new ArgumentNullException("Correction data not fully added");
                }
            }
            // The hash covers row data only, so changing header fields does not change it.
            Header.MD5 = GetMD5(progress);
        }
        /// <summary>
        /// 验证校正数据，使用传入的数据产生的MD5与协议中的MD5相比较
        /// （旧版本的校验码是首行或尾行前四分之一字节的十六进制，这样的文件仍然认为有效）
        /// </summary>
        public bool VerifCorrectionData(Action<int, int, bool> progress = null)
        {
            // The current MD5 is computed first. Only if it differs is the legacy form tried: the
            // first SizeOfLine/4 bytes of the line row, passed through ToMd5.
            return Header.MD5 == GetMD5(progress) || Header.MD5 == GetLineData().ToByteArray().Take(SizeOfLine / 4).ToArray().ToMd5();
        }
        /// <summary>
        /// 保存校正文件
        /// </summary>
        /// <param name="filename"></param>
        public void Save(string filename)
        {
            if (!_readOnly)
            {
                if (_savedTags.ToList().Exists(v => v == false))
                {
                    throw new ArgumentNullException("Correction data not fully added");
                }
            }
            // Header.MD5 must already be set, for example by CreateVerificationCode.
            if (this.Header.MD5 == null)
            {
                throw new ArgumentNullException("MD5 is null");
            }
            
            // The header is saved first so that the appended rows follow its bytes, which is the
            // layout the file constructor reads back using Offset.
            this.Header.Save(filename);
            using (FileStream fs = new FileStream(filename, FileMode.Append))
            {
                using (MemoryMappedViewAccessor accessor = _raw.CreateViewAccessor())
                {
                    // Rows 0 to Lines-1 are copied one row at a time. For surface data the extra
                    // line row is appended after them.
                    for (int i = 0; i < Lines; i++)
                    {
                        long offset = (_readOnly ? Offset : 0) + (long)i * SizeOfLine;
                        byte[] lineData = new byte[SizeOfLine];
                        accessor.ReadArray(offset, lineData, 0, lineData.Length);
                        fs.Write(lineData, 0, lineData.Length);
                    }
                    if( Header.Type==LensCorrectionHeader.CorrectionType.Surface)
                    {
                        long offset = (_readOnly ? Offset : 0) + (long)Lines * SizeOfLine;
                        byte[] lineData = new byte[SizeOfLine];
                        accessor.ReadArray(offset, lineData, 0, lineData.Length);
                        fs.Write(lineData, 0, lineData.Length);
                    }
                }

            }
        }

        public void Dispose()
        {
            // The map is disposed first so the backing file is no longer mapped. Only writable
            // instances on non-Windows platforms set _tempMapPath and so delete a file.
            this._raw.Dispose();
            if (!string.IsNullOrEmpty(_tempMapPath) && File.Exists(_tempMapPath))
                File.Delete(_tempMapPath);
        }
        #endregion
    }
}
