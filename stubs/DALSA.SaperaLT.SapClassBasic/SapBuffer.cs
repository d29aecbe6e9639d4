// 替身（stand-in）：Sapera LT 的 SapBuffer（采集卡的环形帧缓冲）。
// Create 按采集资源当前的裁剪宽高与位深分配 Count 帧（位深大于 8 时每像素 2 字节，小端）；Index 为最近写完的一帧。
using System;
using System.Runtime.InteropServices;

namespace DALSA.SaperaLT.SapClassBasic
{
    public class SapBuffer : IDisposable
    {
        public enum MemoryType { ScatterGather }

        readonly SapAcquisition source;
        byte[][] frames;

        /// <summary>
        /// The memory type argument is ignored here, while Sapera uses it to choose how the buffer
        /// memory is allocated; frames also stay unallocated until the acquisition thread writes
        /// them, so ReadRect returns false before the first frame.
        /// </summary>
        public SapBuffer(int count, SapAcquisition source, MemoryType type)
        {
            Count = count;
            this.source = source;
        }

        public bool Initialized => frames != null;

        public int Count { get; }

        public int Index { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int PixelDepth { get; private set; }

        public int BytesPerPixel { get; private set; }

        public int Pitch { get; private set; }

        public bool Create()
        {
            if (Count <= 0 || !source.GetParameter(SapAcquisition.Prm.CROP_WIDTH, out int width) || !source.GetParameter(SapAcquisition.Prm.CROP_HEIGHT, out int height)
                || !source.GetParameter(SapAcquisition.Prm.PIXEL_DEPTH, out int depth))
                return false;
            (Width, Height, PixelDepth, BytesPerPixel) = (width, height, depth, (depth + 7) / 8);
            Pitch = Width * BytesPerPixel;
            frames = new byte[Count][];
            Index = 0;
            return true;
        }

        public bool Destroy()
        {
            frames = null;
            return true;
        }

        public void Dispose() => Destroy();

        public bool Clear()
        {
            if (!Initialized) return false;
            foreach (var frame in frames)
                if (frame != null) Array.Clear(frame);
            return true;
        }

        /// <summary>采集线程写下一帧：值 = (列 + 行 + 帧号) 截到位深</summary>
        internal void Write(int frameNumber)
        {
            int slot = frameNumber % Count, mask = (1 << PixelDepth) - 1;
            var frame = frames[slot] ??= new byte[Pitch * Height];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    int value = (x + y + frameNumber) & mask, at = y * Pitch + x * BytesPerPixel;
                    frame[at] = (byte)value;
                    if (BytesPerPixel > 1) frame[at + 1] = (byte)(value >> 8);
                }
            Index = slot;
        }

        public bool ReadRect(int x, int y, int width, int height, IntPtr dest)
        {
            var frame = frames?[Index];
            if (frame == null || x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > Width || y + height > Height) return false;
            int rowBytes = width * BytesPerPixel;
            for (int row = 0; row < height; row++)
                Marshal.Copy(frame, (y + row) * Pitch + x * BytesPerPixel, dest + row * rowBytes, rowBytes);
            return true;
        }
    }
}
