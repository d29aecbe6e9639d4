/*
 * Opens a view over part of a memory-mapped file and returns a raw pointer to its first byte.
 * ReleaseStream must be called afterward to release the pointer before the stream is disposed.
 */
using System.IO.MemoryMappedFiles;

namespace Hyperspectral.Tools
{
    public static class MemoryMappedFileEx
    {
        public unsafe static MemoryMappedViewStream CreateStream(this MemoryMappedFile file, long offset,
            long length, ref byte* ptr)
        {
            var stream = file.CreateViewStream(offset, length);
            stream.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
            // The view's mapping starts at an aligned address, so PointerOffset is added to reach
            // the requested offset.
            ptr += stream.PointerOffset;
            return stream;
        }
        public static void ReleaseStream(this MemoryMappedViewStream stream)
        {
            stream.SafeMemoryMappedViewHandle.ReleasePointer();
            stream.Dispose();
        }
    }
}
