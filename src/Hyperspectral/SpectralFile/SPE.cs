/*
 * Exposes a hyperspectral image cube as a run of equal-sized lines held in a memory-mapped file,
 * on disk or in shared memory, with its shape taken from an HDR header. Three constructors open an
 * existing data file, create a new file sized from a header, or create a named map that falls back
 * to a cache file. Every accessor finds line x at x * SizeOfLine, maps a view of just that range,
 * and decodes elements as float, UInt16 or byte according to DataType. Traversal, save and
 * transform methods build on those line views, often across threads. Dispose closes the map and
 * deletes any cache file.
 */
using Hyperspectral.Expections;
using Hyperspectral.Tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Hyperspectral.SpectralFile {
    /// <summary>
    /// 高光谱文件类 | 内存映射
    /// </summary>
    public class SPE:IDisposable {
        /// <summary>
        /// The single mapping that every read and write goes through; Dispose sets it to null, and
        /// any accessor called after that fails.
        /// </summary>
        public MemoryMappedFile Raw;
        /// <summary>
        /// Shape and format of the cube; the file constructor lowers its Lines to what the data
        /// file really holds, and IrradianceCalibration sets its calibration flag and saves it.
        /// </summary>
        public HDR Hdr;
        /// <summary>
        /// Filled only by the public IrradianceCalibration method, with the table it loads from
        /// IrradiancePath.
        /// </summary>
        public Irradiance Irradiance;
        /// <summary>
        /// Only the file constructor sets all three from the base name; the header-and-path
        /// constructor sets only SpePath, and the named-map constructor sets none of them.
        /// </summary>
        public String SpePath, HdrPath, IrradiancePath;
        /// <summary>
        /// Folder for the cache file written when a named map cannot be created; a non-empty
        /// cachePath argument to that constructor replaces it.
        /// </summary>
        public String CachePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// True only when the named-map constructor fell back to a file. Only then does Dispose
        /// delete cacheFileName, so data files opened or created by the other constructors are
        /// never deleted.
        /// </summary>
        private readonly bool isFileCache = false;
        private readonly string cacheFileName;
        /// <summary>
        /// The shape properties read straight through to Hdr, so any change to Hdr, such as the
        /// Lines clamp in the file constructor, is seen at once by every method.
        /// </summary>
        public int Lines => Hdr.Lines;
        public int Samples => Hdr.Samples;
        public int Bands => Hdr.Bands;
        public int DataType => Hdr.DataType;
        /// <summary>
        /// SizeOfBand is bytes per stored element and SizeOfLine is bytes per line; for opened
        /// files ValidateLayout requires SizeOfLine to equal Samples * Bands * SizeOfBand.
        /// </summary>
        public int SizeOfBand => Hdr.SizeOfBand;
        public int SizeOfLine => Hdr.SizeOfLine;
        //==============================================================================================================
        /// <summary>
        /// 通过spe和hdr文件路径构建
        /// </summary>
        /// <param name="filename">不带拓展名的文件名</param>
        public SPE(String filename) {
            // 若含有拓展名则移除
            if(filename.EndsWith(".hdr") || filename.EndsWith(".spe") || filename.EndsWith(".gps")) {
                // Strips one known suffix so any sibling file can be passed: "d/scan.hdr" becomes
                // "d/scan", giving d/scan.spe, d/scan.hdr and d/scan.e. The comparisons are
                // case-sensitive, so "scan.HDR" keeps its suffix.
                filename = filename.Substring(0, filename.Length - 4);
            }
            // This runs after the four-character suffixes, so an irradiance path such as "scan.e"
            // also resolves to the base name "scan".
            if(filename.EndsWith(".e")) {
                filename = filename.Substring(0, filename.Length - 2);
            }
            // 若是.dat原始数据文件
            if(filename.EndsWith(".dat")) {
                // A .dat data file keeps its own extension while the header and irradiance paths
                // drop it. Both "scan.dat" and "scan.dat.hdr" yield scan.dat, scan.hdr and scan.e.
                filename = filename.Substring(0, filename.Length - 4);
                SpePath = filename + ".dat";
            }
            else {
                SpePath = filename + ".spe";
            }

            HdrPath = filename + ".hdr";
            IrradiancePath = filename + ".e";

            // Both files must exist before anything is read. The header is checked first, so when
            // both are missing the header's path is the one reported.
            if(!File.Exists(HdrPath)) {
                throw new FileNotFoundException("HDR file not found: " + HdrPath);
            }
            if (!File.Exists(SpePath)) {
                throw new FileNotFoundException((SpePath.EndsWith(".dat", StringComparison.OrdinalIgnoreCase) ? "DAT" : "SPE") + " file not found: " + SpePath);
            }
            // 先读取hdr
            Hdr = HDR.FromFile(HdrPath);
            // 校验hdr中的尺寸与数据类型是否一致
            ValidateLayout(Hdr);
            // 处理lines错误问题
            var realLines = new FileInfo(SpePath).Length / Hdr.SizeOfLine;

            // Integer division drops a trailing partial line. Example: a 10,000-byte file with
            // SizeOfLine 3,000 holds 3 whole lines, so a header claiming 5 is lowered to 3 and a
            // header claiming 2 stays 2. ValidateLayout has already made SizeOfLine positive, so
            // the division is never by zero.
            Hdr.Lines = Math.Min((int)realLines, Hdr.Lines);
            
            // 打开内存映射文件
            Raw = MemoryMappedFile.CreateFromFile(SpePath, FileMode.Open);
        }
        /// <summary>
        /// 校验行大小与样本数、波段数及数据类型宽度一致
        /// </summary>
        /// <param name="hdr"></param>
        private static void ValidateLayout(HDR hdr) {
            // Element width follows the same DataType groups the readers use: 4 is four bytes, 12
            // and 14 are two, and any other code is one.
            int elementSize = hdr.DataType == 4 ? 4 : (hdr.DataType == 12 || hdr.DataType == 14) ? 2 : 1;
            // The long cast keeps the product from wrapping before the comparison. Example: 640
            // samples, 224 bands and SizeOfBand 2 need SizeOfLine 286,720. A type-4 header with
            // SizeOfBand 2 fails because 2 is below the element width of 4.
            if(hdr.Samples <= 0 || hdr.Bands <= 0 || hdr.SizeOfBand < elementSize
                || hdr.SizeOfLine != (long)hdr.Samples * hdr.Bands * hdr.SizeOfBand) {
                throw new InvalidDataException("HDR layout does not match samples, bands and data type");
            }
        }
        /// <summary>
        /// 通过Hdr构建一个SPE文件, 确保数据区未使用
        /// </summary>
        /// <param name="hdr"></param>
        /// <param name="speFilePath"></param>
        public SPE(HDR hdr, string speFilePath) {
            // Only a lower-case .spe suffix is accepted. This constructor writes no header file,
            // and Lines and the other shape values are taken from hdr as given.
            if(!speFilePath.EndsWith(".spe")) {
                throw new Exception("SPE filename error");
            }
            SpePath = speFilePath;
            Hdr = hdr;
            // FileMode.Create replaces any file already at the path and gives the map a capacity
            // of hdr.Size bytes, so any earlier content there is discarded.
            Raw = MemoryMappedFile.CreateFromFile(SpePath, FileMode.Create, null, hdr.Size, MemoryMappedFileAccess.ReadWrite); // 这里最大空间至 int.MaxValue+1 (2147248128)

            // The handler reads Raw at exit time, so it does nothing if Dispose has already set
            // Raw to null. It also keeps this instance reachable until the process ends.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Raw?.Dispose();
        }
        /// <summary>
        /// 构建一个命名内存映射文件
        /// </summary>
        /// <param name="mapName"></param>
        /// <param name="hdr"></param>
        /// <param name="cachePath"></param>
        public SPE(string mapName, HDR hdr, String cachePath = "") {
            // The map is sized from hdr.Size, and the shape values come from hdr without being
            // checked against any data.
            Hdr = hdr;
            try {
                // CreateOrOpen opens an existing map with the same name or creates one in memory
                // with no file behind it. Any exception from it switches to the file-backed path
                // below.
                Raw = MemoryMappedFile.CreateOrOpen(mapName, hdr.Size, MemoryMappedFileAccess.ReadWrite);
            }
            catch(Exception) {
                // 如果构建失败 使用文件映射模式 创建缓存数据
                if (!String.IsNullOrEmpty(cachePath)) {
                    CachePath = cachePath;
                }
                // The cache file is CachePath/mapName.spe; with no cachePath given it goes into
                // the local application data folder.
                cacheFileName = Path.Combine(CachePath, mapName + ".spe");

                // Marks the instance so Dispose deletes the cache file. The ProcessExit handler
                // registered just below calls Dispose, so the file is also removed when the
                // process exits normally.
                isFileCache = true;
                // On Linux the map is left unnamed, so mapName only names the cache file there; on
                // other platforms the file-backed map also carries mapName.
                Raw = MemoryMappedFile.CreateFromFile(cacheFileName, FileMode.Create, RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? null : mapName, hdr.Size);
                // 注册清理缓存事件
                AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
            }

        }
        
        //==============================================================================================================
        /// <summary>
        /// 添加一行数据对于不同type的支持性
        /// </summary>
        /// <param name="index"></param>
        /// <param name="data"></param>
        public unsafe void AddLineData(int index, Byte[] data) {
            // The array must be exactly one line of raw bytes in the file's own layout and element
            // type, so any conversion from floats is the caller's job.
            if(data.Length != SizeOfLine)
                throw new ArgumentException("Add data fail, data count != SizeOfLine");

            var startPosition = index * (long)SizeOfLine;

            // Only this line's bytes are mapped, so each call costs one small view rather than a
            // mapping of the whole file.
            var stream = Raw.CreateViewStream(startPosition, data.Length);
            byte* ptr_dst = null;
            // AcquirePointer yields the start of the underlying mapped region, which is aligned to
            // the system's allocation granularity. Adding PointerOffset moves the pointer to the
            // requested byte. Every reader and writer in this class repeats this pair of steps.
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
            ptr_dst += stream.PointerOffset;

            // Bytes are copied one at a time through the raw pointer straight into the mapping, so
            // other views of the same map see the new line at once.
            foreach(byte val in data) {
                *ptr_dst = val;
                ptr_dst++;
            }
            // The pointer is released before the view is disposed; every view in this class is
            // closed in the same release-then-dispose order.
            stream.SafeMemoryMappedViewHandle.ReleasePointer();
            stream.Dispose();
        }
        /// <summary>
        /// 获取某一行数据
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public unsafe byte[] GetLineData(int index) {
            // Indexes at or past Lines throw. Lines may already be the clamped count from the file
            // constructor rather than the header's original value.
            if(index >= Lines) throw new ArgumentOutOfRangeException();


            var startPosition = index * (long)SizeOfLine;
            var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
            byte* ptr_dst = null;
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
            ptr_dst += stream.PointerOffset;
            
            // The result is a fresh copy, so callers can keep or change it without touching the
            // mapping; changes go back only through AddLineData or the line indexer.
            byte[] data = new byte[SizeOfLine];
            for(int i = 0; i < data.Length; i++) {
                data[i] = ptr_dst[i];
            }
            stream.SafeMemoryMappedViewHandle.ReleasePointer();
            stream.Dispose();

            return data;
        }
        /// <summary>
        /// 获取某点的数据
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public unsafe byte[] GetPointData(int x, int y) {
            // x is the line index and y is the sample within that line. The result holds one raw
            // element per band, in band order and in the file's byte format.
            if(x < 0 || y < 0 || x >= Lines || y >= Samples) throw new IndexOutOfRangeException();
            // In BIL order a line stores each band's samples together, so band i of sample y sits
            // at (y + i * Samples) * SizeOfBand. Example: with Samples 4, SizeOfBand 2, y 1 and
            // band 2, the source is byte 18, copied to output bytes 4 and 5.
            if(Hdr.Interleave == EnumInterleave.bil) {
                byte[] data = new byte[Bands * SizeOfBand];

                // The whole line is mapped even though only Bands elements are read from it.
                var startPosition = x * (long)SizeOfLine;
                var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                byte* ptr_dst = null;
                stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                ptr_dst += stream.PointerOffset;
                // 从不同行读取信息
                for(int i = 0; i < Bands; i++) {
                    // 定位指针
                    int dataPos = (y + i * Samples) * SizeOfBand;
                    int arrPos = i * SizeOfBand;
                    for(int j = 0; j < SizeOfBand; j++) {
                        data[arrPos + j] = ptr_dst[dataPos + j];
                    }
                }
                stream.SafeMemoryMappedViewHandle.ReleasePointer();
                stream.Dispose();

                return data;
            }
            else if(Hdr.Interleave == EnumInterleave.bip) {
                byte[] data = new byte[Bands * SizeOfBand];

                // In BIP order a pixel's bands sit together, so only Bands * SizeOfBand bytes are
                // mapped, starting y * Bands * SizeOfBand into the line. With Bands 3 and
                // SizeOfBand 2, sample 1 starts 6 bytes in.
                var startPosition = x * (long)SizeOfLine + y * Bands * SizeOfBand;
                var stream = Raw.CreateViewStream(startPosition, Bands * SizeOfBand);
                byte* ptr_dst = null;
                stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                ptr_dst += stream.PointerOffset;
                // 每个波段的数据都在顺序位置
                for(int i = 0; i < Bands; i++) {
                    int arrPos = i * SizeOfBand;
                    for(int j = 0; j < SizeOfBand; j++) {
                        data[arrPos + j] = ptr_dst[arrPos + j];
                    }
                }
                stream.SafeMemoryMappedViewHandle.ReleasePointer();
                stream.Dispose();
                return data;
            }
            else {
                // No point accessor handles interleaves other than bil and bip.
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// 设置某点的数据
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="data"></param>
        public unsafe void SetPointData(int x, int y, byte[] data) {
            // data must hold exactly one raw element per band in the file's byte format, the same
            // shape GetPointData returns.
            if(x < 0 || y < 0 || x >= Lines || y >= Samples) throw new IndexOutOfRangeException();
            if(data.Length != Bands * SizeOfBand) throw new ArgumentException("Add data fail, data count != Bands * SizeOfBand");
            // In BIL order the pixel's bands are spread across the line. The whole line is copied
            // out, patched at (y + i * Samples) * SizeOfBand for each band, and written back
            // through the line indexer.
            if(Hdr.Interleave == EnumInterleave.bil) {
                // package bands of point to lines(all bands)
                var lineData = this[x];

                // modify
                for(int i = 0; i < Bands; i++) {
                    // 定位指针
                    int dataPos = (y + i * Samples) * SizeOfBand;
                    int arrPos = i * SizeOfBand;
                    for(int j = 0; j < SizeOfBand; j++) {
                        lineData[dataPos + j] = data[arrPos + j];
                    }
                }

                // save line
                this[x] = lineData;
            }
            else if(Hdr.Interleave == EnumInterleave.bip) {
                // In BIP order the pixel's bands are contiguous, so they are written in place
                // through a view of just those bytes.
                var startPosition = x * (long)SizeOfLine + y * Bands * SizeOfBand;

                var stream = Raw.CreateViewStream(startPosition, Bands * SizeOfBand);
                byte* ptr_dst = null;
                stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                ptr_dst += stream.PointerOffset;

                // 每个波段的数据都在顺序位置
                for(int i = 0; i < Bands; i++) {
                    int arrPos = i * SizeOfBand;
                    for(int j = 0; j < SizeOfBand; j++) {
                        ptr_dst[arrPos + j] = data[arrPos + j];
                    }
                }
                stream.SafeMemoryMappedViewHandle.ReleasePointer();
                stream.Dispose();
            }
            else {
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// 设置一个一个点的数据
        /// </summary>
        /// <param name="point"></param>
        /// <param name="data"></param>
        public void SetPointData(Point point, byte[] data) => SetPointData(point.X, point.Y, data);
        /// <summary>
        /// 设置一个一个点的数据
        /// </summary>
        /// <param name="point"></param>
        /// <param name="data"></param>
        public void SetPointData(PointF point, byte[] data) => SetPointData((int)point.X, (int)point.Y, data);
        /// <summary>
        /// 获取某一点的数据
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public byte[] GetPointData(Point point) => GetPointData(point.X, point.Y);
        /// <summary>
        /// 获取某一点的数据
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public byte[] GetPointData(PointF point) => GetPointData((int)point.X, (int)point.Y);

        //==============================================================================================================
        #region 索引器
        /// <summary>
        /// 行列索引, 用于获取一行数据和设置一行数据
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public byte[] this[int index] {
            // Reads and writes whole lines of raw bytes. The getter returns a copy, and the setter
            // copies the given array in, which must be exactly SizeOfLine bytes.
            get => GetLineData(index);
            set {
                AddLineData(index, value);
            }
        }
        /// <summary>
        /// 用于获取某点数据
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public unsafe float[] this[int x, int y] {
            // Decodes one pixel into floats, one per band, using the element type chosen by
            // DataType. A DataType outside 0, 1, 4, 12 and 14 leaves every value at 0.
            get {
                if(x < 0 || y < 0 || x >= Lines || y >= Samples) throw new IndexOutOfRangeException();
                // In BIL order the typed pointer is offset by y and stepped by i * Samples
                // elements, not bytes, so the pointer type supplies the element width. For UInt16
                // data with Samples 100, band 3 of sample 7 is element 307, which is byte 614.
                if(Hdr.Interleave == EnumInterleave.bil) {
                    float[] values = new float[Bands];

                    var startPosition = x * (long)SizeOfLine;
                    var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                    byte* ptr_dst = null;
                    stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                    ptr_dst += stream.PointerOffset;
                    // 从不同行读取信息
                    for(int i = 0; i < Bands; i++) {
                        if(DataType == 4) {
                            // 获取不同像素值 float型
                            float* ptr = (float*)ptr_dst;
                            values[i] = (ptr + y)[i * Samples];
                        }
                        else if(DataType == 12 || DataType == 14) {
                            // 获取不同像素值 ushort型
                            UInt16* ptr = (UInt16*)ptr_dst;
                            values[i] = (ptr + y)[i * Samples];
                        }
                        else if(DataType == 1 || DataType == 0) {
                            // 获取不同像素值 byte型
                            values[i] = (ptr_dst + y)[i * Samples];
                        }
                        
                    }
                    stream.SafeMemoryMappedViewHandle.ReleasePointer();
                    stream.Dispose();

                    return values;
                }
                else if(Hdr.Interleave == EnumInterleave.bip) {
                    float[] values = new float[Bands];

                    var startPosition = x * (long)SizeOfLine + y * Bands * SizeOfBand;
                    var stream = Raw.CreateViewStream(startPosition, Bands * SizeOfBand);
                    byte* ptr_dst = null;
                    stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                    ptr_dst += stream.PointerOffset;
                    // 每个波段的数据都在顺序位置
                    for(int i = 0; i < Bands; i++) {
                        if(DataType == 4) {
                            // 获取不同像素值 float型
                            float* ptr = (float*)ptr_dst;
                            values[i] = ptr[i];
                        }
                        else if(DataType == 12 || DataType == 14) {
                            // 获取不同像素值 ushort型
                            UInt16* ptr = (UInt16*)ptr_dst;
                            values[i] = ptr[i];
                        }
                        else if(DataType == 1 || DataType == 0) {
                            // 获取不同像素值 byte型
                            values[i] = ptr_dst[i];
                        }
                    }
                    stream.SafeMemoryMappedViewHandle.ReleasePointer();
                    stream.Dispose();

                    return values;
                }
                else {
                    throw new NotImplementedException();
                }
            }
        }
        /// <summary>
        /// 用于根据点获取某点数据 作用同上
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public float[] this[Point point] => this[point.X, point.Y];
        /// <summary>
        /// 用于根据点获取某点数据 作用同上
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public float[] this[PointF point] => this[(int)point.X, (int)point.Y];
        #endregion
        //==============================================================================================================
        #region 遍历式
        /// <summary>
        /// 遍历式 单线程
        /// </summary>
        /// <param name="index"></param>
        /// <param name="data"></param>
        public void For(List<Point> points, Action<int, int, float[]> action) {
            // Each point is read through the float indexer, so every point maps and releases its
            // own view. X is the line and Y is the sample, and points outside the image throw.
            foreach(var point in points) {
                action?.Invoke(point.X, point.Y, this[point]);
            }
        }
        /// <summary>
        /// 遍历式 多线程 CancellationTokenSource
        /// </summary>
        /// <param name="points"></param>
        /// <param name="action"></param>
        /// <param name="cts"></param>
        public unsafe void ParallelFor(List<Point> points, Action<int, int, float[]> action, int[] supportBands= null, CancellationTokenSource cts = null) {
            // Points are grouped by line on the calling thread before any worker starts, because
            // Dictionary does not support concurrent writes. Each worker then maps its line once
            // and serves all of that line's points. A point listed twice is visited twice.
            try {
                // 多线程任务参数
                var option = new ParallelOptions();
                if(cts != null) {
                    option.CancellationToken = cts.Token;
                }
                //  按行分类
                var data = new Dictionary<int, List<int>>();
                points.ForEach(point => {
                    if(!data.ContainsKey(point.X))
                        data.Add(point.X, new List<int>());
                    data[point.X].Add(point.Y);
                });

                // 开始多线程任务
                Parallel.ForEach(data, option, pair => {
                    var lineIndex = pair.Key;
                    var samples = pair.Value;
                    // 把一行的数据加载进内存
                    var startPosition = lineIndex * (long)SizeOfLine;
                    // Offsets below follow the BIL layout, element y + band * Samples within the
                    // line, whatever Hdr.Interleave says.
                    var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                    byte* ptr_dst = null;
                    stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                    ptr_dst += stream.PointerOffset;
                    
                    for(int i = 0; i < samples.Count; i++) {
                        int y = samples[i];
                        // The bounds check runs per point inside the worker. An exception thrown
                        // here reaches the caller wrapped by Parallel.ForEach, not through the
                        // cancellation handler below.
                        if(lineIndex < 0 || y < 0 || lineIndex >= Lines || y >= Samples) throw new IndexOutOfRangeException();
                        float[] values;
                        // 只计算选定波段
                        if(supportBands != null && supportBands.Length != 0) {
                            // A non-empty supportBands chooses the bands and their order: with {5,
                            // 2}, values[0] is band 5 and values[1] is band 2. Null or empty falls
                            // back to all bands.
                            values = new float[supportBands.Length];
                            for(int j = 0; j < supportBands.Length; j++) {
                                var k = supportBands[j];
                                if(DataType == 4) {
                                    // 计算不同波段的位置指针动态获取像素值 float型
                                    float* ptr = (float*)ptr_dst;
                                    values[j] = (ptr + y)[k * Samples];
                                }
                                else if(DataType == 12 || DataType == 14) {
                                    // 计算不同波段的位置指针动态获取像素值 ushort型
                                    UInt16* ptr = (UInt16*)ptr_dst;
                                    values[j] = (ptr + y)[k * Samples];
                                }
                                else if(DataType == 1 || DataType == 0) {
                                    // 计算不同波段的位置指针动态获取像素值 byte型
                                    values[j] = (ptr_dst + y)[k * Samples];
                                }
                            }
                        }
                        else {
                            values = new float[Bands];
                            for(int j = 0; j < Bands; j++) {
                                if(DataType == 4) {
                                    // 计算不同波段的位置指针动态获取像素值 float型
                                    float* ptr = (float*)ptr_dst;
                                    values[j] = (ptr + y)[j * Samples];
                                }
                                else if(DataType == 12 || DataType == 14) {
                                    // 计算不同波段的位置指针动态获取像素值 ushort型
                                    UInt16* ptr = (UInt16*)ptr_dst;
                                    values[j] = (ptr + y)[j * Samples];
                                }
                                else if(DataType == 1 || DataType == 0) {
                                    // 计算不同波段的位置指针动态获取像素值 byte型
                                    values[j] = (ptr_dst + y)[j * Samples];
                                }
                            }
                        }
                        // The action runs on worker threads, possibly several at once and in no
                        // fixed line order, so it must be thread-safe. It is invoked directly
                        // here, so it must not be null.
                        action.Invoke(lineIndex, y, values);
                    }

                    stream.SafeMemoryMappedViewHandle.ReleasePointer();
                    stream.Dispose();
                });
            }
            catch(OperationCanceledException) {
                // Cancelling cts stops Parallel.ForEach from starting more lines, and the
                // OperationCanceledException it throws ends here. Lines already in progress finish
                // their points first.
                Console.WriteLine("Calc Stop");
            }
        }
        /// <summary>
        /// 遍历式 单线程
        /// </summary>
        /// <param name="index"></param>
        /// <param name="points"></param>
        public void For(Point[] points, Action<int, int, float[]> action) {
            // Same behaviour as the list overload: one view per point, read through the float
            // indexer.
            foreach(var point in points) {
                action?.Invoke(point.X, point.Y, this[point]);
            }
        }
        /// <summary>
        /// 遍历式 多线程 CancellationTokenSource
        /// </summary>
        /// <param name="points"></param>
        /// <param name="action"></param>
        public unsafe void ParallelFor(Point[] points, Action<int, int, float[]> action, int[] supportBands = null, CancellationTokenSource cts = null) {
            try {
                // 多线程任务参数
                var option = new ParallelOptions();
                if(cts != null) {
                    option.CancellationToken = cts.Token;
                }
                //  按行分类
                var data = new Dictionary<int, List<int>>();
                // The array is grouped by line on the calling thread exactly as in the list
                // overload, and each worker then decodes its line in BIL order.
                foreach(var point in points) {
                    if(!data.ContainsKey(point.X))
                        data.Add(point.X, new List<int>());
                    data[point.X].Add(point.Y);
                }

                // 开始多线程任务
                Parallel.ForEach(data, option, pair => {
                    var lineIndex = pair.Key;
                    var samples = pair.Value;
                    // 把一行的数据加载进内存
                    var startPosition = lineIndex * (long)SizeOfLine;
                    var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                    byte* ptr_dst = null;
                    stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                    ptr_dst += stream.PointerOffset;

                    for(int i = 0; i < samples.Count; i++) {
                        int y = samples[i];
                        if(lineIndex < 0 || y < 0 || lineIndex >= Lines || y >= Samples) throw new IndexOutOfRangeException();
                        float[] values;
                        // 只计算选定波段
                        if(supportBands != null && supportBands.Length != 0) {
                            values = new float[supportBands.Length];
                            for(int j = 0; j < supportBands.Length; j++) {
                                var k = supportBands[j];
                                if(DataType == 4) {
                                    // 计算不同波段的位置指针动态获取像素值 float型
                                    float* ptr = (float*)ptr_dst;
                                    values[j] = (ptr + y)[k * Samples];
                                }
                                else if(DataType == 12 || DataType == 14) {
                                    // 计算不同波段的位置指针动态获取像素值 ushort型
                                    UInt16* ptr = (UInt16*)ptr_dst;
                                    values[j] = (ptr + y)[k * Samples];
                                }
                                else if(DataType == 1 || DataType == 0) {
                                    // 计算不同波段的位置指针动态获取像素值 byte型
                                    values[j] = (ptr_dst + y)[k * Samples];
                                }
                            }
                        }
                        else {
                            values = new float[Bands];
                            for(int j = 0; j < Bands; j++) {
                                if(DataType == 4) {
                                    // 计算不同波段的位置指针动态获取像素值 float型
                                    float* ptr = (float*)ptr_dst;
                                    values[j] = (ptr + y)[j * Samples];
                                }
                                else if(DataType == 12 || DataType == 14) {
                                    // 计算不同波段的位置指针动态获取像素值 ushort型
                                    UInt16* ptr = (UInt16*)ptr_dst;
                                    values[j] = (ptr + y)[j * Samples];
                                }
                                else if(DataType == 1 || DataType == 0) {
                                    // 计算不同波段的位置指针动态获取像素值 byte型
                                    values[j] = (ptr_dst + y)[j * Samples];
                                }
                            }
                        }
                        action.Invoke(lineIndex, y, values);
                    }
                    stream.SafeMemoryMappedViewHandle.ReleasePointer();
                    stream.Dispose();
                });
            }
            catch(OperationCanceledException) {
                Console.WriteLine("Calc Stop");
            }
        }

        /// <summary>
        /// 遍历式 单线程
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="action"></param>
        /// <param name="stepX"></param>
        /// <param name="stepY"></param>
        public unsafe void For(int x, int y, int width, int height, Action<int, int, float[]> action, int stepX = 1, int stepY = 1) {
            y = y < 0 ? 0 : y;
            x = x < 0 ? 0 : x;
            if(x < 0 || y < 0 || width <= 0 || height <= 0 || stepX <= 0 || stepY <= 0)
                throw new InvalidArgumentsException();
            int lineCount = Math.Min(width, Lines - x) / stepX;
            int sampleCount = Math.Min(height, Samples - y) / stepY;

            for(int _x = 0; _x < lineCount; _x++) {
                int lineIndex = x + _x * stepX;
                // 把一行的数据加载进内存
                var startPosition = lineIndex * (long)SizeOfLine;
                var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                byte* ptr_dst = null;
                stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                ptr_dst += stream.PointerOffset;
                
                for(int _y = 0; _y < sampleCount; _y++) {
                    int sample = y + _y * stepY;
                    float[] values = new float[Bands];
                    for(int i = 0; i < Bands; i++) {
                        // pos counts elements, not bytes, because each branch indexes a pointer
                        // typed to the element.
                        int pos = sample + i * Samples;
                        if(DataType == 4) {
                            // 计算不同波段的位置指针动态获取像素值 float型
                            float* ptr = (float*)ptr_dst;
                            values[i] = ptr[pos];
                        }
                        else if(DataType == 12 || DataType == 14) {
                            // 计算不同波段的位置指针动态获取像素值 ushort型
                            UInt16* ptr = (UInt16*)ptr_dst;
                            values[i] = ptr[pos];
                        }
                        else if(DataType == 1 || DataType == 0) {
                            // 计算不同波段的位置指针动态获取像素值 byte型
                            values[i] = ptr_dst[pos];
                        }
                    }
                    // The callback gets absolute line and sample indexes and a new array on each
                    // call, so it may keep the array.
                    action?.Invoke(lineIndex, sample, values);
                }
                stream.SafeMemoryMappedViewHandle.ReleasePointer();
                stream.Dispose();
            }
        }
        /// <summary>
        /// 遍历式 单线程
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="action"></param>
        /// <param name="stepX"></param>
        /// <param name="stepY"></param>
        public void For(Rectangle rect, Action<int, int, float[]> action, int stepX = 1, int stepY = 1) => For(rect.X, rect.Y, rect.Width, rect.Height, action, stepX, stepY);
        /// <summary>
        /// 遍历式 单线程
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="action"></param>
        /// <param name="stepX"></param>
        /// <param name="stepY"></param>
        public void For(RectangleF rect, Action<int, int, float[]> action, int stepX = 1, int stepY = 1) => For((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height, action, stepX, stepY);
        /// <summary>
        /// 遍历式 多线程 CancellationTokenSource
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="action"></param>
        /// <param name="stepX"></param>
        /// <param name="stepY"></param>
        public unsafe void ParallelFor(int x, int y, int width, int height, Action<int, int, float, float[]> action, int stepX = 1, int stepY = 1, int[] supportBands = null, CancellationTokenSource cts = null, Action cancel = null) {
            // Visits the same stepped grid as the single-threaded For, one line per Parallel.For
            // iteration, and also reports a completion fraction.
            try {
                y = y < 0 ? 0 : y;
                x = x < 0 ? 0 : x;
                if(x < 0 || y < 0 || width <= 0 || height <= 0 || stepX <= 0 || stepY <= 0)
                    throw new InvalidArgumentsException();
                int lineStartIndex = x;
                int sampleStartIndex = y;
                int lineCount = Math.Min(width, Lines - x) / stepX;
                int rangeSamples = Math.Min(height, Samples - y);
                int sampleCount = rangeSamples / stepY;
                int count = 0;
                // sum is the number of pixels in the grid, and all workers share count.
                // Interlocked.Increment gives each pixel its own count, so with 3 lines of 4
                // samples the sixth finished pixel reports 0.5. These fractions can arrive out of
                // order from different threads.
                int sum = lineCount * sampleCount;
                // 多线程任务参数
                var option = new ParallelOptions();
                if(cts != null) {
                    option.CancellationToken = cts.Token;
                }
                // Each iteration maps its own line view, so workers share no view or pointer.
                Parallel.For(0, lineCount, option, _x => {
                    // 定位线号
                    int lineIndex = lineStartIndex + _x * stepX;
                    // 把一行的数据加载进内存
                    var startPosition = lineIndex * (long)SizeOfLine;
                    var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                    byte* ptr_dst = null;
                    stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                    ptr_dst += stream.PointerOffset;

                    for(int _y = 0; _y < sampleCount; _y++) {
                        // 已监听任务取消的情况 则强制释放线程 
                        if(cts != null) {
                            if(cts.Token.IsCancellationRequested) {
                                stream.SafeMemoryMappedViewHandle.ReleasePointer();
                                stream.Dispose();
                                return;
                            }
                        }
                        // 定位列号
                        int sampleIndex = sampleStartIndex + _y * stepY;
                        float[] values;
                        // A non-empty supportBands chooses and orders the bands; null or empty
                        // reads every band. Positions use the BIL layout within the line.
                        if(supportBands != null && supportBands.Length != 0) {
                            values = new float[supportBands.Length];
                            for(int i = 0; i < supportBands.Length; i++) {
                                // 定位波段
                                int supportBand = supportBands[i];
                                // 定位位置
                                int pos1 = sampleIndex + supportBand * Samples; // 不同行列定位
                                if(DataType == 4) {
                                    // 计算不同波段的位置指针动态获取像素值 float型
                                    float* ptr = (float*)ptr_dst;
                                    values[i] = ptr[pos1];
                                }
                                else if(DataType == 12 || DataType == 14) {
                                    // 计算不同波段的位置指针动态获取像素值 ushort型
                                    UInt16* ptr = (UInt16*)ptr_dst;
                                    values[i] = ptr[pos1];
                                }
                                else if(DataType == 1 || DataType == 0) {
                                    // 计算不同波段的位置指针动态获取像素值 byte型
                                    values[i] = ptr_dst[pos1];
                                }
                            }
                        }
                        else {
                            values = new float[Bands];
                            for(int i = 0; i < Bands; i++) {
                                // 定位波段
                                // 定位位置
                                int pos1 = sampleIndex + i * Samples; // 不同行列定位
                                if(DataType == 4) {
                                    // 计算不同波段的位置指针动态获取像素值 float型
                                    float* ptr = (float*)ptr_dst;
                                    values[i] = ptr[pos1];
                                }
                                else if(DataType == 12 || DataType == 14) {
                                    // 计算不同波段的位置指针动态获取像素值 ushort型
                                    UInt16* ptr = (UInt16*)ptr_dst;
                                    values[i] = ptr[pos1];
                                }
                                else if(DataType == 1 || DataType == 0) {
                                    // 计算不同波段的位置指针动态获取像素值 byte型
                                    values[i] = ptr_dst[pos1];
                                }
                            }
                        }

                        // 完成度计算
                        action?.Invoke(lineIndex, sampleIndex, Interlocked.Increment(ref count) * 1f / sum, values);
                    }
                    stream.SafeMemoryMappedViewHandle.ReleasePointer();
                    stream.Dispose();
                });
            }
            catch(OperationCanceledException) {
                // The caller's cancel hook runs once Parallel.For reports cancellation. Callbacks
                // made before that point have already happened and are not undone.
                cancel?.Invoke();
            }
        }
        /// <summary>
        /// 遍历式 多线程 按像素点分批读取模式
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="action"></param>
        /// <param name="binningX"></param>
        /// <param name="binningY"></param>
        /// <param name="supportBands"></param>
        /// <param name="cts"></param>
        /// <param name="cancel"></param>
        /// <exception cref="InvalidArgumentsException"></exception>
        public void ParallelFor(int x, int y, int width, int height, Action<List<Point>, float, List<float[]>> action, int binningX = 1, int binningY = 1, int[] supportBands = null, CancellationTokenSource cts = null, Action cancel = null) {
            // Reads pixels in blocks: lines are split into groups of binningX and samples into
            // groups of binningY, and each callback gets every pixel in one line group by one
            // sample group.
            try {
                y = y < 0 ? 0 : y;
                x = x < 0 ? 0 : x;
                if(x < 0 || y < 0 || width <= 0 || height <= 0 || binningX <= 0 || binningY <= 0)
                    throw new InvalidArgumentsException();

                // 多线程任务参数
                var option = new ParallelOptions();
                if(cts != null) {
                    option.CancellationToken = cts.Token;
                }

                // linesIndex
                var linesIndexList = new List<int[]>();
                // Example: x 10, width 7 and binningX 3 give [10,11,12] and [13,14,15], and the
                // remainder step below adds [16]. The range is not trimmed to the image here, so
                // every line index must be below Lines or GetLineData throws.
                for(int i = 0; i < width / binningX; i++) {
                    var linesIndex = new int[binningX];
                    for(int j = 0; j < binningX; j++) {
                        linesIndex[j] = x + i * binningX + j;
                    }
                    linesIndexList.Add(linesIndex);
                }
                // The leftover lines form one last, shorter group that starts at x + width - width
                // % binningX.
                if(width % binningX > 0) {
                    var linesIndex = new int[width % binningX];
                    for(int j = 0; j < width % binningX; j++) {
                        linesIndex[j] = x + width - width % binningX + j;
                    }
                    linesIndexList.Add(linesIndex);
                }
                // samplesIndex
                var samplesIndexList = new List<int[]>();
                for(int i = 0; i < height / binningY; i++) {
                    var samplesIndex = new int[binningY];
                    for(int j = 0; j < binningY; j++) {
                        samplesIndex[j] = y + i * binningY + j;
                    }
                    samplesIndexList.Add(samplesIndex);
                }
                // Samples are grouped the same way: y 0, height 5 and binningY 2 give [0,1], [2,3]
                // and then [4].
                if(height % binningY > 0) {
                    var samplesIndex = new int[height % binningY];
                    for(int j = 0; j < height % binningY; j++) {
                        samplesIndex[j] = y + height - height % binningY + j;
                    }
                    samplesIndexList.Add(samplesIndex);
                }

                // sum counts blocks, not pixels: 3 line groups by 2 sample groups give 6
                // callbacks, and the fourth one finished reports about 0.67.
                int sum = linesIndexList.Count * samplesIndexList.Count;
                int current = 0;
                // 开始多线程任务
                Parallel.ForEach(linesIndexList, option, linesIndex => {
                    // Each worker decodes every line of its group once through Numbers.ToFloat and
                    // reuses those arrays for all sample groups.
                    var lineValues = new List<float[]>();

                    // 把分组内各行的数据加载进内存
                    float[] getLineData(int lineIndex) => Tools.Numbers.ToFloat(GetLineData(lineIndex), DataType);
                    lineValues.AddRange(linesIndex.Select(getLineData));

                    // 进行分块平均
                    foreach(var samplesIndex in samplesIndexList) {
                        // 结果集
                        var pixPoints = new List<Point>();
                        var pixValues = new List<float[]>();
                        // Points and values are filled in the same order, lines outer and samples
                        // inner, so pixPoints[n] belongs to pixValues[n].
                        for(int i = 0; i < linesIndex.Length; i++) {
                            foreach(var yy in samplesIndex) {
                                // 点
                                var pixPoint = new Point(linesIndex[i], yy);
                                // 值
                                var pixValue = new float[supportBands == null ? Bands : supportBands.Length];
                                // Here only a null supportBands means all bands; an empty array
                                // gives zero-length value arrays. Indexing yy + k * Samples reads
                                // the decoded line in BIL order.
                                for(int j = 0; j < pixValue.Length; j++) {
                                    try {
                                        var k = supportBands == null ? j : supportBands[j];
                                        pixValue[j] = lineValues[i][yy + k * Samples];
                                    }
                                    catch(Exception) {
                                        throw;
                                    }
                                }
                                pixPoints.Add(pixPoint);
                                pixValues.Add(pixValue);
                            }
                        }
                        // Called concurrently from workers; the lists are new for each block, so
                        // the callback may keep them.
                        action?.Invoke(pixPoints, Interlocked.Increment(ref current) * 1.0f / sum, pixValues);
                    }
                });
            }
            catch(OperationCanceledException) {
                cancel?.Invoke();
            }
        }
        /// <summary>
        /// 遍历式 多线程 按像素点分批读取模式
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="action"></param>
        /// <param name="binningX"></param>
        /// <param name="binningY"></param>
        /// <param name="supportBands"></param>
        /// <param name="cts"></param>
        /// <param name="cancel"></param>
        public void ParallelFor(Rectangle rect, Action<List<Point>, float, List<float[]>> action, int binningX = 1, int binningY = 1, int[] supportBands = null, CancellationTokenSource cts = null, Action cancel = null) => ParallelFor(rect.X, rect.Y, rect.Width, rect.Height, action, binningX, binningY, supportBands, cts, cancel);
        /// <summary>
        /// 遍历式 多线程 CancellationTokenSource
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="action"></param>
        /// <param name="stepX"></param>
        /// <param name="stepY"></param>
        public void ParallelFor(Rectangle rect, Action<int, int, float, float[]> action, int stepX = 1, int stepY = 1, int[] supportBands = null, CancellationTokenSource cts = null, Action cancel = null) => ParallelFor(rect.X, rect.Y, rect.Width, rect.Height, action, stepX, stepY, supportBands, cts, cancel);
        /// <summary>
        /// 遍历式 多线程 CancellationTokenSource
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="action"></param>
        /// <param name="stepX"></param>
        /// <param name="stepY"></param>
        public void ParallelFor(RectangleF rect, Action<int, int, float, float[]> action, int stepX = 1, int stepY = 1, int[] supportBands = null, CancellationTokenSource cts = null, Action cancel = null) => ParallelFor((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height, action, stepX, stepY, supportBands, cts, cancel);
        /// <summary>
        /// 带处理函数的多线程模式 CancellationTokenSource
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="action"></param>
        /// <param name="supportBands"></param>
        /// <param name="cts"></param>
        /// <param name="cancel"></param>
        /// <exception cref="InvalidArgumentsException"></exception>
        public void ParallelForWithHandle(int x, int y, int width, int height, Func<int, int, float, float[], float[]> action, CancellationTokenSource cts = null, Action cancel = null) {
            // Edits the image in place. Each pixel's band vector goes to the function, and the
            // vector it returns replaces that pixel in the file. There is no step parameter, so
            // every pixel in the range is visited.
            try {
                y = y < 0 ? 0 : y;
                x = x < 0 ? 0 : x;
                if(x < 0 || y < 0 || width <= 0 || height <= 0)
                    throw new InvalidArgumentsException();

                int lineStartIndex = x;
                int sampleStartIndex = y;
                // The rectangle is trimmed to the image; a start past the end gives no lines.
                int lineCount = Math.Min(width, Lines - x);
                int sampleCount = Math.Min(height, Samples - y);
                int count = 0;
                int sum = lineCount * sampleCount;
                // 多线程任务参数
                var option = new ParallelOptions();
                if(cts != null) {
                    option.CancellationToken = cts.Token;
                }

                Parallel.For(0, lineCount, option, _x => {
                    int lineIndex = lineStartIndex + _x;
                    // 把一行的数据加载进内存
                    var lineData = Tools.Numbers.ToFloat(this[lineIndex], Hdr.DataType);
                    // Edits go into a clone of the decoded line, so samples outside the rectangle
                    // keep their decoded values when the line is written back.
                    var handledLineData = (float[])lineData.Clone();
                    for(int i = 0; i < sampleCount; i++) {
                        int sampleIndex = sampleStartIndex + i;
                        // The function must return at least Bands values; only the first Bands are
                        // stored.
                        float[] handledData, data = new float[Hdr.Bands];

                        // 提取每个波段的数据
                        for(int j = 0; j < Hdr.Bands; j++) {
                            // BSQ模式 因为该数据已读取进内存 所以采用内存指针方式进行读值
                            data[j] = lineData[sampleIndex + j * Hdr.Samples];
                        }


                        // 进行数据处理 完成度计算
                        handledData = action.Invoke(lineIndex, sampleIndex, Interlocked.Increment(ref count) * 1f / sum, data);

                        // 把处理好的数据存进结果集
                        for(int j = 0; j < Hdr.Bands; j++) {
                            // BSQ模式 因为该数据已读取进内存 所以采用内存指针方式进行读值
                            handledLineData[sampleIndex + j * Hdr.Samples] = handledData[j];
                        }
                    }
                    // Each worker writes only its own line, so no two workers write the same
                    // bytes. The line is re-encoded through Numbers.ToByte in the file's DataType
                    // and stored through the indexer. Lines written before a cancellation stay
                    // changed.
                    this[lineIndex] = Tools.Numbers.ToByte(handledLineData, DataType);
                });
            }
            catch(OperationCanceledException) {
                cancel?.Invoke();
            }
        }
        /// <summary>
        /// 带处理函数的多线程模式 CancellationTokenSource
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="action"></param>
        /// <param name="cts"></param>
        /// <param name="cancel"></param>
        public void ParallelForWithHandle(Rectangle rect, Func<int, int, float, float[], float[]> action, CancellationTokenSource cts = null, Action cancel = null) => ParallelForWithHandle(rect.X, rect.Y, rect.Width, rect.Height, action, cts, cancel);
        /// <summary>
        /// 带处理函数的多线程模式 CancellationTokenSource
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="action"></param>
        /// <param name="cts"></param>
        /// <param name="cancel"></param>
        public void ParallelForWithHandle(RectangleF rect, Func<int, int, float, float[], float[]> action, CancellationTokenSource cts = null, Action cancel = null) => ParallelForWithHandle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height, action, cts, cancel);

        #endregion
        //==============================================================================================================
        #region 遍历矩阵
        /// <summary>
        /// 遍历式 单线程
        /// </summary>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <param name="action"></param>
        /// <param name="step"></param>
        /// <exception cref="InvalidArgumentsException"></exception>
        public unsafe void ForFrame(int start, int count, Action<int, Byte[]> action, int step = 1) {
            if(start < 0 || count <= 0 || step <= 0)
                throw new InvalidArgumentsException();

            int frameCount = count / step;
            for(int _x = 0; _x < frameCount; _x++) {
                int lineIndex = start + _x * step;
                // 把一行的数据加载进内存
                var startPosition = lineIndex * (long)SizeOfLine;
                var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                byte* ptr_dst = null;
                stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                ptr_dst += stream.PointerOffset;

                // 拷贝内存
                byte[] lineData = new byte[SizeOfLine];
                // Marshal.Copy fills a new array, so the callback owns its bytes and may keep
                // them. The callback runs while the view is still open.
                Marshal.Copy((IntPtr)ptr_dst, lineData, 0, SizeOfLine);
                action?.Invoke(lineIndex, lineData);
                stream.SafeMemoryMappedViewHandle.ReleasePointer();
                stream.Dispose();
            }
        }
        /// <summary>
        /// 遍历式 多线程
        /// </summary>
        /// <param name="rectangle"></param>
        /// <param name="action"></param>
        /// <param name="step"></param>
        /// <param name="cts"></param>
        /// <param name="cancel"></param>
        public void ParallelForFrame(Rectangle rectangle, Action<int, float, Byte[]> action, int step = 1, CancellationTokenSource cts = null, Action cancel = null) => ParallelForFrame(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, action, step, cts, cancel);
        /// <summary>
        /// 遍历式 多线程
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="action"></param>
        /// <param name="step"></param>
        /// <param name="cts"></param>
        /// <param name="cancel"></param>
        /// <exception cref="InvalidArgumentsException"></exception>
        public unsafe void ParallelForFrame(int x, int y, int width, int height, Action<int, float, Byte[]> action, int step = 1, CancellationTokenSource cts = null, Action cancel = null) {
            // Hands out each stepped line, cut to the chosen sample range, as a compact raw buffer
            // ordered band by band, along with a progress fraction.
            try {
                y = y < 0 ? 0 : y;
                x = x < 0 ? 0 : x;
                if(x < 0 || y < 0 || width <= 0 || height <= 0)
                    throw new InvalidArgumentsException();

                int lineStartIndex = x;
                // lineCount trims the width to the image and divides by step, as in the other
                // stepped loops; samples in the range are all taken, with no stride.
                int lineCount = Math.Min(width, Lines - x) / step;
                int sampleCount = Math.Min(height, Samples - y);
                int count = 0;
                // sum is the number of elements in each output buffer, Bands * sampleCount, not a
                // pixel total.
                int sum = Bands * sampleCount;
                // 多线程任务参数
                var option = new ParallelOptions();
                if(cts != null) {
                    option.CancellationToken = cts.Token;
                }
                Parallel.For(0, lineCount, option, _x => {
                    // Once the token is cancelled, each remaining iteration returns at once
                    // without reading anything.
                    if(cts != null) {
                        if(cts.Token.IsCancellationRequested) {
                            return;
                        }
                    }
                    // The counter moves when a line starts, so the fraction current / lineCount
                    // tracks lines begun and reaches 1 at the last one.
                    int current = Interlocked.Increment(ref count);
                    int lineIndex = lineStartIndex + _x * step;
                    // 把一行的数据加载进内存
                    var startPosition = lineIndex * (long)SizeOfLine;
                    var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                    byte* ptr_src = null;
                    stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_src);
                    ptr_src += stream.PointerOffset;
                    // 拷贝内存
                    byte[] lineData = new byte[SizeOfLine];
                    Marshal.Copy((IntPtr)ptr_src, lineData, 0, SizeOfLine);

                    // 根据选定区域选择内存
                    byte[] sampleData = new byte[sum * Hdr.SizeOfBand];
                    for(int i = 0; i < sampleCount; i++) {
                        for(int j = 0; j < Bands; j++) {
                            // Packs a BIL sub-line of sampleCount samples: sample i of band j goes
                            // to (i + j * sampleCount) * SizeOfBand, read from (i + y + j *
                            // Samples) * SizeOfBand. Example: with sampleCount 3, Samples 10, y 4
                            // and SizeOfBand 2, sample 1 of band 1 comes from byte 30 and lands at
                            // byte 8.
                            int targetPos = (i + j * sampleCount) * Hdr.SizeOfBand;
                            int actualPos = (i + y + j * Samples) * Hdr.SizeOfBand;
                            for(int a = 0; a < Hdr.SizeOfBand; a++) {
                                sampleData[targetPos + a] = lineData[actualPos + a];
                            }
                        }
                    }
                    // The callback runs on worker threads, possibly concurrently and in any line
                    // order.
                    action?.Invoke(lineIndex, current * 1f / lineCount, sampleData);
                    stream.SafeMemoryMappedViewHandle.ReleasePointer();
                    stream.Dispose();
                });
            }
            catch(OperationCanceledException) {
                cancel?.Invoke();
            }
        }
        /// <summary>
        /// 遍历矩阵式 并行
        /// </summary>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <param name="action"></param>
        /// <param name="step"></param>
        /// <param name="cts"></param>
        /// <exception cref="InvalidArgumentsException"></exception>
        public unsafe void ParallelForFrame(int start, int count, Action<int, Byte[]> action, int step = 1, CancellationTokenSource cts = null, Action cancel = null) {
            // Parallel version of ForFrame. It picks the same frame count and lines, but the
            // callbacks run concurrently and in no fixed order.
            try {
                if(start < 0 || count <= 0 || step <= 0)
                    throw new InvalidArgumentsException();

                int frameCount = count / step;
                // 多线程任务参数
                var option = new ParallelOptions();
                if(cts != null) {
                    option.CancellationToken = cts.Token;
                }
                Parallel.For(0, frameCount, option, _x => {
                    // Once the token is cancelled, the remaining iterations return without mapping
                    // their line.
                    if(cts != null) {
                        if(cts.Token.IsCancellationRequested) {
                            return;
                        }
                    }
                    int lineIndex = start + _x * step;
                    // 把一行的数据加载进内存
                    var startPosition = lineIndex * (long)SizeOfLine;
                    var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                    byte* ptr_dst = null;
                    stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                    ptr_dst += stream.PointerOffset;

                    // 拷贝内存
                    byte[] lineData = new byte[SizeOfLine];
                    Marshal.Copy((IntPtr)ptr_dst, lineData, 0, SizeOfLine);
                    // 提供拷贝的内存
                    action?.Invoke(lineIndex, lineData);

                    // 释放资源
                    stream.SafeMemoryMappedViewHandle.ReleasePointer();
                    stream.Dispose();
                });
            }
            catch(OperationCanceledException) {
                cancel?.Invoke();
            }
        }
        /// <summary>
        /// 遍历帧式 并行 CancellationTokenSource
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="action"></param>
        /// <param name="supportBnads"></param>
        /// <param name="interval"></param>
        /// <param name="cts"></param>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="IndexOutOfRangeException"></exception>
        public unsafe void ParallelForFrame(Rectangle rect, Action<int, byte[]> action, int[] supportBnads = null, Action<float, bool> onProgress = null, int interval = 10, CancellationTokenSource cts = null, Action cancel = null, bool frameBandFirst = false) {
            // A null band list means every band in file order, from 0 to Bands - 1.
            if(supportBnads == null) {
                supportBnads = new int[Bands];
                for(int i = 0; supportBnads.Length > i; i++) {
                    supportBnads[i] = i;
                }
            }
            // The rectangle must lie wholly inside the image: X and Right within Lines, and Y and
            // Bottom within Samples. X runs along lines and Y runs along samples.
            if(rect.X < 0 || rect.X >= Lines || rect.Right > Lines || rect.Y < 0 || rect.Y >= Samples || rect.Bottom > Samples) {
                throw new ArgumentException("Rect out of range");
            }
            // Every band number must be below Bands.
            for(int i = 0; i < supportBnads.Length; i++) {
                if(supportBnads[i] >= Bands) {
                    throw new IndexOutOfRangeException("SupportBands out of range bands");
                }
            }
            int count = 0;
            // 多线程任务参数
            var option = new ParallelOptions();
            if(cts != null) {
                option.CancellationToken = cts.Token;
            }

            try {
                int bands = supportBnads.Length;
                int startX = rect.X, startY = rect.Y, width = rect.Width, height = rect.Height;
                // x is the position inside the rectangle, from 0 to width - 1, and that relative
                // index is what the callback receives; the source line is x + startX.
                Parallel.For(0, width, option, x => {
                    // 把x一整行的数据加载进内存
                    var startPosition = (x + startX) * (long)SizeOfLine;
                    var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                    byte* ptr_dst = null;
                    stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                    ptr_dst += stream.PointerOffset;
                    // 按行列把数据分割到以y为波段的帧
                    byte[] frameData = new byte[SizeOfBand * bands * height];
                    for(int i = 0; i < bands; i++) {
                        for(int j = 0; j < height; j++) {
                            if(cts != null) {
                                if(cts.Token.IsCancellationRequested) {
                                    stream.SafeMemoryMappedViewHandle.ReleasePointer();
                                    stream.Dispose();
                                    return;
                                }

                            }
                            int actualPos = (j + startY + supportBnads[i] * Samples) * SizeOfBand;
                            // frameBandFirst places a sample's bands together at (i + j * bands);
                            // otherwise each band's samples sit together at (j + i * height).
                            // Example with bands 2, height 3 and SizeOfBand 1: sample 1 of band 0
                            // goes to byte 2 when true and byte 1 when false.
                            int targetPos = frameBandFirst ? (i + j * bands) * SizeOfBand : (j + i * height) * SizeOfBand;
                            for(int k = 0; k < SizeOfBand; k++) {
                                frameData[targetPos + k] = ptr_dst[actualPos + k];
                            }
                        }
                    }

                    action.Invoke(x, frameData);
                    stream.SafeMemoryMappedViewHandle.ReleasePointer();
                    stream.Dispose();

                    // 进度控制
                    int current = Interlocked.Increment(ref count);
                    // Progress fires on every interval-th finished line as a percentage of the
                    // rectangle width, so interval must not be 0. With width 50 and interval 10 it
                    // reports 20, 40 and so on, as threads finish.
                    if(current % interval == 0) {
                        onProgress?.Invoke(current * 100f / rect.Width, false);
                    }
                });
                // The final call with 100 and true comes only after every line is done, and it is
                // skipped when cancellation throws.
                onProgress?.Invoke(100, true);
            }
            catch(OperationCanceledException) {
                cancel?.Invoke();
            }
        }
        /// <summary>
        /// 遍历帧式 带返回模式 CancellationTokenSource
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="hdr"></param>
        /// <param name="action"></param>
        /// <param name="onProgress"></param>
        /// <param name="interval"></param>
        /// <param name="cts"></param>
        /// <exception cref="Exception"></exception>
        public unsafe void SaveWithHandlePixel(string filename, HDR hdr, Func<int, int, float[], float[]> action, Action<float, bool> onProgress = null, int interval = 10, CancellationTokenSource cts = null, Action cancel = null) {
            // The output header must match this image's line and sample counts; its band count and
            // DataType may differ.
            if(hdr.Lines != Lines || hdr.Samples != Samples) {
                throw new Exception($"Invalid Hdr Shape: {Lines} * {Samples} -> {hdr.Lines} * {hdr.Samples}");
            }
            if((filename.EndsWith(".hdr") || filename.EndsWith(".spe") || filename.EndsWith(".dat") || filename.EndsWith(".gps"))) {
                filename = filename.Substring(0, filename.Length - 4);
            }
            var hdrFilename = filename + ".hdr";
            var speFilename = filename + ".spe";
            // The file is created empty and then mapped with FileMode.Create at hdr.Size bytes,
            // which sets the whole output size up front.
            File.Create(speFilename).Close();
            int count = 0;
            // The output map is named "tmp" except on Linux, where it is left unnamed.
            var mapName = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? null : "tmp";
            var nRaw = MemoryMappedFile.CreateFromFile(speFilename, FileMode.Create, mapName, hdr.Size);

            // 多线程任务参数
            var option = new ParallelOptions() {
                MaxDegreeOfParallelism = Math.Max(Environment.ProcessorCount - 1, 1)
            };
            if(cts != null) {
                option.CancellationToken = cts.Token;
            }
            try {
                // One worker fewer than the processor count is used, with a minimum of one. Each
                // iteration maps source line x and output line x, each with its own header's line
                // size.
                Parallel.For(0, Lines, option, x => {
                    // 提取一行数据
                    var startPosition = x * (long)SizeOfLine;
                    var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                    byte* ptr_dst = null;
                    stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                    ptr_dst += stream.PointerOffset;

                    var _startPosition = x * (long)hdr.SizeOfLine;
                    var _stream = nRaw.CreateViewStream(_startPosition, hdr.SizeOfLine);
                    byte* _ptr_dst = null;
                    _stream.SafeMemoryMappedViewHandle.AcquirePointer(ref _ptr_dst);
                    _ptr_dst += _stream.PointerOffset;
                    for(int y = 0; y < Samples; y++) {
                        // Cancellation is checked for each sample. Both views are released before
                        // returning, and lines already written stay in the output.
                        if(cts != null) {
                            if(cts.Token.IsCancellationRequested) {
                                stream.SafeMemoryMappedViewHandle.ReleasePointer();
                                stream.Dispose();
                                _stream.SafeMemoryMappedViewHandle.ReleasePointer();
                                _stream.Dispose();
                                return;
                            }
                        }
                        var values = new float[Bands];
                        for(int i = 0; i < Bands; i++) {
                            int pos = y + i * Samples;
                            if(DataType == 4) {
                                // 计算不同波段的位置指针动态获取像素值 float型
                                float* ptr = (float*)ptr_dst;
                                values[i] = ptr[pos];
                            }
                            else if(DataType == 12 || DataType == 14) {
                                // 计算不同波段的位置指针动态获取像素值 ushort型
                                UInt16* ptr = (UInt16*)ptr_dst;
                                values[i] = ptr[pos];
                            }
                            else if(DataType == 1 || DataType == 0) {
                                // 计算不同波段的位置指针动态获取像素值 byte型
                                values[i] = ptr_dst[pos];
                            }
                        }
                        // The function may return any number of values. Value i goes to element y
                        // + i * Samples of the output line in hdr's type, and the UInt16 and byte
                        // casts drop the fraction, so 3.7 is stored as 3.
                        var newValues = action.Invoke(x, y, values);
                        for(int i = 0; i < newValues.Length; i++) {
                            if(hdr.DataType == 4) {
                                // 计算不同波段的位置指针动态获取像素值 float型
                                float* ptr = (float*)_ptr_dst;
                                (ptr + y)[i * Samples] = newValues[i];
                            }
                            else if(hdr.DataType == 12 || hdr.DataType == 14) {
                                // 计算不同波段的位置指针动态获取像素值 ushort型
                                UInt16* ptr = (UInt16*)_ptr_dst;
                                (ptr + y)[i * Samples] = (UInt16)newValues[i];
                            }
                            else if(hdr.DataType == 1 || hdr.DataType == 0) {
                                // 计算不同波段的位置指针动态获取像素值 byte型
                                (_ptr_dst + y)[i * Samples] = (byte)newValues[i];
                            }
                        }
                    }

                    stream.SafeMemoryMappedViewHandle.ReleasePointer();
                    stream.Dispose();
                    _stream.SafeMemoryMappedViewHandle.ReleasePointer();
                    _stream.Dispose();

                    // 进度控制
                    int current = Interlocked.Increment(ref count);
                    // Progress is reported every interval-th finished line as a percentage of
                    // Lines; interval must not be 0.
                    if(current % interval == 0) {
                        onProgress?.Invoke(current * 100f / Lines, false);
                    }
                });
                // The header is saved only after every line is written, so on cancellation the
                // .spe data is left without this header being saved. The finally block disposes
                // the output map in every case.
                hdr.Save(hdrFilename);
                onProgress?.Invoke(100, true);
            }
            catch(OperationCanceledException) {
                cancel?.Invoke();
            }
            finally {
                nRaw.Dispose();
            }
        }
        /// <summary>
        /// 遍历帧式 带返回模式 CancellationTokenSource
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="hdr"></param>
        /// <param name="action"></param>
        /// <param name="rect"></param>
        /// <param name="supportBnads"></param>
        /// <param name="onProgress"></param>
        /// <param name="interval"></param>
        /// <param name="cts"></param>
        /// <exception cref="ArgumentException"></exception>
        public unsafe void SaveWithHandleFrame(string filename, HDR hdr, Func<int, byte[], byte[]> action, Rectangle rect, int[] supportBnads = null, Action<float, bool> onProgress = null, int interval = 10, CancellationTokenSource cts = null, Action cancel = null) {
            // A null band list means every band in file order.
            if(supportBnads == null) {
                supportBnads = new int[Bands];
                for(int i = 0; supportBnads.Length > i; i++) {
                    supportBnads[i] = i;
                }
            }
            if(rect.X < 0 || rect.X >= Lines || rect.Right > Lines || rect.Y < 0 || rect.Y >= Samples || rect.Bottom > Samples) {
                throw new ArgumentException("Rect out of range");
            }
            // The output header needs at least rect.Width lines, exactly rect.Height samples, and
            // one band for each selected band.
            if(hdr.Lines < rect.Width || hdr.Samples != rect.Height) {
                throw new ArgumentException($"Invalid Hdr Shape: {Lines} * {Samples} -> {hdr.Lines} * {hdr.Samples}");
            }
            if(hdr.Bands != supportBnads.Length) {
                throw new ArgumentException("Invalid Hdr bands != supportBands count");
            }
            for(int i = 0; i < supportBnads.Length; i++) {
                if(supportBnads[i] >= Bands) {
                    throw new IndexOutOfRangeException("SupportBands out of range bands");
                }
            }
            if((filename.EndsWith(".hdr") || filename.EndsWith(".spe") || filename.EndsWith(".dat") || filename.EndsWith(".gps"))) {
                filename = filename.Substring(0, filename.Length - 4);
            }
            var hdrFilename = filename + ".hdr";
            var speFilename = filename + ".spe";
            File.Create(speFilename).Close();
            // As in SaveWithHandlePixel, the empty file is grown to hdr.Size by mapping it, named
            // "tmp" except on Linux.
            var nRaw = MemoryMappedFile.CreateFromFile(speFilename, FileMode.Create, RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? null : "tmp", hdr.Size);
            int count = 0;
            // 多线程任务参数
            var option = new ParallelOptions();
            if(cts != null) {
                option.CancellationToken = cts.Token;
            }
            try {
                // Output line x is built from source line rect.X + x for every line of the output
                // header. The callback's returned bytes are copied unchanged to the start of
                // output line x, so they must already be in hdr's element type and layout and no
                // longer than hdr.SizeOfLine.
                Parallel.For(0, hdr.Lines, option, x => {
                    // 提取一行数据
                    var startPosition = (x + rect.X) * (long)SizeOfLine;
                    var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                    byte* ptr_dst = null;
                    stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                    ptr_dst += stream.PointerOffset;

                    var _startPosition = x * (long)hdr.SizeOfLine;
                    var _stream = nRaw.CreateViewStream(_startPosition, hdr.SizeOfLine);
                    byte* _ptr_dst = null;
                    _stream.SafeMemoryMappedViewHandle.AcquirePointer(ref _ptr_dst);
                    _ptr_dst += _stream.PointerOffset;

                    // 数据截取
                    byte[] lineData = new byte[SizeOfBand * supportBnads.Length * rect.Height];
                    for(int i = 0; i < hdr.Bands; i++) {
                        for(int y = 0; y < hdr.Samples; y++) {
                            if(cts != null) {
                                if(cts.Token.IsCancellationRequested) {
                                    stream.SafeMemoryMappedViewHandle.ReleasePointer();
                                    stream.Dispose();
                                    _stream.SafeMemoryMappedViewHandle.ReleasePointer();
                                    _stream.Dispose();
                                    return;
                                }
                            }
                            for(int j = 0; j < SizeOfBand; j++) {
                                int _y = y + rect.Y;
                                int band = supportBnads[i];
                                int pos = (_y + band * Samples) * SizeOfBand;
                                lineData[(y + i * hdr.Samples) * SizeOfBand + j] = ptr_dst[pos + j];
                            }
                        }
                    }
                    // 执行用户操作
                    var newLineData = action.Invoke(x, lineData);
                    // 拷贝内存
                    Marshal.Copy(newLineData, 0, (IntPtr)_ptr_dst, newLineData.Length);
                    stream.SafeMemoryMappedViewHandle.ReleasePointer();
                    stream.Dispose();
                    _stream.SafeMemoryMappedViewHandle.ReleasePointer();
                    _stream.Dispose();

                    // 进度控制
                    int current = Interlocked.Increment(ref count);
                    if(current % interval == 0) {
                        onProgress?.Invoke(current * 100f / hdr.Lines, false);
                    }
                });

                hdr.Save(hdrFilename);
                onProgress?.Invoke(100f, true);
            }
            catch(OperationCanceledException) {
                cancel?.Invoke();
            }
            finally {
                nRaw.Dispose();
            }
        }
        /// <summary>
        /// 向Envi兼容性存储方式
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="hdr"></param>
        /// <param name="action"></param>
        /// <param name="rect"></param>
        /// <param name="supportBnads"></param>
        /// <param name="onProgress"></param>
        /// <param name="interval"></param>
        /// <param name="cts"></param>
        /// <exception cref="Exception"></exception>
        public unsafe void SaveCompatibleWithENVI(string filename, HDR hdr, Func<int, int, float[], float[]> action, Action<float, bool> onProgress = null, int interval = 10) {
            // Writes a transposed copy. Each source pixel's processed values land at output line y
            // and sample x, and the saved header swaps Lines and Samples to match. There is no
            // cancellation token.
            if(hdr.Lines != Lines || hdr.Samples != Samples) {
                throw new Exception($"Invalid Hdr Shape: {Lines} * {Samples} -> {hdr.Lines} * {hdr.Samples}");
            }
            if((filename.EndsWith(".hdr") || filename.EndsWith(".spe") || filename.EndsWith(".dat") || filename.EndsWith(".gps"))) {
                filename = filename.Substring(0, filename.Length - 4);
            }
            var hdrFilename = filename + ".hdr";
            var speFilename = filename + ".spe";
            File.Create(speFilename).Close();
            var nRaw = MemoryMappedFile.CreateFromFile(speFilename, FileMode.Create, RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? null : "tmp", hdr.Size);
            int count = 0;
            var option = new ParallelOptions();
            // At most three workers run, and all of them write through the one shared output view.
            option.MaxDegreeOfParallelism = 3;

            // 创建整个输出文件的视图
            var nRawStream = nRaw.CreateViewStream(0, hdr.Size);
            // One view over the whole output is opened before the loop and shared by every worker;
            // each worker writes its own pixels through nPtr. The view is released only after
            // Parallel.For returns.
            byte* nPtr = null;
            nRawStream.SafeMemoryMappedViewHandle.AcquirePointer(ref nPtr);
            nPtr += nRawStream.PointerOffset;
            Parallel.For(0, Lines, option, x => {
                // 提取一行数据
                var startPosition = x * (long)SizeOfLine;
                var stream = Raw.CreateViewStream(startPosition, SizeOfLine);
                byte* ptr_dst = null;
                stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr_dst);
                ptr_dst += stream.PointerOffset;

                for(int y = 0; y < Samples; y++) {
                    var values = new float[Bands];
                    for(int i = 0; i < Bands; i++) {
                        int pos = y + i * Samples;
                        if(DataType == 4) {
                            // 计算不同波段的位置指针动态获取像素值 float型
                            float* ptr = (float*)ptr_dst;
                            values[i] = ptr[pos];
                        }
                        else if(DataType == 12 || DataType == 14) {
                            // 计算不同波段的位置指针动态获取像素值 ushort型
                            UInt16* ptr = (UInt16*)ptr_dst;
                            values[i] = ptr[pos];
                        }
                        else if(DataType == 1 || DataType == 0) {
                            // 计算不同波段的位置指针动态获取像素值 byte型
                            values[i] = ptr_dst[pos];
                        }
                    }
                    var newValues = action.Invoke(x, y, values);
                    // 生成用于重写的内存位置 1对应2
                    (var x_, var y_) = Rotate90AndFlipHorizontal(x, y, Lines, Samples);
                    long writeOffsetBase = (long)x_ * hdr.Lines * hdr.Bands * hdr.SizeOfBand;

                    // Band i of a pixel is element i * hdr.Lines + y_ in BIL order. In the
                    // example, band 1 is element 5, which is byte 84. The byte branch adds the
                    // same count directly as bytes, matching one-byte elements.
                    for(int i = 0; i < newValues.Length; i++) {
                        if(hdr.DataType == 4) {
                            // 计算不同波段的位置指针动态获取像素值 float型
                            float* ptr = (float*)((long)nPtr + writeOffsetBase);
                            (ptr + i * hdr.Lines)[y_] = newValues[i];
                        }
                        else if(hdr.DataType == 12 || hdr.DataType == 14) {
                            // 计算不同波段的位置指针动态获取像素值 ushort型
                            UInt16* ptr = (UInt16*)((long)nPtr + writeOffsetBase);
                            (ptr + i * hdr.Lines)[y_] = (UInt16)newValues[i];
                        }
                        else if(hdr.DataType == 1 || hdr.DataType == 0) {
                            // 计算不同波段的位置指针动态获取像素值 byte型
                            *(byte*)((long)nPtr + writeOffsetBase + i * hdr.Lines + y_) = (byte)newValues[i];
                        }
                    }
                }

                stream.SafeMemoryMappedViewHandle.ReleasePointer();
                stream.Dispose();

                // 进度控制
                int current = Interlocked.Increment(ref count);
                if(current % interval == 0) {
                    onProgress?.Invoke(current * 100f / Lines, false);
                }
            });

            nRawStream.SafeMemoryMappedViewHandle.ReleasePointer();
            nRawStream.Dispose();

            // 先转换行列
            (hdr.Samples, hdr.Lines) = (hdr.Lines, hdr.Samples);
            hdr.Save(hdrFilename);
            onProgress?.Invoke(100, true);

            nRaw.Dispose();
        }

        /// <summary>
        /// Rotate 90 with horizontal flip 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Tuple<int, int> Rotate90AndFlipHorizontal(int x, int y, int width, int height) {
            // The two steps reduce to (y, x), because px = height - y - 1 and then height - 1 - px
            // = y. Example: x 1, y 2 and height 3 give px 0 and py 1, so the result is (2, 1).
            // width does not affect the result.
            int px = height - y - 1;
            int py = x;

            return Tuple.Create(height - 1 - px, py);
        }
        #endregion

        /// <summary>
        /// 数据格式转换
        /// </summary>
        /// <param name="interleave"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public SPE Transform(EnumInterleave interleave) {
            // The copy lives in a new named map with a fresh GUID name and a clone of Hdr, and it
            // uses this instance's CachePath for any fallback file. The caller owns the copy and
            // must Dispose it.
            SPE spe = new SPE( Guid.NewGuid().ToString(), Hdr.Clone() ,CachePath);
            if(Hdr.Interleave == EnumInterleave.bil) {
                if(interleave == EnumInterleave.bil) {
                    // When the order is the same, each line's bytes are copied unchanged, one line
                    // at a time on the calling thread.
                    ForFrame(0, Lines, (int i, byte[] lineData) => {
                        spe[i] = lineData;
                    });
                }
                else if(interleave == EnumInterleave.bip) {
                    // The clone's interleave is set before any line is written. Example with
                    // Samples 2, Bands 3 and SizeOfBand 1: sample 1 of band 0 moves from byte 1 to
                    // byte 3.
                    spe.Hdr.Interleave = EnumInterleave.bip;
                    ForFrame(0, Lines, (int lineIndex, byte[] lineData) => {
                        byte[] newLineData = new byte[lineData.Length];
                        for(int i = 0; i < Samples; i++) {
                            for(int j = 0; j < Bands; j++) {
                                int targetPos = (j + i * Bands) * SizeOfBand;
                                int actualPos = (i + j * Samples) * SizeOfBand;
                                for(int k = 0; k < SizeOfBand; k++) {
                                    newLineData[targetPos + k] = lineData[actualPos + k];
                                }
                            }
                        }
                        spe[lineIndex] = newLineData;
                    });
                }
                else {
                    throw new NotImplementedException();
                }
            }
            else if(Hdr.Interleave == EnumInterleave.bip) {
                if(interleave == EnumInterleave.bil) {
                    // The reverse mapping: with Samples 2, Bands 3 and SizeOfBand 1, sample 1 of
                    // band 0 moves from byte 3 back to byte 1.
                    spe.Hdr.Interleave = EnumInterleave.bil;
                    ForFrame(0, Lines, (int lineIndex, byte[] lineData) => {
                        byte[] newLineData = new byte[lineData.Length];
                        for(int i = 0; i < Samples; i++) {
                            for(int j = 0; j < Bands; j++) {
                                int targetPos = (i + j * Samples) * SizeOfBand;
                                int actualPos = (j + i * Bands) * SizeOfBand;
                                for(int k = 0; k < SizeOfBand; k++) {
                                    newLineData[targetPos + k] = lineData[actualPos + k];
                                }
                            }
                        }
                        spe[lineIndex] = newLineData;
                    });
                }
                else if(interleave == EnumInterleave.bip) {
                    ForFrame(0, Lines, (int i, byte[] lineData) => {
                        spe[i] = lineData;
                    });
                }
                else {
                    throw new NotImplementedException();
                }
            }
            else {
                throw new NotImplementedException();
            }

            return spe;
        }

        /// <summary>
        /// 清空资源
        /// </summary>
        public void Dispose() {
            // 防止误删原文件
            if(isFileCache) {
                // The map is closed before its cache file is deleted, because the file stays open
                // while it is mapped. A second call does no harm: Raw is already null, and
                // File.Delete does not throw for a missing file.
                Raw?.Dispose();
                File.Delete(cacheFileName);
            }
            else {
                Raw?.Dispose();
            }
            // After this, any accessor that uses Raw fails.
            Raw = null;
        }
        /// <summary>
        /// 辐度校正 <暂时为线性校正>
        /// IrradianceCalibration
        /// </summary>
        /// <param name="irradianceFilePath"></param>
        /// <exception cref="FileNotFoundException"></exception>
        public void IrradianceCalibration(string irradiancePath = null, Action<float, bool> onProgress = null) {

            // A non-blank path replaces IrradiancePath; otherwise the path set by the file
            // constructor is used. If that file does not exist, including when the path is null,
            // the call throws.
            if(!string.IsNullOrWhiteSpace(irradiancePath)) {
                IrradiancePath = irradiancePath;
            }
            if(!File.Exists(IrradiancePath)) {
                throw new FileNotFoundException("Irradiance file not found: " + IrradiancePath);
            }
            // The table is loaded and stored even when the header says calibration has already
            // been done.
            Irradiance = Irradiance.FromFile(IrradiancePath);

            // Calibration runs only while the header flag is unset or false, so a file already
            // marked as calibrated is not scaled a second time.
            if(!Hdr.IrradianceCalibration.HasValue || !Hdr.IrradianceCalibration.Value) {
                IrradianceCalibration(Irradiance, onProgress);
            }
        }

        /// <summary>
        /// 辐度校正
        /// </summary>
        /// <param name="irradiance"></param>
        private void IrradianceCalibration(Irradiance irradiance, Action<float, bool> onProgress = null) {
            int count = 0;
            // Lines are scaled in parallel, each read and rewritten by the worker that holds it.
            // Lines must be positive, because ParallelForFrame rejects a count of zero.
            ParallelForFrame(0, Lines, (i, bytesData) => {
                var data = Tools.Numbers.ToFloat(bytesData, DataType);
                // 越界处理
                var start = irradiance.Items.First();
                var end = irradiance.Items.Last();
                // index is the first entry at or after line i. An index of 0 (the line is at or
                // before the first entry) or -1 (the line is past the last entry) leaves that line
                // unchanged.
                var index = irradiance.Items.FindIndex(item => item.LineIndex >= i);

                // 正常线性校正
                if(index > 0) {
                    var s = irradiance.Items[index - 1];
                    var e = irradiance.Items[index];

                    var result = Calculate.CalcLinearEquation(s.LineIndex, start.IrradianceValue / s.IrradianceValue, e.LineIndex, start.IrradianceValue / e.IrradianceValue);

                    // 操作数据
                    if(result.hasRoot) {
                        // Values are decoded to float, scaled, re-encoded in the file's DataType,
                        // and written back through the line indexer.
                        this[i] = Numbers.ToByte(data.Select(value => ((float)i * result.k + result.b) * value).ToArray(), DataType);
                    }
                }


                // 刷新进度
                onProgress?.Invoke(Interlocked.Increment(ref count) * 1.0f / Lines, false);
            });
            // 完成
            onProgress?.Invoke(100, true);

            // 修改HDR文件
            Hdr.IrradianceCalibration = true;
            // The flag is set and saved only after all lines are done. With no HdrPath, as in both
            // map-based constructors, it stays in memory only.
            if (HdrPath != null) Hdr.Save(HdrPath);
        }
    }
}
