/*
 * Converts raw pixel buffers into 24-bit Bitmaps. The inputs can be packed BGR byte rows, arrays
 * holding one image column each, or one float per pixel. Each conversion locks the whole bitmap
 * through the LockBits extension at the end of the class. It then writes through an unsafe pointer
 * from a Parallel.For over rows or columns and unlocks before returning. ToHeatMapData produces a
 * packed BGR buffer in the layout that ToBitmap(byte[]) reads, so the two can be chained. The
 * project must allow unsafe code.
 */
using Hyperspectral.Tools;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;

namespace Hyperspectral.Images
{
    /// <summary>
    /// bitmap扩展
    /// </summary>
    public static class Images
    {
        /// <summary>
        /// 将byte[]转成Bitmap
        /// </summary>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Bitmap ToBitmap(this byte[] data, int width, int height)
        {
            // Source rows are packed at 3 bytes per pixel, while GDI+ pads each bitmap row to a
            // multiple of 4 bytes, so the two strides can differ. For width 5 the source stride is
            // 15 and bmpData.Stride is 16.
            var stride = width * 3;
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            // The named flags argument binds to the LockBits extension below, which locks the full
            // image in the bitmap's own pixel format.
            var bmpData = bitmap.LockBits(flags: ImageLockMode.WriteOnly);
            unsafe
            {
                var ptr = (byte*)bmpData.Scan0;
                // Each iteration writes only its own destination row, so rows can be filled
                // concurrently without locking.
                Parallel.For(0, height, y =>
                {

                    for (int x = 0; x < width; x++)
                    {
                        // An empty array stops each row before any write, so no pixel is set from
                        // data.
                        if (data.Length == 0)
                            break;
                        // Format24bppRgb keeps blue first in memory, and the source is expected in
                        // the same B, G, R order, so the bytes are copied unchanged. The source is
                        // indexed with the packed stride and the destination with the padded one.
                        ptr[y * bmpData.Stride + x * 3] = data[y * stride + x * 3];//b
                        ptr[y * bmpData.Stride + x * 3 + 1] = data[y * stride + x * 3 + 1];//g
                        ptr[y * bmpData.Stride + x * 3 + 2] = data[y * stride + x * 3 + 2];//r

                    }
                });
            }
            // The pointer is only valid while the bits are locked, so all writes must finish
            // before this call.
            bitmap.UnlockBits(bmpData);
            return bitmap;
        }

        /// <summary>
        /// 将byte[][]转Bitmap
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Bitmap ToBitmap(this byte[][] datas, int width, int height)
        {
            // Here datas[x] holds image column x, with 3 bytes per row in B, G, R order. Pixel (x,
            // y) is read from datas[x][y*3 .. y*3+2].
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var bmpData = bitmap.LockBits(flags: ImageLockMode.WriteOnly);
            unsafe
            {
                var ptr = (byte*)bmpData.Scan0;
                // The loop runs over columns rather than rows because each column has its own
                // array.
                Parallel.For(0, width, x =>
                {
                    // A null or empty column is skipped, so those pixels are not written.
                    if (datas[x] != null && datas[x].Length > 0)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            ptr[y * bmpData.Stride + x * 3] = datas[x][y * 3];//b
                            ptr[y * bmpData.Stride + x * 3 + 1] = datas[x][y * 3 + 1];//g
                            ptr[y * bmpData.Stride + x * 3 + 2] = datas[x][y * 3 + 2];//r
                        }
                    }

                });
            }
            bitmap.UnlockBits(bmpData);
            return bitmap;
        }

        /// <summary>
        /// 将byte[]转成灰度Bitmap
        /// </summary>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Bitmap ToGrayBitmap(this byte[] data, int width, int height)
        {
            var stride = width * 3;
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var bmpData = bitmap.LockBits(flags: ImageLockMode.WriteOnly);
            unsafe
            {
                var ptr = (byte*)bmpData.Scan0;
                Parallel.For(0, height, y =>
                {
                    for (int x = 0; x < width; x++)
                    {
                        // The three bytes are summed as int, at most 765, so dividing by 3 always
                        // fits a byte. For example (30, 60, 90) gives 60.
                        var _data = (byte)((data[y * stride + x * 3] + data[y * stride + x * 3 + 1] + data[y * stride + x * 3 + 2]) / 3);
                        ptr[y * bmpData.Stride + x * 3] = _data;//b
                        ptr[y * bmpData.Stride + x * 3 + 1] = _data;//g
                        ptr[y * bmpData.Stride + x * 3 + 2] = _data;//r

                    }
                });
            }
            bitmap.UnlockBits(bmpData);
            return bitmap;
        }

        /// <summary>
        /// 将float[]转成灰度Bitmap
        /// </summary>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="threshold"></param>
        /// <returns></returns>
        public static Bitmap ToGrayBitmap(this float[] data, int width, int height, float threshold)
        {
            // One float per pixel, so the source row length equals width.
            var stride = width;
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var bmpData = bitmap.LockBits(flags: ImageLockMode.WriteOnly);
            unsafe
            {
                var ptr = (byte*)bmpData.Scan0;
                Parallel.For(0, height, y =>
                {
                    for (int x = 0; x < width; x++)
                    {
                        // The value is scaled so that threshold maps to 255, and the result then
                        // goes through Numbers.ToByte. For example 0.5 with threshold 2 gives
                        // 63.75.
                        var _data = Hyperspectral.Tools.Numbers.ToByte(data[y * stride + x] * 255f / threshold);
                        ptr[y * bmpData.Stride + x * 3] = _data;//b
                        ptr[y * bmpData.Stride + x * 3 + 1] = _data;//g
                        ptr[y * bmpData.Stride + x * 3 + 2] = _data;//r

                    }
                });
            }
            bitmap.UnlockBits(bmpData);
            return bitmap;
        }

        /// <summary>
        /// 将byte[][]转成灰度Bitmap
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Bitmap ToGrayBitmap(this byte[][] datas, int width, int height)
        {
            var stride = width * 3;
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var bmpData = bitmap.LockBits(flags: ImageLockMode.WriteOnly);
            unsafe
            {
                var ptr = (byte*)bmpData.Scan0;
                Parallel.For(0, width, x =>
                {
                    for (int y = 0; y < height; y++)
                    {
                        // Every column must be non-null and hold at least height*3 bytes, or the
                        // indexing throws inside Parallel.For.
                        var _data = (byte)((datas[x][y * 3] + datas[x][y * 3 + 1] + datas[x][y * 3 + 2]) / 3);

                        ptr[y * bmpData.Stride + x * 3] = _data;//b
                        ptr[y * bmpData.Stride + x * 3 + 1] = _data;//g
                        ptr[y * bmpData.Stride + x * 3 + 2] = _data;//r
                    }
                });
            }
            bitmap.UnlockBits(bmpData);
            return bitmap;
        }

        /// <summary>
        /// 将float[]数据映射成颜色并转成Bitmap
        /// </summary>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="toColorAction"></param>
        /// <returns></returns>
        public static Bitmap ToHeatMap(this float[] data, int width,int height,System.Func<float,(byte r,byte g,byte b)> toColorAction)
        {
            // The callback chooses the colour for each float, so the colour scale lives entirely
            // with the caller.
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var bmpData = bitmap.LockBits(flags: ImageLockMode.WriteOnly);
            unsafe
            {
                var ptr = (byte*)bmpData.Scan0;
                Parallel.For(0, height, y=>
                {
                    for (int x = 0; x < width; x++)
                    {
                        // The callback can be called from several threads at once, so any state it
                        // uses must tolerate concurrent calls.
                        var color = toColorAction(data[y * width + x]);
                        // The tuple is given as r, g, b but stored as b, g, r to match the
                        // in-memory order of Format24bppRgb.
                        ptr[y * bmpData.Stride + x * 3] = color.b;
                        ptr[y * bmpData.Stride + x * 3 + 1] = color.g;
                        ptr[y * bmpData.Stride + x * 3 + 2] = color.r;
                    }
                });
            }
            bitmap.UnlockBits(bmpData);
            return bitmap;
        }

        /// <summary>
        /// 将T[]数据映射成颜色并转成二进制数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="toColorAction"></param>
        /// <returns></returns>
        public static byte[] ToHeatMapData<T>(this T[] data, int width, int height, System.Func<T, (byte r, byte g, byte b)> toColorAction) {
            // The buffer is packed with no row padding, width*3 bytes per row, which is the layout
            // ToBitmap(byte[]) expects.
            var bgrData = new byte[width * height * 3];
            Parallel.For(0, height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    // For width 4, pixel (1, 2) gives i = 9, so its blue, green and red bytes land
                    // at 27, 28 and 29.
                    var i = y * width + x;
                    var color = toColorAction(data[i]);

                    bgrData[i * 3] = color.b;
                    bgrData[i * 3 + 1] = color.g;
                    bgrData[i * 3 + 2] = color.r;
                }
            });
            return bgrData;
        }

        /// <summary>
        /// 锁定Bitmap数据
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static BitmapData LockBits(this Bitmap bitmap, ImageLockMode flags = ImageLockMode.ReadWrite)
        {
            // The lock covers the whole image and keeps the bitmap's own pixel format, so callers
            // writing 3 bytes per pixel depend on the bitmap being 24bpp. The default mode is
            // ReadWrite.
            return bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), flags, bitmap.PixelFormat);
        }
    }
}
