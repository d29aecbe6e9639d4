/*
 * Parses and writes a lens-correction header made of a version code, a declaration count and that
 * many type-length-value records. The layout is int32 version, int32 count, then per record a
 * ushort type, an int64 length and that many bytes, all in native byte order.
 * LensCorrectionProtocol reads the header from a memory-mapped file when constructed. Read and
 * Write over a map use the same offsets, while Write to a path streams the same bytes into a new
 * file. IProtocol is the contract for types that turn themselves into such declaration lists and
 * back.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace Hyperspectral.ReflCharFile
{
    /// <summary>
    /// 透镜校正协议
    /// </summary>
    public class LensCorrectionProtocol
    {
        /// <summary>
        /// 原始文件mapped流
        /// </summary>
        public MemoryMappedFile Raw { get; private set; }

        /// <summary>
        /// Parsed once from Raw in the constructor; later changes to the map are not reflected
        /// here.
        /// </summary>
        public LensProtocolHeader Header { get; private set; }

        public LensCorrectionProtocol(MemoryMappedFile mappedFile)
        {
            this.Raw = mappedFile;
            Header = LensProtocolHeader.Read(Raw);
        }

        //接口
        public interface IProtocol
        {
            /// <summary>
            /// Produces the declaration records that represent the implementing object.
            /// </summary>
            List<LensFunctionDeclaration> Serialize();

            /// <summary>
            /// Rebuilds a T from records such as those produced by Serialize.
            /// </summary>
            T Deserialize<T>(List<LensFunctionDeclaration> functionDeclarations);
        }

        public class LensProtocolHeader
        {
            public int VersionCode { get; private set; }

            public int FunctionDeclarationLength { get; private set; }

            public List<LensFunctionDeclaration> FunctionDeclarations { get; private set; }

            /// <summary>
            /// Computes the encoded byte length: 8 header bytes plus 10 bytes and the value length
            /// per record, e.g. two records of 16 and 32 bytes give 8 + 26 + 42 = 76.
            /// </summary>
            public long Size
            {
                get
                {
                    long size = System.BitConverter.GetBytes(VersionCode).Length;
                    size += System.BitConverter.GetBytes(FunctionDeclarationLength).Length;
                    foreach (var declaration in FunctionDeclarations)
                    {
                        size += System.BitConverter.GetBytes(declaration.Type).Length;
                        size += System.BitConverter.GetBytes(declaration.Length).Length;
                        // Uses the actual array length rather than the stored Length field.
                        size += declaration.Value.Length;
                    }
                    return size;
                }
            }

            /// <summary>
            /// The count is stored as given, not taken from the list; Read loops that many times,
            /// so it must equal the list count for the output to read back.
            /// </summary>
            public LensProtocolHeader(int versionCode, int functionDeclarationLength, List<LensFunctionDeclaration> functionDeclarations)
            {
                VersionCode = versionCode;
                FunctionDeclarationLength = functionDeclarationLength;
                FunctionDeclarations = functionDeclarations;
            }

            /// <summary>
            /// Returns the first record with this type, or null when none matches.
            /// </summary>
            public LensFunctionDeclaration GetFunctionDeclaration(ushort type)
            {
                return FunctionDeclarations.Find((v) => v.Type == type);
            }

            public static LensProtocolHeader Read(MemoryMappedFile mappedFile)
            {
                using (MemoryMappedViewAccessor stream = mappedFile.CreateViewAccessor())
                {
                    // Reads from offset 0, so the header must start at the beginning of the map.
                    int versionCode = stream.ReadInt32(0);
                    int functionDeclarationLength = stream.ReadInt32(4);
                    List<LensFunctionDeclaration> LensFunctionDeclarations = new List<LensFunctionDeclaration>();
                    long position = 8;
                    for (int i = 0; i < functionDeclarationLength; i++)
                    {
                        var type = stream.ReadUInt16(position);
                        position += 2;
                        var length = stream.ReadInt64(position);
                        position += 8;
                        // The record length is read from the data and used directly to size the
                        // array.
                        var value = new byte[length];
                        stream.ReadArray(position, value, 0, value.Length);
                        LensFunctionDeclarations.Add(new LensFunctionDeclaration(type, length, value));
                        // Records are packed with no padding, so each one starts right after the
                        // previous value bytes.
                        position += length;
                    }
                    return new LensProtocolHeader(versionCode, functionDeclarationLength, LensFunctionDeclarations);
                }
            }

            /// <summary>
            /// Writes at offset 0 in the same layout Read expects; the map must be at least Size
            /// bytes long.
            /// </summary>
            public static void Write(MemoryMappedFile mappedFile, LensProtocolHeader header)
            {
                using (MemoryMappedViewAccessor stream = mappedFile.CreateViewAccessor())
                {
                    long position = 0;
                    stream.Write(position, header.VersionCode);
                    position += System.BitConverter.GetBytes(header.VersionCode).Length;
                    stream.Write(position, header.FunctionDeclarationLength);
                    position += System.BitConverter.GetBytes(header.FunctionDeclarationLength).Length;
                    foreach (var declaration in header.FunctionDeclarations)
                    {
                        stream.Write(position, declaration.Type);
                        position += System.BitConverter.GetBytes(declaration.Type).Length;
                        stream.Write(position, declaration.Length);
                        position += System.BitConverter.GetBytes(declaration.Length).Length;
                        stream.WriteArray(position, declaration.Value, 0, declaration.Value.Length);
                        position += declaration.Value.Length;
                    }
                }
            }

            /// <summary>
            /// FileMode.Create replaces any existing file, and the resulting file holds only the
            /// header.
            /// </summary>
            public static void Write(string fileName, LensProtocolHeader header)
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Create))
                {
                    byte[] bytes = System.BitConverter.GetBytes(header.VersionCode);
                    stream.Write(bytes, 0, bytes.Length);
                    bytes = System.BitConverter.GetBytes(header.FunctionDeclarationLength);
                    stream.Write(bytes, 0, bytes.Length);
                    foreach (var declaration in header.FunctionDeclarations)
                    {
                        bytes = System.BitConverter.GetBytes(declaration.Type);
                        stream.Write(bytes, 0, bytes.Length);
                        // Writes the stored Length field while the loop writes all Value bytes, so
                        // both should agree for Read to find the next record.
                        bytes = System.BitConverter.GetBytes(declaration.Length);
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Write(declaration.Value, 0, declaration.Value.Length);
                    }
                }
            }
        }

        public class LensFunctionDeclaration
        {
            public ushort Type { get; private set; }

            public long Length { get; private set; }

            public byte[] Value { get; private set; }

            public LensFunctionDeclaration(ushort type, long length, byte[] value)
            {
                Type = type;
                Length = length;
                Value = value;
            }
        }
    }
}
