/*
 * Immutable payload of one received frame: a byte array plus its width, height, bit depth, row
 * stride, index and UTC capture time, all set once in the constructor.
 */
using System;

namespace Cameras.ZenlanoCameraLink.Expands
{
    public sealed class FrameReceivedEventArgs : EventArgs
    {
        public FrameReceivedEventArgs(
            byte[] data,
            int width,
            int height,
            int bitDepth,
            int stride,
            ulong frameIndex,
            DateTime timestampUtc)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The caller's array is stored by reference, so later writes to that array show
            // through Data.
            Data = data;
            Width = width;
            Height = height;
            BitDepth = bitDepth;
            Stride = stride;
            FrameIndex = frameIndex;
            TimestampUtc = timestampUtc;
        }

        public byte[] Data { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int BitDepth { get; private set; }

        /// <summary>
        /// As produced by ZenlanoCameraLinkExtern, this equals Width times bytes per pixel, with no
        /// row padding.
        /// </summary>
        public int Stride { get; private set; }

        public ulong FrameIndex { get; private set; }

        public DateTime TimestampUtc { get; private set; }
    }
}
