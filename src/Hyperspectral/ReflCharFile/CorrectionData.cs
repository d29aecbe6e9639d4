/*
 * Reads and writes black or white correction cubes that are stored as one float32 per sample and
 * band, line after line, through a memory-mapped file. Opening an existing file or map gives a
 * read-only object whose map holds the header followed by pixel data, so reads skip Offset bytes.
 * Building from a header gives a writable map that holds pixel data only, backed by a named map on
 * Windows and by a temp file elsewhere. In writable mode, every line must be filled with
 * AddLineData before CreateVerificationCode stores the MD5 in the header. Save then writes the
 * header and appends every line.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;
using Hyperspectral.Tools;
using System.Linq;
using System.Runtime.InteropServices;

namespace Hyperspectral.ReflCharFile
{
    /// <summary>
    /// 校正文件
    /// </summary>
    public class CorrectionData : IDisposable
    {
        /// <summary>
        /// The file name must end with one of these two extensions, and the extension must agree
        /// with the header's DataType when opening.
        /// </summary>
        public const string FILE_EXTENSION_BLACK = ".briretoblack";
        public const string FILE_EXTENSION_WHITE = ".briretowhite";

        /// <summary>
        /// 校正文件头
        /// </summary>
        public readonly CorrectionHeader Header;

        /// <summary>
        /// Holds header plus pixel data when opened from a file or an existing map, and pixel data
        /// only when created from a header.
        /// </summary>
        private readonly MemoryMappedFile _raw;

        /// <summary>
        /// 只读
        /// </summary>
        private readonly bool _readOnly;

        /// <summary>
        /// 用于记录是否所有行都存储完成
        /// </summary>
        private bool[] _savedTags;

        /// <summary>
        /// 场景向数量
        /// </summary>
        public int Lines => Header.Lines;

        /// <summary>
        /// 场景中样本数量
        /// </summary>
        public int Samples => Header.Samples;

        /// <summary>
        /// 波段数量
        /// </summary>
        public int Bands => Header.Bands;

        /// <summary>
        /// Byte position where pixel data starts in a read-only map; writable maps start their data
        /// at 0.
        /// </summary>
        public long Offset => Header.Offset;

        /// <summary>
        /// 每行图像数据的总长度
        /// </summary>
        public int SizeOfLine => Samples * Bands * 4;

        /// <summary>
        /// Opens an existing correction file read-only; a wrong extension, an unreadable header, or
        /// a DataType that disagrees with the extension throws after the map is released.
        /// </summary>
        public CorrectionData(string fileName)
        {
            if (!fileName.EndsWith(FILE_EXTENSION_BLACK) && !fileName.EndsWith(FILE_EXTENSION_WHITE))
                throw new ArgumentException("Please check file extension");
            _raw = MemoryMappedFile.CreateFromFile(fileName, FileMode.Open);
            try
            {
                Header = new CorrectionHeader(_raw);
            }
            catch
            {
                // Releases the map before rethrowing, so a failed header read does not leave the
                // file mapped.
                Dispose();
                throw;
            }
            if (Header.DataType == CorrectionHeader.CorrectionDataType.BlackCorrection && !fileName.EndsWith(FILE_EXTENSION_BLACK))
            {
                Dispose();
                throw new ArgumentException("CorrectionDataType error, please file extension");
            }
            if (Header.DataType == CorrectionHeader.CorrectionDataType.WhiteCorrection && !fileName.EndsWith(FILE_EXTENSION_WHITE))
            {
                Dispose();
                throw new ArgumentException("CorrectionDataType error, please file extension");
            }
            _readOnly = true;
        }

        /// <summary>
        /// Wraps a map the caller already holds; the header is parsed from it and the object is
        /// read-only, so _savedTags stays null.
        /// </summary>
        public CorrectionData(MemoryMappedFile raw)
        {
            _raw = raw;
            Header = new CorrectionHeader(_raw);
            _readOnly = true;
        }

        /// <summary>
        /// A fresh GUID as map name keeps each new writable object on its own map or temp file.
        /// </summary>
        public CorrectionData(CorrectionHeader header) : this(Guid.NewGuid().ToString(), header) { }

        /// <summary>
        /// Sizes the map as Lines * SizeOfLine bytes with no header space; the header lives only in
        /// the Header field until Save.
        /// </summary>
        public CorrectionData(string mapName, CorrectionHeader header)
        {
            Header = header; 
            _savedTags = new bool[header.Lines];
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // CreateOrOpen returns the existing map if another object already uses the same
                // name, so both would share the same pixel memory.
                _raw = MemoryMappedFile.CreateOrOpen(mapName, (long)Lines * SizeOfLine,
                MemoryMappedFileAccess.ReadWrite);
            }
            else
            {
                // Outside Windows the map needs a backing file, kept under the temp folder and
                // deleted again in Dispose.
                string tempPath = Path.Combine(Path.GetTempPath(), mapName);
                _tempMapPath = tempPath;
                _raw = MemoryMappedFile.CreateFromFile(tempPath, FileMode.Create, null, (long)Lines * SizeOfLine, MemoryMappedFileAccess.ReadWrite);
            }
            _readOnly = false;
        }

        /// <summary>
        /// ReadWrite        模式为 写入模式  
        /// 
        /// 所有行 通过AddLineData 填充完毕后 才可以 调用 Save 和 CreateVerificationCode
        /// </summary>
        /// <param name="lineIndex"></param>
        /// <param name="data"></param>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public unsafe void AddLineData(int lineIndex, float[] data)
        {
            if (_readOnly)
                throw new InvalidOperationException("This correctionData is readOnly");
            // A line holds Samples * Bands floats, so the array length must equal SizeOfLine / 4.
            if (data.Length != SizeOfLine / 4 || lineIndex >= Lines)
                throw new ArgumentOutOfRangeException();

            long offset = lineIndex * (long)SizeOfLine; //单行数据 起始的偏移量
            long size = data.Length * 4L;//有多少个字节

            //一行一行写入
            var stream = _raw.CreateViewStream(offset, size);
            byte* pointer = null;
            // The acquired pointer points at the page-aligned start of the view; PointerOffset
            // moves it to the requested line offset.
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
            pointer += stream.PointerOffset;
            // Copies the floats byte by byte in memory order, so the stored layout is whatever the
            // caller's array layout is.
            fixed (float* pData = data)
            {
                byte* uData = (byte*)pData;
                for (int index = 0; index < size; index++)
                {
                    *pointer = *uData;
                    pointer++;
                    uData++;
                }
            }
            // Marks the line as written; Save and CreateVerificationCode refuse to run while any
            // tag is still false in writable mode.
            _savedTags[lineIndex] = true;
            stream.ReleaseStream();
        }

        /// <summary>
        /// Same as the float overload, except the bytes are copied as given, so data must be
        /// exactly SizeOfLine bytes.
        /// </summary>
        public unsafe void AddLineData(int lineIndex, byte[] data)
        {
            if (_readOnly)
                throw new InvalidOperationException("This correctionData is readOnly");
            if (data.Length != SizeOfLine || lineIndex >= Lines)
                throw new ArgumentOutOfRangeException();

            long offset = lineIndex * (long)SizeOfLine; //单行数据 起始的偏移量
            int size = data.Length;//有多少个字节

            //一行一行写入
            var stream = _raw.CreateViewStream(offset, size);
            byte* pointer = null;
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
            pointer += stream.PointerOffset;
            for (int index = 0; index < size; index++)
            {
                *pointer = data[index];
                pointer++;
            }
            _savedTags[lineIndex] = true;
            stream.ReleaseStream();
        }

        /// <summary>
        /// ReadWrite和 只读模式 均为获取场景向
        /// 
        /// 可以获取 任意场景向 当前场景向 所有 波段的数据
        /// 
        /// 并且 可以获取 任意场景向 当前场景向 指定 波段 的数据
        /// </summary>
        /// <param name="supportBands"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public unsafe float[] GetLineData(int line, int[] supportBands = null)
        {
            if (line >= Lines)
                throw new ArgumentOutOfRangeException();
            if (supportBands != null && supportBands.ToList().Exists(v => v >= Bands))
                throw new ArgumentOutOfRangeException();
            // With band selection the result is packed band by band in the order given, e.g.
            // supportBands {5, 2} and 4 samples gives 8 floats: bands 5 then 2.
            float[] result = new float[supportBands == null ? SizeOfLine / 4 : Samples * supportBands.Length];//支持波段*列数量

            // Read-only maps carry the header before the data, so Offset is added only for them.
            long offset = (_readOnly ? Offset : 0) + line * (long)SizeOfLine;
            //获取随机读写权限
            int size = SizeOfLine;
            // The whole line is mapped even when only a few bands are wanted.
            var stream = _raw.CreateViewStream(offset, size);
            byte* pointer = null;
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
            pointer += stream.PointerOffset;
            float* floatPointer = (float*)(pointer);
            for (int sample = 0; sample < Samples; sample++)
            {
                if(supportBands != null)
                {
                    for (int band = 0; band < supportBands.Length; band++)
                    {
                        // A line is stored band-major: band b of sample s sits at float s + b *
                        // Samples, e.g. sample 1 of band 2 with 4 samples is float 9.
                        var sourceIndex = sample + supportBands[band] * Samples;
                        //存储的时候按照 列优先存储
                        result[sample + band * Samples] = *(floatPointer + sourceIndex);
                    }
                }
                else
                {
                    for (int band = 0; band < Bands; band++)
                    {
                        var index = sample + band * Samples;
                        result[index] = *(floatPointer + index); 
                    }
                }
            }
            stream.ReleaseStream();
            return result;
        }

        /// <summary>
        /// Returns one pixel's spectrum from the given line, with one value per band or per
        /// selected band in the order of supportBands.
        /// </summary>
        public unsafe float[] GetPointData(int line, int sample, int[] supportBands = null)
        {
            if (line >= Lines || sample >= Samples)
                throw new ArgumentOutOfRangeException();
            if (supportBands != null && supportBands.ToList().Exists(v => v >= Bands))
                throw new ArgumentOutOfRangeException();
            // Band count for the result: all bands when no selection is given, else one entry per
            // selected band.
            float[] result = new float[supportBands == null ? Bands : supportBands.Length];//支持波段

            long offset = (_readOnly ? Offset : 0) + line * (long)SizeOfLine;
            //获取随机读写权限
            int size = SizeOfLine;
            var stream = _raw.CreateViewStream(offset, size);
            byte* pointer = null;
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
            pointer += stream.PointerOffset;
            float* floatPointer = (float*)(pointer);

            if (supportBands != null)
            {
                for (int band = 0; band < supportBands.Length; band++)
                {
                    // Same band-major indexing as GetLineData; only this pixel's value from each
                    // band block is read.
                    var index = sample + supportBands[band] * Samples;
                    result[band] = *(floatPointer + index);
                }
            }
            else
            {
                for (int band = 0; band < Bands; band++)
                {
                    var index = sample + band * Samples;
                    result[band] = *(floatPointer + index);
                }
            }

            stream.ReleaseStream();
            return result;
        }

        /// <summary>
        /// Set only on non-Windows writable objects; Dispose deletes this file when it is
        /// non-empty.
        /// </summary>
        private string _tempMapPath = string.Empty;
        /// <summary>
        /// 计算校正文件的MD5码
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public void CreateVerificationCode(Action<int, int, bool> progress = null)
        {
            // Read-only objects skip the completeness check; they have no tags and their data
            // already exists.
            if (!_readOnly)
            {
                if (_savedTags.ToList().Exists(v => !v))
                    throw new ArgumentNullException("Correction data not fully added");
            }
            using (MD5 md5Hash = MD5.Create())
            {
                // Hashes the raw bytes of every line in order; the last line is fed as the final
                // block, which makes md5Hash.Hash available.
                for (int line = 0; line < Lines; ++line)
                {
                    float[] value = GetLineData(line);
                    if (line == Lines - 1)
                        md5Hash.TransformFinalBlock(value.ToByteArray(), 0, SizeOfLine);
                    else
                        md5Hash.TransformBlock(value.ToByteArray(), 0, SizeOfLine, null, 0);
                    if (progress != null)
                        progress(line, Lines, false);
                }

                // Save throws while Header.MD5 is null, so this method must run before Save on
                // newly built data.
                Header.MD5 = md5Hash.Hash.ToMd5();
                if (progress != null)
                    progress(Lines, Lines, false);
            }
        }

        /// <summary>
        /// 校验校正文件是否损坏
        /// </summary>
        /// <returns></returns>
        public bool VerifCorrectionData(Action<int, int, bool> progress = null)
        {
            // Recomputes the digest exactly as CreateVerificationCode does, so matching data gives
            // the same text form.
            byte[] md5 = null;
            using (MD5 md5Hash = MD5.Create())
            {
                for (int line = 0; line < Lines; ++line)
                {
                    float[] value = GetLineData(line);
                    if (line == Lines - 1)
                        md5Hash.TransformFinalBlock(value.ToByteArray(), 0, SizeOfLine);
                    else
                        md5Hash.TransformBlock(value.ToByteArray(), 0, SizeOfLine, null, 0);
                    if (progress != null)
                        progress(line, Lines, false);
                }
                md5 = md5Hash.Hash;
                if (progress != null)
                    progress(Lines, Lines, false);
            }
            //旧版本的校验码是最后一行前四分之一字节的十六进制，这样的文件仍然认为有效
            return Header.MD5 == md5.ToMd5() || Header.MD5 == GetLineData(Lines - 1).ToByteArray().Take(SizeOfLine / 4).ToArray().ToMd5();
        }

        /// <summary>
        /// 保存 校正文件
        /// </summary>
        /// <param name="filename"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Save(string filename)
        {
            // WaveLength and ReflexCoefficient may be null, but when present they need one entry
            // per band.
            if (Header.WaveLength != null && Header.WaveLength.Length != Bands)
                throw new ArgumentNullException("WaveLength length must equal Bands");
            if (Header.ReflexCoefficient != null && Header.ReflexCoefficient.Length != Bands)
                throw new ArgumentNullException("ReflexCoefficient length must equal Bands");
            if (!_readOnly)
            {
                if (_savedTags.ToList().Exists(v => !v))
                    throw new ArgumentNullException("Correction data not fully added");
            }
            if (Header.MD5 == null)
                throw new ArgumentNullException("MD5 is null");
            // The header is written first, then the pixel lines are appended to the same file by a
            // separate stream.
            Header.Save(filename);
            //本质是为了解决 当读取指定文件的文件头或者文件图像的时候 不占用文件资源
            using (FileStream sourceStream = new FileStream(filename, FileMode.Append))
            {
                using (var accessor = _raw.CreateViewAccessor())
                {
                    for (int index = 0; index < Lines; index++)
                    {
                        // Skips the header region in read-only maps so only pixel data is copied
                        // and the header is not written twice.
                        long offset = (_readOnly ? Offset : 0) + index * (long)SizeOfLine;//单行数据 起始的偏移量
                        byte[] data = new byte[SizeOfLine];
                        accessor.ReadArray(offset, data, 0, data.Length);
                        sourceStream.Write(data, 0, data.Length);
                    }
                }
            }
        }
        /// <summary>
        /// Disposes the map first, since the temp backing file cannot be deleted while mapped.
        /// </summary>
        public void Dispose()
        {
            _raw.Dispose();
            if (!string.IsNullOrEmpty(_tempMapPath) && File.Exists(_tempMapPath))
                File.Delete(_tempMapPath);
        }
    }
}
