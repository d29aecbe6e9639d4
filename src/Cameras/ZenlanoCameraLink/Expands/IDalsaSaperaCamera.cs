/*
 * Contract for a frame-grabbing camera: it exposes its location, CCF path and current image
 * format, starts and stops grabbing, changes width, height and bit depth, and reports frames
 * through FrameReceived.
 */
using System;

namespace Cameras.ZenlanoCameraLink.Expands
{
    public interface IDalsaSaperaCamera : IDisposable
    {
        event EventHandler<FrameReceivedEventArgs> FrameReceived;

        string ServerName { get; }

        int ResourceIndex { get; }

        string CcfFilePath { get; }

        int Width { get; }

        int Height { get; }

        int BitDepth { get; }

        int Stride { get; }

        bool IsOpened { get; }

        bool IsGrabbing { get; }

        void StartGrab();

        void StopGrab();

        void SetWidth(int width);

        void SetHeight(int height);

        void SetBitDepth(int bitDepth);
        void GetLocation(out string serverName, out int resourceIndex);

        void Close();
    }
}
