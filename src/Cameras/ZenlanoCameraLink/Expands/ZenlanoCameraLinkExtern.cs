/*
 * Wraps a Sapera LT Camera Link acquisition. The constructor opens the process-wide SapManager
 * once, then builds a SapAcquisition from a server location and CCF file, a set of SapBuffers and
 * a SapAcqToBuf transfer with end-of-frame notification. Each notification copies the frame into a
 * new byte array and raises FrameReceived outside the lock. The width, height and bit-depth
 * setters stop grabbing, tear down the buffer and transfer, change the parameter and rebuild them,
 * all under one instance lock; a separate static lock guards the manager state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using DALSA.SaperaLT.SapClassBasic;

namespace Cameras.ZenlanoCameraLink.Expands
{
    /// <summary>
    /// Instances stay open from construction until Close or Dispose; any failure while opening or
    /// reformatting releases every Sapera object, and since only the constructor opens them, later
    /// calls then throw from EnsureOpened.
    /// </summary>
    public sealed class ZenlanoCameraLinkExtern : IDalsaSaperaCamera, IDisposable
    {
        /// <summary>
        /// Static lock and flag shared by every instance, so SapManager.Open runs once per process
        /// until ShutdownSaperaManager closes it.
        /// </summary>
        private static readonly object managerSyncRoot = new object();
        private static bool sapManagerOpened;

        /// <summary>
        /// Per-instance lock held by every operation that touches acquisition, buffer, transfer or
        /// the grab flag, and only tried by the frame callback.
        /// </summary>
        private readonly object syncRoot = new object();
        private SapAcquisition acquisition;
        private SapBuffer buffer;
        private SapAcqToBuf transfer;
        /// <summary>
        /// Buffer count from the last open; RecreateBufferAndTransfer falls back to it when no
        /// buffer exists.
        /// </summary>
        private int configuredBufferCount = 128;

        private bool isOpened;
        private bool isGrabbing;
        private bool disposed;

        public event EventHandler<FrameReceivedEventArgs> FrameReceived;

        public string ServerName { get; private set; }

        public int ResourceIndex { get; private set; }

        public string CcfFilePath { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int BitDepth { get; private set; }

        public int Stride { get; private set; }

        public bool IsOpened
        {
            get { return isOpened; }
        }

        public bool IsGrabbing
        {
            get { return isGrabbing; }
        }

        public ZenlanoCameraLinkExtern(SaperaAcquisitionResource resource, string ccfFilePath)
            : this(resource, ccfFilePath, 128)
        {
        }

        /// <summary>
        /// Validates before touching the SDK: a null resource, blank server name, blank CCF path or
        /// non-positive buffer count throws, while a blank resource name is accepted. On return the
        /// camera is open but not grabbing.
        /// </summary>
        public ZenlanoCameraLinkExtern(SaperaAcquisitionResource resource, string ccfFilePath, int bufferCount)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }

            if (string.IsNullOrWhiteSpace(resource.ServerName))
            {
                throw new ArgumentException("Sapera server name cannot be empty.", "resource");
            }

            if (string.IsNullOrWhiteSpace(ccfFilePath))
            {
                throw new ArgumentException("CCF file path cannot be empty.", "ccfFilePath");
            }

            if (bufferCount <= 0)
            {
                throw new ArgumentOutOfRangeException("bufferCount", "Buffer count must be greater than zero.");
            }

            // If the manager cannot be opened, the constructor throws before any property is set.
            EnsureSapManagerOpen();

            ServerName = resource.ServerName;
            ResourceIndex = resource.ResourceIndex;
            CcfFilePath = ccfFilePath;

            OpenWithCcf(bufferCount);
        }

        public void GetLocation(out string serverName, out int resourceIndex)
        {
            serverName = ServerName;
            resourceIndex = ResourceIndex;
        }

        /// <summary>
        /// Walks every acquisition server and each of its resources, skipping blank names; the
        /// stored index is the position on its server, which the constructor pairs with the server
        /// name in SapLocation. Returns an empty list when no server is found.
        /// </summary>
        public static IList<SaperaAcquisitionResource> GetAvailableAcquisitionResources()
        {
            List<SaperaAcquisitionResource> resources = new List<SaperaAcquisitionResource>();

            EnsureSapManagerOpen();

            int serverCount = SapManager.GetServerCount(SapManager.ResourceType.Acq);

            for (int serverIndex = 0; serverIndex < serverCount; serverIndex++)
            {
                string serverName = SapManager.GetServerName(serverIndex, SapManager.ResourceType.Acq);

                if (string.IsNullOrWhiteSpace(serverName))
                {
                    continue;
                }

                int resourceCount = SapManager.GetResourceCount(serverName, SapManager.ResourceType.Acq);

                for (int resourceIndex = 0; resourceIndex < resourceCount; resourceIndex++)
                {
                    string resourceName = SapManager.GetResourceName(serverName, SapManager.ResourceType.Acq, resourceIndex);

                    if (string.IsNullOrWhiteSpace(resourceName))
                    {
                        continue;
                    }

                    resources.Add(new SaperaAcquisitionResource(
                        serverName,
                        resourceIndex,
                        resourceName));
                }
            }

            return resources;
        }

        private static void EnsureSapManagerOpen()
        {
            lock (managerSyncRoot)
            {
                if (sapManagerOpened)
                {
                    return;
                }

                // The flag is set only after a successful Open, so a failed attempt is retried by
                // the next caller.
                if (!SapManager.Open())
                {
                    throw new InvalidOperationException("Failed to open SapManager.");
                }

                sapManagerOpened = true;
            }
        }

        /// <summary>
        /// Closes the manager for the whole process, including for instances still open; a later
        /// constructor or resource listing opens it again.
        /// </summary>
        public static void ShutdownSaperaManager()
        {
            lock (managerSyncRoot)
            {
                if (!sapManagerOpened)
                {
                    return;
                }

                SapManager.Close();
                sapManagerOpened = false;
            }
        }

        /// <summary>
        /// Returns at once while already grabbing; throws if disposed or not open.
        /// </summary>
        public void StartGrab()
        {
            lock (syncRoot)
            {
                ThrowIfDisposed();
                EnsureOpened();

                if (isGrabbing)
                {
                    return;
                }

                // Buffer contents are cleared before each start, and isGrabbing is set only if
                // Grab succeeds.
                buffer.Clear();

                if (!transfer.Grab())
                {
                    throw new InvalidOperationException("Failed to start grabbing.");
                }

                isGrabbing = true;
            }
        }

        /// <summary>
        /// Does nothing unless grabbing, so Close and the setters call it unconditionally; Monitor
        /// is reentrant, so calling it while already holding syncRoot works.
        /// </summary>
        public void StopGrab()
        {
            lock (syncRoot)
            {
                if (!isGrabbing || transfer == null)
                {
                    return;
                }

                // Freeze stops the transfer and Wait blocks up to 5000 ms for it to end;
                // isGrabbing is cleared whatever Wait returns, and the callback then drops any
                // frame that still arrives.
                transfer.Freeze();
                transfer.Wait(5000);

                isGrabbing = false;
            }
        }

        /// <summary>
        /// Rejects non-positive widths, then changes CROP_WIDTH and rebuilds buffer and transfer;
        /// grabbing stays stopped until StartGrab is called again.
        /// </summary>
        public void SetWidth(int width)
        {
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            SetAcquisitionIntParameterAndRecreate(
                SapAcquisition.Prm.CROP_WIDTH,
                width);
        }

        public void SetHeight(int height)
        {
            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            SetAcquisitionIntParameterAndRecreate(
                SapAcquisition.Prm.CROP_HEIGHT,
                height);
        }

        /// <summary>
        /// Sets the acquisition pixel depth.
        ///
        /// It then updates the Camera Link configuration and recreates
        /// SapBuffer and SapAcqToBuf so the SDK allocates buffers according
        /// to the new pixel depth.
        /// </summary>
        public void SetBitDepth(int bitDepth)
        {
            if (bitDepth <= 0)
            {
                throw new ArgumentOutOfRangeException("bitDepth");
            }

            lock (syncRoot)
            {
                ThrowIfDisposed();
                EnsureOpened();

                // Stops grabbing inside the lock so no frame is read from buffers about to be
                // destroyed.
                StopGrab();

                ReleaseTransferAndBuffer();

                try
                {
                    SetAcquisitionParameter(
                        SapAcquisition.Prm.PIXEL_DEPTH,
                        bitDepth);

                    // Must run after PIXEL_DEPTH is set, because it reads the new depth back to
                    // choose the link configuration.
                    SetCameraLinkConfigurationForCurrentBitDepth();

                    RecreateBufferAndTransfer();
                }
                catch
                {
                    // Any failure drops the whole acquisition and leaves the camera closed, so
                    // later calls throw from EnsureOpened.
                    isOpened = false;
                    ReleaseSaperaObjects();
                    throw;
                }
            }
        }

        /// <summary>
        /// Can be repeated: StopGrab returns when not grabbing and the release methods skip null
        /// fields. It does not check disposed.
        /// </summary>
        public void Close()
        {
            lock (syncRoot)
            {
                StopGrab();
                ReleaseSaperaObjects();
                isOpened = false;
            }
        }

        private void OpenWithCcf(int bufferCount)
        {
            lock (syncRoot)
            {
                ThrowIfDisposed();
                ReleaseSaperaObjects();

                // Remembered so a later rebuild without a live buffer allocates the same count.
                configuredBufferCount = bufferCount;

                try
                {
                    SapLocation location = new SapLocation(ServerName, ResourceIndex);

                    acquisition = new SapAcquisition(location, CcfFilePath);

                    if (!acquisition.Create())
                    {
                        throw new InvalidOperationException(
                            "Failed to create SapAcquisition. " +
                            "Check server name, resource index, and CCF file.");
                    }

                    // Buffers are tied to the acquisition, so their size comes from it;
                    // ReadBufferFormat then reads the format back.
                    buffer = new SapBuffer(
                        bufferCount,
                        acquisition,
                        SapBuffer.MemoryType.ScatterGather);

                    if (!buffer.Create())
                    {
                        throw new InvalidOperationException("Failed to create SapBuffer.");
                    }

                    buffer.Clear();

                    ReadBufferFormat();

                    transfer = new SapAcqToBuf(acquisition, buffer);

                    // Only the end-of-frame event of the first transfer pair is requested; the
                    // handler is attached before Create.
                    transfer.Pairs[0].EventType = SapXferPair.XferEventType.EndOfFrame;
                    transfer.XferNotify += OnSaperaTransferNotify;
                    transfer.XferNotifyContext = this;

                    if (!transfer.Create())
                    {
                        throw new InvalidOperationException("Failed to create SapAcqToBuf.");
                    }

                    // Set only after all three objects exist, so EnsureOpened passes only for a
                    // complete chain.
                    isOpened = true;
                }
                catch
                {
                    // Partial creation is rolled back, so a failed constructor leaves nothing
                    // allocated.
                    ReleaseSaperaObjects();
                    isOpened = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs on each transfer notification, possibly concurrently with the public methods. It
        /// copies the frame while holding the lock and raises FrameReceived after releasing it.
        /// </summary>
        private void OnSaperaTransferNotify(object sender, SapXferNotifyEventArgs args)
        {
            // A format change, stop or close holds the lock while it destroys the buffer;
            // the frame that arrives meanwhile is dropped instead of read from that buffer.
            if (!Monitor.TryEnter(syncRoot))
            {
                return;
            }

            EventHandler<FrameReceivedEventArgs> handler;
            FrameReceivedEventArgs eventArgs;

            try
            {
                if (buffer == null)
                {
                    return;
                }

                // Frames arriving after StopGrab, flagged as trash, or of any other event type are
                // dropped.
                if (!isGrabbing)
                {
                    return;
                }

                if (args.Trash)
                {
                    return;
                }

                if (args.EventType != SapXferPair.XferEventType.EndOfFrame)
                {
                    return;
                }

                // The delegate is read under the lock, so the one checked for null is the one
                // invoked.
                handler = FrameReceived;

                if (handler == null)
                {
                    return;
                }

                int width = Width;
                int height = Height;
                int bitDepth = BitDepth;
                // Stride here is width times bytes per pixel, not the Stride property from
                // buffer.Pitch: width 2048 at 2 bytes gives 4096, and height 512 gives 2,097,152
                // bytes; an overflowing size throws OverflowException.
                int bytesPerPixel = Math.Max(1, buffer.BytesPerPixel);
                int stride = checked(width * bytesPerPixel);
                int dataSize = checked(stride * height);

                byte[] data = new byte[dataSize];

                // Pinned so the array cannot move while ReadRect writes to its address; freed even
                // when ReadRect fails.
                GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);

                try
                {
                    IntPtr destination = handle.AddrOfPinnedObject();

                    // A failed read drops the frame; the return is inside the outer try, so the
                    // lock is still released.
                    if (!buffer.ReadRect(0, 0, width, height, destination))
                    {
                        return;
                    }
                }
                finally
                {
                    handle.Free();
                }

                // An event count of 1 becomes frame index 0.
                ulong frameIndex = (ulong)(args.EventCount - 1);

                eventArgs = new FrameReceivedEventArgs(
                    data,
                    width,
                    height,
                    bitDepth,
                    stride,
                    frameIndex,
                    DateTime.UtcNow);
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }

            // Invoked outside the lock, so a slow subscriber does not block StartGrab, StopGrab,
            // Close or the setters.
            handler(this, eventArgs);
        }

        /// <summary>
        /// Prefers the buffer's own width, height, pixel depth and pitch, and fills any
        /// non-positive one from the acquisition parameters; the stride fallback rounds depth up to
        /// whole bytes: width 1024 at depth 12 gives (12+7)/8 = 2 bytes, stride 2048.
        /// </summary>
        private void ReadBufferFormat()
        {
            Width = buffer.Width;
            Height = buffer.Height;
            BitDepth = buffer.PixelDepth;
            Stride = buffer.Pitch;

            if (Width <= 0)
            {
                Width = GetAcquisitionParameter(
                    SapAcquisition.Prm.CROP_WIDTH);
            }

            if (Height <= 0)
            {
                Height = GetAcquisitionParameter(
                    SapAcquisition.Prm.CROP_HEIGHT);
            }

            if (BitDepth <= 0)
            {
                BitDepth = GetAcquisitionParameter(
                    SapAcquisition.Prm.PIXEL_DEPTH);
            }

            if (Stride <= 0)
            {
                Stride = checked(Width * Math.Max(1, (BitDepth + 7) / 8));
            }
        }

        private int GetAcquisitionParameter(SapAcquisition.Prm parameter)
        {
            int value;

            if (!acquisition.GetParameter(parameter, out value))
            {
                throw new InvalidOperationException(
                    "Failed to read acquisition parameter: " +
                    parameter +
                    ".");
            }

            return value;
        }

        /// <summary>
        /// This overload always applies the change immediately.
        /// </summary>
        private void SetAcquisitionParameter(
            SapAcquisition.Prm parameter,
            int value)
        {
            if (!acquisition.SetParameter(parameter, value, true))
            {
                throw new InvalidOperationException(
                    "Failed to set acquisition parameter: " +
                    parameter +
                    ".");
            }
        }

        private void SetAcquisitionParameter(
            SapAcquisition.Prm parameter,
            SapAcquisition.Val value,
            bool updateNow)
        {
            if (!acquisition.SetParameter(parameter, value, updateNow))
            {
                throw new InvalidOperationException(
                    "Failed to set acquisition parameter: " +
                    parameter +
                    ".");
            }
        }

        /// <summary>
        /// Updates the Camera Link configuration according to the pixel depth
        /// and the number of taps: up to 24 bits base, up to 48 bits medium,
        /// up to 64 bits full, and 8 taps beyond that the 80-bit configuration.
        /// </summary>
        private void SetCameraLinkConfigurationForCurrentBitDepth()
        {
            int cameraBitDepth = GetAcquisitionParameter(
                SapAcquisition.Prm.PIXEL_DEPTH);

            int tapCount = GetAcquisitionParameter(
                SapAcquisition.Prm.TAPS);

            // Bits per clock across all taps: 2 taps of 12 bits is 24, base; 4 of 10 is 40,
            // medium; 8 of 8 is 64, full; 8 of 10 is 80. Above 64 with a tap count other than 8,
            // nothing is set and no error is raised.
            int totalOutputBits = checked(tapCount * cameraBitDepth);

            if (totalOutputBits <= 24)
            {
                SetAcquisitionParameter(
                    SapAcquisition.Prm.CAMERA_LINK_CONFIGURATION,
                    SapAcquisition.Val.CAMERA_LINK_CONFIGURATION_BASE,
                    true);
            }
            else if (totalOutputBits <= 48)
            {
                SetAcquisitionParameter(
                    SapAcquisition.Prm.CAMERA_LINK_CONFIGURATION,
                    SapAcquisition.Val.CAMERA_LINK_CONFIGURATION_MEDIUM,
                    true);
            }
            else if (totalOutputBits <= 64)
            {
                SetAcquisitionParameter(
                    SapAcquisition.Prm.CAMERA_LINK_CONFIGURATION,
                    SapAcquisition.Val.CAMERA_LINK_CONFIGURATION_FULL,
                    true);
            }
            else if (tapCount == 8)
            {
                SetAcquisitionParameter(
                    SapAcquisition.Prm.CAMERA_LINK_CONFIGURATION,
                    SapAcquisition.Val.CAMERA_LINK_CONFIGURATION_80BIT,
                    true);
            }
        }

        /// <summary>
        /// After format changes, destroy/recreate buffer and transfer so the new
        /// acquisition width/height is used for subsequent ReadRect().
        /// </summary>
        private void SetAcquisitionIntParameterAndRecreate(
            SapAcquisition.Prm parameter,
            int value)
        {
            lock (syncRoot)
            {
                ThrowIfDisposed();
                EnsureOpened();

                // The callback drops frames while this holds the lock; grabbing is not restarted
                // afterwards.
                StopGrab();

                // Freed before the parameter changes, so the rebuild allocates with
                // configuredBufferCount.
                ReleaseTransferAndBuffer();

                try
                {
                    SetAcquisitionParameter(parameter, value);

                    RecreateBufferAndTransfer();
                }
                catch
                {
                    isOpened = false;
                    ReleaseSaperaObjects();
                    throw;
                }
            }
        }

        /// <summary>
        /// Rebuilds buffer and transfer over the existing acquisition, as OpenWithCcf does, so
        /// buffer size and the format properties follow the changed parameters. Throws on failure
        /// and leaves cleanup to the caller.
        /// </summary>
        private void RecreateBufferAndTransfer()
        {
            // Both callers release the buffer first, so this normally yields
            // configuredBufferCount.
            int bufferCount = buffer != null ? buffer.Count : configuredBufferCount;

            ReleaseTransferAndBuffer();

            buffer = new SapBuffer(
                bufferCount,
                acquisition,
                SapBuffer.MemoryType.ScatterGather);

            if (!buffer.Create())
            {
                throw new InvalidOperationException(
                    "Failed to recreate SapBuffer after format change.");
            }

            buffer.Clear();

            ReadBufferFormat();

            transfer = new SapAcqToBuf(acquisition, buffer);

            transfer.Pairs[0].EventType =
                SapXferPair.XferEventType.EndOfFrame;

            transfer.XferNotify += OnSaperaTransferNotify;
            transfer.XferNotifyContext = this;

            if (!transfer.Create())
            {
                throw new InvalidOperationException(
                    "Failed to recreate SapAcqToBuf after format change.");
            }
        }

        /// <summary>
        /// The transfer goes first, since it refers to the buffer; unsubscribing before Destroy
        /// removes this instance's handler. Each field is nulled, so repeated calls do nothing.
        /// </summary>
        private void ReleaseTransferAndBuffer()
        {
            if (transfer != null)
            {
                transfer.XferNotify -= OnSaperaTransferNotify;
                transfer.XferNotifyContext = null;
                transfer.Destroy();
                transfer.Dispose();
                transfer = null;
            }

            if (buffer != null)
            {
                if (buffer.Initialized)
                {
                    buffer.Clear();
                }

                buffer.Destroy();
                buffer.Dispose();
                buffer = null;
            }
        }

        /// <summary>
        /// The acquisition is destroyed last because buffer and transfer were created from it.
        /// </summary>
        private void ReleaseSaperaObjects()
        {
            ReleaseTransferAndBuffer();

            if (acquisition != null)
            {
                acquisition.Destroy();
                acquisition.Dispose();
                acquisition = null;
            }
        }

        /// <summary>
        /// Requires the flag and all three objects; a failed open or rebuild leaves the flag false,
        /// so every later operation throws here.
        /// </summary>
        private void EnsureOpened()
        {
            if (!isOpened ||
                acquisition == null ||
                buffer == null ||
                transfer == null)
            {
                throw new InvalidOperationException(
                    "Camera is not opened. Create DalsaSaperaCamera with " +
                    "SaperaAcquisitionResource and CCF file path first.");
            }
        }

        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("ToupcamCameraLinkExtern");
            }
        }

        /// <summary>
        /// A second call returns at once. It closes, drops all FrameReceived subscribers, and marks
        /// the instance disposed so StartGrab and the setters throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            Close();

            FrameReceived = null;
            disposed = true;

            GC.SuppressFinalize(this);
        }
    }
}
