/*
 * Adapts a camera driven through two channels to the shared Camera base: a ToupcamCameraCmdExterm
 * command object opened on a port number handles settings, and a ZenlanoCameraLinkExtern frame
 * grabber handles image data. OpenCamera must run first. It initialises the command port, picks a
 * .ccf configuration file from the current size and pixel format, and builds the grabber.
 * StartGrab then copies the current band height and bit depth onto the grabber before starting it,
 * and each received frame is repackaged as GrabData and raised through GrabedData. Getters wrap
 * the command object's max/min/value or current/range outputs in parameter objects, and setters
 * raise InternalParamChanged with the parameter types they affect.
 */
using Cameras.Parms;
using Cameras.Tools;
using Cameras.ToupcamCameraLink.Entitys;
using Cameras.ZenlanoCameraLink.Expands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Cameras.ToupcamCameraLink
{
    public class ToupcamCameraLinkCamera : Camera
    {
        /// <summary>
        /// Frame grabber. It is null until OpenCamera builds it and is set back to null by
        /// CloseCamera, and StartGrab and StopGrab check it before use.
        /// </summary>
        private ZenlanoCameraLinkExtern cameraLink;

        /// <summary>
        /// Command object used for every setting; created once per instance and disposed in
        /// CloseCamera.
        /// </summary>
        private readonly ToupcamCameraCmdExterm camera;

        /// <summary>
        /// Null when the info passed to the constructor is not a ToupcamCameraLinkInfo; OpenCamera
        /// reads PortNum and Resource from it.
        /// </summary>
        private ToupcamCameraLinkInfo cameraInfo;

        /// <summary>
        /// Searches only the application base directory, without subfolders, and prefers the exact
        /// name width x height _ bits bit: 2048, 256 and 12 give "2048x256_12bit.ccf". With no
        /// exact match it falls back to the first file in the order Directory.GetFiles returns.
        /// With no .ccf files at all it returns null, which OpenCamera turns into an exception.
        /// </summary>
        string GetCCFPath(int width, int height, int bits)
        {
            var files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.ccf", SearchOption.TopDirectoryOnly).ToList();
            var file = files.Where(i => Path.GetFileName(i) == $"{width}x{height}_{bits}bit.ccf").FirstOrDefault();
            if (file == null && files.Count > 0)
            {
                file = files[0];
            }
            return file;
        }

        public ToupcamCameraLinkCamera(ICameraInfo senser) : base(senser)
        {
            camera = new ToupcamCameraCmdExterm(senser);
            cameraInfo = senser as ToupcamCameraLinkInfo;
        }

        public override event GrabedDataEvent GrabedData;

        public override event ConnectionLostEvent ConnectionLost;

        protected override event ParamChangedEvent InternalParamChanged;

        /// <summary>
        /// Order matters here: the command port must be initialised before size, pixel format and
        /// increments can be read, and the .ccf path depends on those reads. A failed port init or
        /// a missing .ccf file throws before any existing grabber is touched.
        /// </summary>
        public override void OpenCamera()
        {
            CheckCameraInfo();
            if (!camera.Init(cameraInfo.PortNum))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.初始化相机失败));
            }
            //波段采集起始位必须为波段递增值的整数倍
            var cwl = _inf.ToCameraWaveLength();
            // Rounds down to a multiple of _heightInc, e.g. a start of 37 with an increment of 4
            // becomes 36; BandNumber on the next line is rounded the same way.
            cwl.BandStart = cwl.BandStart - cwl.BandStart % camera._heightInc;
            cwl.BandNumber = cwl.BandNumber - cwl.BandNumber % camera._heightInc;
            //根据相机分辨率,和位深拼接ccf名称
            camera.GetSize(out var width, out var height);
            camera.GetPixelFormat(out var format, out _);
            // The pixel format enum is cast to int, so its numeric value becomes the bits part of
            // the file name.
            var ccfPath = GetCCFPath(width, height, (int)format);
            if (string.IsNullOrEmpty(ccfPath) || !File.Exists(ccfPath))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.未找到采集卡配置文件));
            }
            //如果之前有打开过,先释放当前打开
            if (cameraLink != null)
            {
                cameraLink.FrameReceived -= CameraLink_FrameReceived;
                cameraLink.Dispose();
                cameraLink = null;
            }
            // The grabber is bound to the acquisition resource recorded during enumeration and to
            // the chosen .ccf file, and the frame handler is attached right after construction.
            cameraLink = new ZenlanoCameraLinkExtern(cameraInfo.Resource, ccfPath, 128);
            cameraLink.FrameReceived += CameraLink_FrameReceived;
            if (cameraLink == null)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.初始化相机失败));
            }
            //频阅顺序模式
            camera.SetExpoReadMode(1);

            // A single zero-offset, zero-height zone is what SetBandROI sends when every zone is
            // closed, so each open starts from the whole band range rather than a leftover ROI.
            camera.SetBandROI(new int[1], new int[1]);
            base.OpenCamera();
        }

        /// <summary>
        /// Works without a prior open: the grabber step is skipped when cameraLink is null, but the
        /// command object is still disposed.
        /// </summary>
        public override void CloseCamera()
        {
            if (cameraLink != null)
            {
                //先释放资源,防止触发事件执行
                var link = cameraLink;
                // Clearing the field before unsubscribing means any StartGrab or StopGrab that
                // runs afterwards sees null and throws instead of reaching a disposed grabber.
                cameraLink = null;
                link.FrameReceived -= CameraLink_FrameReceived;
                link.Dispose();
            }
            camera.Dispose();
            base.CloseCamera();
        }

        /// <summary>
        /// Throws unless OpenCamera has run since the last CloseCamera.
        /// </summary>
        public override void StartGrab()
        {
            if (cameraLink == null)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败));
            }
            //相机录制前设置
            camera.GetBandROI(out var offsets, out var heights, out var heightMax);
            //启动sapera前设置采集高度
            //获取波段的输出帧大小
            var realH = camera.GetRealHeight(offsets, heights, heightMax);
            //启动前设置采集像素位深
            camera.GetPixelFormat(out var format, out _);
            // Bit depth and height are pushed before starting, so the grabber uses the pixel
            // format and band ROI as they stand now, including changes made after OpenCamera.
            cameraLink.SetBitDepth((int)format);
            //启动录制
            cameraLink.SetHeight(realH);
            cameraLink.StartGrab();
            base.StartGrab();
        }

        /// <summary>
        /// Copies fields only: Bands comes from the frame height and Samples from its width.
        /// PixelFormat casts BitDepth back to the enum, mirroring the int cast in StartGrab.
        /// Milliseconds comes from the base class GrabTime, not from the frame.
        /// </summary>
        private void CameraLink_FrameReceived(object sender, FrameReceivedEventArgs e)
        {
            GrabedData?.Invoke(new GrabData()
            {
                Bands = e.Height,
                Samples = e.Width,
                Milliseconds = GrabTime,
                Values = e.Data,
                PixelFormat = (EnumPixelFormat)e.BitDepth,
                FrameId = e.FrameIndex
            });
        }

        public override void StopGrab()
        {
            if (cameraLink == null)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.停止采集失败));
            }
            cameraLink.StopGrab();
            base.StopGrab();
        }

        public override Cameras.Parms.AcquisitionFrameRate GetAcquisitionFrameRate()
        {
            camera.GetFrameRate(out var max, out var min, out var value);
            return new Cameras.Parms.AcquisitionFrameRate(max, min, value);
        }

        /// <summary>
        /// The command result is not checked, so this always returns true and always reports the
        /// frame rate as changed.
        /// </summary>
        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            camera.SetFrameRate(frameRate);
            InternalParamChanged?.Invoke(EnumParamType.AcquisitionFrameRate);
            return true;
        }

        public override ExposureTime GetExposureTime()
        {
            camera.GetExposureTime(out var max, out var min, out var value);
            return new ExposureTime(max, min, value);
        }

        public override bool SetExposureTime(float exposureTime)
        {
            try
            {
                // The uint cast truncates the float, e.g. 1500.7 becomes 1500. Any exception from
                // the command object makes the method return false without raising the change
                // event.
                camera.SetExposureTime((uint)exposureTime);
                // Frame rate is reported together with exposure time, so listeners re-read both.
                InternalParamChanged?.Invoke(EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override SampleBinning GetSampleBinning()
        {
            camera.GetSampleBinning(out var current, out var range);
            return new SampleBinning(range, current);
        }

        public override bool SetSampleBinning(EnumBinning binning)
        {
            // Only a successful set raises InternalParamChanged; the other setters that check the
            // command result follow the same pattern.
            var ok = camera.SetSampleBinning(binning);
            if (ok) InternalParamChanged?.Invoke(EnumParamType.SampleBinning);
            return ok;
        }

        public override BandBinning GetBandBinning()
        {
            camera.GetBandBinning(out var current, out var range);
            return new BandBinning(range, current);
        }

        public override bool SetBandBinning(EnumBinning binning)
        {
            var ok = camera.SetBandBinning(binning);
            if (ok) InternalParamChanged?.Invoke(EnumParamType.BandBinning);
            return ok;
        }

        public override Cameras.Parms.PixelFormat GetPixelFormat()
        {
            camera.GetPixelFormat(out var current, out var range);
            return new Cameras.Parms.PixelFormat(range, current);
        }

        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            var ok = camera.SetPixelFormat(pixelFormat);
            // Also reports the frame rate as changed. The grabber picks up the new format at the
            // next StartGrab, which reads it again.
            if (ok) InternalParamChanged?.Invoke(EnumParamType.PixelFormat, EnumParamType.AcquisitionFrameRate);
            return ok;
        }

        public override TriggerMode GetTriggerMode()
        {
            camera.GetTriggerMode(out var current, out var range);
            return new TriggerMode(range, current);
        }

        /// <summary>
        /// Like SetGain, SetExposureMode, SetTriggerActivation and SetAcquisitionFrameRate, this
        /// ignores the command outcome and returns true.
        /// </summary>
        public override bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            camera.SetTriggerMode(triggerMode);
            InternalParamChanged?.Invoke(EnumParamType.TriggerMode);
            return true;
        }

        public override TriggerActivation GetTriggerActivation()
        {
            camera.GetTriggerActivation(out var current, out var range);
            return new TriggerActivation(range, current);
        }

        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            camera.SetTriggerActivation(triggerActivation);
            InternalParamChanged?.Invoke(EnumParamType.TriggerActivation);
            return true;
        }

        public override Cameras.Parms.Samples GetSamples()
        {
            camera.GetSize(out var width, out var height);
            return new Parms.Samples((uint)width, (uint)width, (uint)width, (uint)width);
        }

        public override Cameras.Parms.Bands GetBands()
        {
            camera.GetBandROI(out var offsets, out var heights, out var heightMax);
            //波段大小
            var bandInc = camera._heightInc;
            var bandMax = heightMax;
            var bandMin = camera._heightMin;
            //获取波段的输出帧大小
            var realH = camera.GetRealHeight(offsets, heights, heightMax);
            // Arguments are increment, maximum, minimum, then the output frame height computed
            // from the current ROI.
            return new Cameras.Parms.Bands((uint)bandInc, (uint)bandMax, (uint)bandMin, (uint)realH);
        }

        public override BandROI GetBandROI()
        {
            //客户端显示一个输出帧内相机偏移量,只显示一个输出帧的波段,注意多个波段可能存在高度值不相同情况比如100 95 100.
            //返回一个输出帧的BandZone
            var bandZones = new List<Cameras.Parms.BandZone>();
            camera.GetBandROI(out var offsets, out var heights, out var heightMax);
            for (int i = 0; i < heights.Length; i++)
            {
                // A zone counts as enabled when its height differs from heightMax, so a
                // full-height zone reads as off. Offset bounds are 0 and heightMax - _heightMin,
                // size bounds are _heightMin and heightMax, and both step by _heightInc.
                var bandZone = new Cameras.Parms.BandZone(i, heightMax != heights[i], new Integer(heightMax - camera._heightMin, 0, camera._heightInc, offsets[i]), new Integer(heightMax, camera._heightMin, camera._heightInc, heights[i]));
                bandZones.Add(bandZone);
            }
            return new Cameras.Parms.BandROI(bandZones);
        }

        public override bool SetBandROI(Cameras.Parms.BandZone bandZone)
        {
            //替换该序号的波段区域,只下发打开的区域,都关闭时恢复整个波段
            camera.GetBandROI(out var offsets, out var heights, out var heightMax);
            // An out-of-range index returns false with no command sent and no event raised.
            if (bandZone.Index < 0 || bandZone.Index >= heights.Length) return false;
            offsets[bandZone.Index] = bandZone.Offset.Value;
            // Disabling sets the height back to heightMax, and the next line keeps only zones
            // shorter than heightMax, so a zone enabled with the full height is dropped the same
            // way. Example: heightMax 100, heights 100, 95, 100, and zone 0 enabled with size 40
            // gives zones 0 and 1, sent with heights {40, 95}. If no zones remain, the single zero
            // zone resets the band range.
            heights[bandZone.Index] = bandZone.Enable ? bandZone.Size.Value : heightMax;
            var zones = Enumerable.Range(0, heights.Length).Where(i => heights[i] < heightMax).ToArray();
            var ok = zones.Length == 0
                ? camera.SetBandROI(new int[1], new int[1])
                : camera.SetBandROI(zones.Select(i => offsets[i]).ToArray(), zones.Select(i => heights[i]).ToArray());
            // Bands is reported too because GetBands derives the output frame height from the ROI.
            if (ok) InternalParamChanged?.Invoke(EnumParamType.BandROI, EnumParamType.Bands);
            return ok;
        }

        public override Gain GetGain()
        {
            camera.GetGain(out var max, out var min, out var value);
            return new Gain(max, min, value);
        }

        public override bool SetGain(float gain)
        {
            // The int cast truncates, e.g. 3.9 becomes 3.
            camera.SetGain((int)gain);
            InternalParamChanged?.Invoke(EnumParamType.Gain);
            return true;
        }

        public override ExposureMode GetExposureMode()
        {
            camera.GetExposureMode(out var current, out var range);
            return new ExposureMode(range, current);
        }

        public override bool SetExposureMode(EnumExposureMode exposureAuto)
        {
            camera.SetExposureMode(exposureAuto);
            InternalParamChanged?.Invoke(EnumParamType.ExposureMode);
            return true;
        }

        public override Cameras.Parms.SampleDirection GetSampleDirection()
        {
            camera.GetSampleDirection(out var current, out var range);
            return new Cameras.Parms.SampleDirection(range, current);
        }

        public override bool SetSampleDirection(EnumDirection direction)
        {
            var ok = camera.SetSampleDirection(direction);
            if (ok) InternalParamChanged?.Invoke(EnumParamType.SampleDirection);
            return ok;
        }

        public override Cameras.Parms.BandDirection GetBandDirection()
        {
            camera.GetBandDirection(out var current, out var range);
            return new Cameras.Parms.BandDirection(range, current);
        }

        public override bool SetBandDirection(EnumDirection direction)
        {
            var ok = camera.SetBandDirection(direction);
            // Band direction changes also report BandROI as changed, so listeners re-read the
            // zones.
            if (ok) InternalParamChanged?.Invoke(EnumParamType.BandDirection, EnumParamType.BandROI);
            return ok;
        }

        public override bool SoftwareTrigger()
        {
            return camera.SoftwareTrigger();
        }

        public override DigitalShift GetDigitalShift()
        {
            // Digital shift sends no command: the getter reports zeros, and the setter accepts any
            // value, returns true and raises the change event.
            return new DigitalShift(0, 0, 0);
        }

        public override bool SetDigitalShift(float digitalShift)
        {
            var ok = true;
            if (ok) InternalParamChanged?.Invoke(EnumParamType.DigitalShift);
            return ok;
        }

        public override BinningMode GetBinningMode()
        {
            camera.GetBinningMode(out var current, out var range);
            return new BinningMode(range, current);
        }

        public override bool SetBinningMode(EnumBinningMode binningMode)
        {
            var ok = camera.SetBinningMode(binningMode);
            if (ok) InternalParamChanged?.Invoke(EnumParamType.BinningMode);
            return ok;
        }

        public override AutoExposureTimeUpperLimit GetAutoExposureTimeUpperLimit()
        {
            camera.GetAutoExposureTimeUpperLimit(out var max, out var min, out var value);
            return new AutoExposureTimeUpperLimit(max, min, value);
        }

        public override bool SetAutoExposureTimeUpperLimit(float autoExposureTimeUpperLimit)
        {
            // Truncated by the uint cast, as in SetExposureTime.
            var ok = camera.SetAutoExposureTimeUpperLimit((uint)autoExposureTimeUpperLimit);
            if (ok) InternalParamChanged?.Invoke(EnumParamType.AutoExposureTimeUpperLimit);
            return ok;
        }

        public override MechanicalShutter GetMechanicalShutter()
        {
            camera.GetMechanicalShutter(out var current, out var range);
            return new MechanicalShutter(range, current);
        }

        public override bool SetMechanicalShutter(EnumMechanicalShutter mechanicalShutter)
        {
            var ok = camera.SetMechanicalShutter(mechanicalShutter);
            if (ok) InternalParamChanged?.Invoke(EnumParamType.MechanicalShutter);
            return ok;
        }

        public override Rotate GetRotate()
        {
            // Rotation is fixed at 0 degrees with an empty option list. SetRotate accepts only
            // that value and returns false for any other.
            return new Rotate(new List<EnumRotate>(), EnumRotate.RotateDegree0);
        }

        public override bool SetRotate(EnumRotate rotate)
        {
            var ok = rotate == EnumRotate.RotateDegree0;
            if (ok) InternalParamChanged?.Invoke(EnumParamType.Rotate);
            return ok;
        }

        public override UserSet GetUserSetSelector()
        {
            return camera.GetUserSetSelector();
        }

        public override bool SetUserSetSelector(EnumUserSet userSet)
        {
            var ok = camera.SetUserSetSelector(userSet);
            if (ok) InternalParamChanged?.Invoke(EnumParamType.UserSet);
            return ok;
        }

        public override bool GetUsetSetLoad()
        {
            return camera.GetUsetSetLoad();
        }

        public override bool SetUsetSetSave()
        {
            return camera.SetUsetSetSave();
        }
    }
}
