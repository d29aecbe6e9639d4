/*
 * Adapts the SDK wrapper TorrefenCameraExtern to the Camera base class. During a grab the SDK
 * hands each frame pointer to CaptureCallback, which stores it in a 128-slot ring buffer and
 * pulses a monitor. A separate high-priority thread copies each frame into a managed array and
 * raises GrabedData. StartGrab starts that thread before capture begins. StopGrab stops capture
 * first, then lets the thread drain the buffer and joins it. Setters forward to the SDK and, on
 * success, raise InternalParamChanged with every parameter a listener should reread.
 */
using Cameras.Parms;
using Cameras.Structs;
using Cameras.Tools;
using Cameras.Torrefen.Expands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Cameras.Torrefen
{
    public class TorrefenCamera : Camera
    {
        /// <summary>
        /// Every hardware call in this class goes through this single wrapper instance.
        /// </summary>
        private TorrefenCameraExtern camera;
        private TorrefenCameraInfo info;

        public override event GrabedDataEvent GrabedData;
        public override event ConnectionLostEvent ConnectionLost;

        protected override event ParamChangedEvent InternalParamChanged;

        public TorrefenCamera(ICameraInfo info) : base(info)
        {
            // `as` yields null when the passed info is not a TorrefenCameraInfo, and OpenCamera
            // then fails when it reads info.Information.
            this.info = info as TorrefenCameraInfo;
            camera = new TorrefenCameraExtern(info);

            var inf = base._inf.ToCameraWaveLength();
            // Rounds the band start and count of the returned wave-length value down to a multiple
            // of HeightInc. For example, with HeightInc 4, a BandStart of 10 becomes 8.
            inf.BandStart -= (inf.BandStart % camera.HeightInc);
            inf.BandNumber -= (inf.BandNumber % camera.HeightInc);
        }

        public override void OpenCamera()
        {
            base.CheckCameraInfo();
            try
            {
                if (!camera.OpenDevice(info.Information))
                {
                    throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
                }
                // After a successful open, makes the same (0, 0) band ROI call that SetBandROI
                // makes for a disabled zone.
                camera.SetBandROI(0, 0);
                base.OpenCamera();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public override void CloseCamera()
        {
            try
            {
                // Stopping the grab first joins the consumer thread before the device handle is
                // closed.
                if (base.IsGrab)
                {
                    StopGrab();
                }

                if (!camera.CloseCamera())
                {
                    throw new Exception(ResultErrorMessage(EnumResultErrorCode.关闭相机失败));
                }
                base.CloseCamera();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Holds the SDK's frame pointer and size, not the pixels; the bytes are copied only later
        /// in CallbackThreadProc.
        /// </summary>
        private class FrameData
        {
            public IntPtr Value { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        private Thread callbackThread;
        private volatile bool exitThread = false;
        /// <summary>
        /// Write index of the ring, advanced only by CaptureCallback. callbackOffset is the read
        /// index, advanced only by the consumer thread. Equal values mean empty, and one slot is
        /// always left free, so at most 127 frames wait. volatile makes each thread see the other's
        /// updates.
        /// </summary>
        private volatile int captureOffset;
        private volatile int callbackOffset;
        private const int cacheQuantity = 128;
        private FrameData[] frames = new FrameData[cacheQuantity];

        /// <summary>
        /// Used only to signal between threads with Monitor.Wait and Pulse; the ring buffer itself
        /// is not guarded by this lock.
        /// </summary>
        private object oLock = new object();

        public override void StartGrab()
        {
            // Returns without error when the device is not open, so no thread is started.
            if (!camera.IsOpen()) return;
            try
            {
                exitThread = false;
                // Clears any exit request and empties the ring left by an earlier session.
                captureOffset = callbackOffset = 0;
                this.callbackThread = new Thread(new ThreadStart(CallbackThreadProc));
                this.callbackThread.Priority = ThreadPriority.Highest;
                // The consumer runs before the SDK starts delivering frames, so the first
                // callbacks already have a reader.
                this.callbackThread.Start();
                camera.StartGrab(CaptureCallback);
                base.StartGrab();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public override void StopGrab()
        {
            if (!camera.IsOpen()) return;
            try
            {
                // Stopping the SDK first means no new frames enter the ring while it drains.
                camera.StopGrab();
                //Must before joined.
                exitThread = true;
                // Join returns only after the consumer has processed every pending frame. If
                // StartGrab never ran, callbackThread is null and this throws.
                this.callbackThread.Join();
                base.StopGrab();
            }
            catch (Exception exp)
            {
                // Any failure is rethrown as a plain Exception that carries only the original
                // message.
                throw new Exception(exp.Message);
            }
        }

        /// <summary>
        /// Runs on the SDK's thread for each frame. It stores the pointer without copying, so the
        /// SDK's buffer is read later by the consumer thread.
        /// </summary>
        private bool CaptureCallback(nint pData, nint pInfo, nint userData)
        {
            // The image info is read from pInfo even when pData is null; a null frame is skipped
            // without touching the ring.
            var imageInfo = Marshal.PtrToStructure<TorrefenCameraSdk.CallbackImageInfo>(pInfo);
            if (pData != IntPtr.Zero)
            {
                //缓存已满时等待处理线程读取，不覆盖未处理的帧（写入偏移量不追上读取偏移量，两者相等即为空）
                while (!exitThread && (captureOffset + 1) % cacheQuantity == callbackOffset) Thread.Sleep(1);
                // The slot is filled before captureOffset moves past it, so the consumer reads
                // only completed entries.
                frames[captureOffset] = new FrameData
                {
                    Width = (int)imageInfo.Width,
                    Height = (int)imageInfo.Height,
                    Value = pData,
                };

                captureOffset = (captureOffset + 1) % cacheQuantity;

                // Monitor.Pulse must be called while holding the lock. A pulse sent while the
                // consumer is not waiting is lost, but the consumer's 100 ms wait timeout picks
                // the frame up anyway.
                lock (oLock)
                {
                    Monitor.Pulse(oLock); // 通知回调处理线程有新帧到达
                }
            }
            // Returns true for every call, including null frames.
            return true;
        }

        private unsafe void CallbackThreadProc()
        {
            // The pixel format is read once per grab session, so a format change made during the
            // grab does not change bytesPerPixel here.
            camera.GetPixelFormat(out EnumPixelFormat pixelFormat, out List<EnumPixelFormat> pixelFormats);
            int pending = 0;
            ulong frameId = 0;
            // After exitThread is set, the loop keeps running until a check finds the ring empty,
            // which drains frames still queued at stop.
            while (!exitThread || pending != 0)
            {
                // The difference is negative after the write index wraps. For example, capture 2
                // and callback 126 give -124, which is nonzero and still means frames are pending.
                pending = (captureOffset - callbackOffset);
                if (pending == 0)
                {
                    lock (oLock)
                    {
                        Monitor.Wait(oLock, 100); // 等待100ms或直到新帧到达
                    }
                }
                else
                {
                    try
                    {
                        // Mono8 uses one byte per pixel and every other format uses two. A 640×256
                        // frame therefore copies 163840 bytes in Mono8 and 327680 bytes otherwise.
                        int bytesPerPixel = pixelFormat == EnumPixelFormat.Mono8 ? 1 : 2;
                        var frame = this.frames[callbackOffset];
                        var data = new byte[frame.Width * frame.Height * bytesPerPixel];
                        fixed (byte* p = data)
                        {
                            // Copies the pixels out of the SDK's memory into a new managed array,
                            // so handlers keep their data after the slot is reused.
                            System.Buffer.MemoryCopy(frame.Value.ToPointer(), p, data.Length, data.Length);
                        }

                        var grabData = new GrabData
                        {
                            Samples = frame.Width,
                            Bands = frame.Height,
                            PixelFormat = pixelFormat,
                            Values = data,
                            Milliseconds = this.GrabTime,
                            FrameId = frameId++
                        };

                        // Handlers run on the consumer thread. A slow handler lets the ring fill,
                        // which makes CaptureCallback wait in its sleep loop.
                        GrabedData?.Invoke(grabData);
                    }
                    catch(Exception exp)
                    {
                        // A failing frame or handler is logged to the console and skipped, and the
                        // grab continues.
                        Console.WriteLine("Error during frame processing: " + exp.Message);
                    }
                    finally
                    {
                        // Advancing in finally frees the slot even after an error, so one bad
                        // frame cannot block the ring.
                        callbackOffset = (callbackOffset + 1) % cacheQuantity;
                    }
                }
            }
        }

        public override AcquisitionFrameRate GetAcquisitionFrameRate()
        {
            camera.GetAcquisitionFrameRate(out float max, out float min, out float cur);
            return new AcquisitionFrameRate(max, min, cur);
        }

        public override BandBinning GetBandBinning()
        {
            // Binning is fixed at Binning1, and SetBandBinning accepts only that value.
            return new BandBinning(new List<EnumBinning> { EnumBinning.Binning1 }, EnumBinning.Binning1);
        }

        public override BandDirection GetBandDirection()
        {
            camera.GetFlipDir(out EnumDirection samples, out EnumDirection bands);
            // Both flip directions come from one SDK call; only the band direction is returned
            // here.
            return new BandDirection(new List<EnumDirection> { EnumDirection.Original, EnumDirection.Reverse }, bands);
        }

        public override BandROI GetBandROI()
        {
            camera.GetBandROI(out var start, out var number, out var heightMax);
            // The zone counts as enabled whenever fewer than all rows are selected. For example,
            // with heightMax 512 and number 512 it is disabled. Offset ranges from 0 to heightMax
            // − HeightMin, and size ranges from HeightMin to heightMax, both in steps of
            // HeightInc.
            return new BandROI(new List<BandZone>
            {
                new BandZone(0, heightMax != number, new Integer(heightMax - camera.HeightMin, 0, camera.HeightInc, start), new Integer(heightMax, camera.HeightMin, camera.HeightInc, number)),
            });
        }

        public override Bands GetBands()
        {
            camera.GetBandROI(out var start, out var number, out var heightMax);
            // Passes HeightInc, heightMax, HeightMin and the current row count, in that order.
            return new Bands((uint)camera.HeightInc, (uint)heightMax, (uint)camera.HeightMin, (uint)number);
        }

        public override ExposureMode GetExposureMode()
        {
            return new ExposureMode(new List<EnumExposureMode> { EnumExposureMode.Off }, EnumExposureMode.Off);
        }

        public override ExposureTime GetExposureTime()
        {
            camera.GetExposureTime(out float max, out float min, out float cur);
            // The upper bound is the constant 100000, whatever maximum the SDK reports.
            return new ExposureTime(100000, min, cur);
        }

        public override Gain GetGain()
        {
            camera.GetGain(out float max, out float min, out float cur);
            return new Gain(max, min, cur);
        }

        public override Parms.PixelFormat GetPixelFormat()
        {
            camera.GetPixelFormat(out EnumPixelFormat pixelFormat, out List<EnumPixelFormat> pixelFormats);
            return new Parms.PixelFormat(pixelFormats, pixelFormat);
        }

        public override SampleBinning GetSampleBinning()
        {
            return new SampleBinning(new List<EnumBinning> { EnumBinning.Binning1 }, EnumBinning.Binning1);
        }

        public override SampleDirection GetSampleDirection()
        {
            camera.GetFlipDir(out EnumDirection samples, out EnumDirection bands);
            return new SampleDirection(new List<EnumDirection> { EnumDirection.Original, EnumDirection.Reverse }, samples);
        }

        public override Samples GetSamples()
        {
            camera.GetSize(out var width, out var height);
            // All four values are the sensor width, so the sample count is reported as one fixed
            // value; height is ignored.
            return new Samples((uint)width, (uint)width, (uint)width, (uint)width);
        }

        public override TriggerActivation GetTriggerActivation()
        {
            return new TriggerActivation(new List<EnumTriggerActivation> { EnumTriggerActivation.RisingEdge }, EnumTriggerActivation.RisingEdge);
        }

        public override TriggerMode GetTriggerMode()
        {
            // Both the current mode and the list of allowed modes come from the SDK.
            camera.GetTriggerMode(out var cur, out var items);
            return new TriggerMode(items, cur);
        }

        /// <summary>
        /// Like the other setters, it raises InternalParamChanged only when the change succeeds.
        /// </summary>
        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            var ret = camera.SetAcquisitionFrameRate(frameRate);
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.AcquisitionFrameRate });
            }
            return ret;
        }

        public override bool SetBandBinning(EnumBinning binning)
        {
            // Only Binning1 is accepted, and nothing is sent to the device.
            var ret = binning == EnumBinning.Binning1;
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.BandBinning });
            }
            return ret;
        }

        public override bool SetBandDirection(EnumDirection direction)
        {
            var ret = camera.SetBandDirection(direction);
            if (ret)
            {
                // Also lists BandROI, so listeners reread the zone after a direction change.
                InternalParamChanged?.Invoke(new[] { EnumParamType.BandDirection, EnumParamType.BandROI });
            }
            return ret;
        }

        /// <summary>
        /// A disabled zone sends (0, 0); an enabled zone sends its offset and size values
        /// unchanged.
        /// </summary>
        public override bool SetBandROI(BandZone bandZone)
        {
            //关闭时恢复全部波段
            var ret = bandZone.Enable ? camera.SetBandROI(bandZone.Offset.Value, bandZone.Size.Value) : camera.SetBandROI(0, 0);
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.BandROI, EnumParamType.Bands });
            }
            return ret;
        }

        public override bool SetExposureMode(EnumExposureMode exposureMode)
        {
            var ret = camera.SetExposureMode(exposureMode);
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.ExposureMode });
            }
            return ret;
        }

        public override bool SetExposureTime(float exposureTime)
        {
            var ret = camera.SetExposureTime(exposureTime);
            // Raises the event even when the SDK call fails, and tells listeners to reread both
            // exposure and frame rate.
            InternalParamChanged?.Invoke(new[] { EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate });
            return ret;
        }

        public override bool SetGain(float gain)
        {
            var ret = camera.SetGain(gain);
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.Gain });
            }
            return ret;
        }

        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            var ret = camera.SetPixelFormat(pixelFormat);
            if (ret)
            {
                // Also lists AcquisitionFrameRate, so listeners reread it after a format change.
                InternalParamChanged?.Invoke(new[] { EnumParamType.PixelFormat, EnumParamType.AcquisitionFrameRate, });
            }
            return ret;
        }

        public override bool SetSampleBinning(EnumBinning binning)
        {
            var ret = binning == EnumBinning.Binning1;
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.SampleBinning });
            }
            return ret;
        }

        public override bool SetSampleDirection(EnumDirection direction)
        {
            var ret = camera.SetSampleDirection(direction);
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.SampleDirection });
            }
            return ret;
        }

        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            var ret = triggerActivation == EnumTriggerActivation.RisingEdge;
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.TriggerActivation });
            }
            return ret;
        }

        public override bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            var ret = camera.SetTriggerMode(triggerMode);
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.TriggerMode });
            }
            return ret;
        }
        public override bool SoftwareTrigger()
        {
            return camera.SoftwareTrigger();
        }

        public override DigitalShift GetDigitalShift()
        {
            // Digital shift is reported as zero for its minimum, maximum and current value.
            return new DigitalShift(0, 0, 0);
        }

        public override bool SetDigitalShift(float digitalShift)
        {
            // Accepts any value without sending it to the camera, and still raises the change
            // event.
            var ret = true;
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.DigitalShift});
            }
            return ret;
        }

        public override BinningMode GetBinningMode()
        {
            return new BinningMode(new List<EnumBinningMode> { EnumBinningMode.Sum }, EnumBinningMode.Sum);
        }

        public override bool SetBinningMode(EnumBinningMode binningMode)
        {
            var ret = binningMode == EnumBinningMode.Sum;
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.BinningMode });
            }
            return ret;
        }

        public override AutoExposureTimeUpperLimit GetAutoExposureTimeUpperLimit()
        {
            return new AutoExposureTimeUpperLimit(0, 0, 0);
        }

        public override bool SetAutoExposureTimeUpperLimit(float autoExposureTimeUpperLimit)
        {
            var ret = true;
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.AutoExposureTimeUpperLimit});
            }
            return ret;
        }

        public override MechanicalShutter GetMechanicalShutter()
        {
            return new MechanicalShutter(new List<EnumMechanicalShutter> { EnumMechanicalShutter.Off }, EnumMechanicalShutter.Off);
        }

        public override bool SetMechanicalShutter(EnumMechanicalShutter mechanicalShutter)
        {
            var ret = mechanicalShutter == EnumMechanicalShutter.Off;
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.MechanicalShutter });
            }
            return ret;
        }

        public override Rotate GetRotate()
        {
            // Reports no selectable rotations, and SetRotate accepts only RotateDegree0.
            return new Rotate(new List<EnumRotate>(), EnumRotate.RotateDegree0);
        }

        public override bool SetRotate(EnumRotate rotate)
        {
            var ret = rotate == EnumRotate.RotateDegree0;
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.Rotate });
            }
            return ret;
        }

        /// <summary>
        /// These four methods pass device-memory reads and writes straight through to the SDK
        /// wrapper.
        /// </summary>
        public bool WriteMemoryByCameraInfo(StructCameraInfo deviceInfo)
        {
            return camera.WriteMemoryByCameraInfo(deviceInfo);
        }

        public bool WriteMemoryByWaveLength(StructCameraWaveLength waveLength)
        {
            return camera.WriteMemoryByWaveLength(waveLength);
        }

        public StructCameraInfo ReadMemoryByCameraInfo()
        {
            return camera.ReadMemoryByDeviceInfo();
        }

        public StructCameraWaveLength ReadMemoryByWaveLength()
        {
            return camera.ReadMemoryByWaveLength();
        }

        public override UserSet GetUserSetSelector()
        {
            return new UserSet
            {
                Items = new List<EnumUserSet> { EnumUserSet.Default },
                Value = EnumUserSet.Default,
            };
        }

        public override bool SetUserSetSelector(EnumUserSet userSet)
        {
            var ret = userSet == EnumUserSet.Default;
            if (ret)
            {
                InternalParamChanged?.Invoke(new[] { EnumParamType.UserSetSelector });
            }
            return ret;
        }

        /// <summary>
        /// Loading and saving user sets are not performed; both methods return false.
        /// </summary>
        public override bool GetUsetSetLoad()
        {
            return false;
        }

        public override bool SetUsetSetSave()
        {
            return false;
        }
    }
}
