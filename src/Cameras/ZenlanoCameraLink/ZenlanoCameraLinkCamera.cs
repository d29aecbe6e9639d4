/*
 * Adapts a camera driven through two channels to the common Camera base. Image frames come from a
 * CameraLink frame grabber wrapped by ZenlanoCameraLinkExtern, and settings go over the serial
 * calls in ZenlanoCameraCmdExtern. OpenCamera builds the grabber link from a .ccf file and the
 * info's resource, then opens the serial port and writes the sensor window from the configured
 * wavelength band. StartGrab sizes the grabber to that window, and each received frame is
 * forwarded through GrabedData. Getters read live values, setters write them and raise
 * InternalParamChanged naming what listeners should re-read, and features the camera lacks are
 * reported as one fixed choice.
 */
using Cameras.Parms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DALSA.SaperaLT.SapClassBasic;
using Cameras.ZenlanoCameraLink.Expands;
using Cameras.Tools;
using Cameras.ZenlanoCameraLink.Entitys;

namespace Cameras.ZenlanoCameraLink
{
    public class ZenlanoCameraLinkCamera : Camera
    {
        /// <summary>
        /// 相机
        /// </summary>
        internal static ZenlanoCameraLinkExtern cameraLink = null;
        /// <summary>
        /// 相机信息
        /// </summary>
        ZenlanoCameraLinkInfo cameraInfo;

        /// <summary>
        /// 获取CCF配置文件路径
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="bits"></param>
        /// <returns></returns>
        private string GetCCFPath(int width, int height, int bits)
        {
            // Only the application's base directory is searched, not its subfolders.
            var ccfFiles = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.ccf", SearchOption.TopDirectoryOnly).ToList();
            // An exact name is preferred, e.g. 640, 512 and 14 look for 640x512_14bit.ccf.
            var fileName = ccfFiles.Where(i => Path.GetFileName(i) == $"{width}x{height}_{bits}bit.ccf").FirstOrDefault();
            // Without an exact match, the first .ccf in the order GetFiles returned is used. With
            // no .ccf at all the result is null, and OpenCamera throws.
            if (fileName == null && ccfFiles.Count > 0) fileName = ccfFiles[0];
            return fileName;
        }

        /// <summary>
        /// These are the full sensor size. They pick the .ccf file, act as the upper limit for
        /// samples and bands, and give the full height when the band zone is switched off.
        /// </summary>
        int MaxWidth = 640;
        int MaxHeight = 512;

        /// <summary>
        /// This value goes to the grabber in StartGrab and into the .ccf name. It matches the
        /// single Mono14 format that GetPixelFormat reports.
        /// </summary>
        int Bitdepth = 14;

        /// <summary>
        /// 相机
        /// </summary>
        /// <param name="senser"></param>
        public ZenlanoCameraLinkCamera(ICameraInfo senser) : base(senser)
        {
            var waveLength = _inf.ToCameraWaveLength();
            // Band start and band count are rounded down to multiples of 4, e.g. a start of 37
            // becomes 36 and a count of 203 becomes 200.
            waveLength.BandStart -= waveLength.BandStart % 4;
            waveLength.BandNumber -= waveLength.BandNumber % 4;
            // as yields null when senser is a different info type.
            cameraInfo = senser as ZenlanoCameraLinkInfo;
        }

        /// <summary>
        /// 连接丢失事件
        /// </summary>
        public override event ConnectionLostEvent ConnectionLost;
        /// <summary>
        /// 图像数据事件
        /// </summary>
        public override event GrabedDataEvent GrabedData;
        /// <summary>
        /// 参数改变事件
        /// </summary>
        protected override event ParamChangedEvent InternalParamChanged;

        #region 硬件接口方法
        /// <summary>
        /// 据打开相机
        /// </summary>
        public override void OpenCamera()
        {
            // An already open camera is left untouched, and nothing is rebuilt.
            if (IsOpen) return;
            CheckCameraInfo();
            cameraLink?.Dispose();
            // The .ccf is chosen by full sensor size, not by the current window.
            var filename = GetCCFPath(MaxWidth, MaxHeight, Bitdepth);
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.未找到采集卡配置文件));
            }
            // The field is static, so a link left by an earlier open of this or any other instance
            // is unhooked and disposed before a new one is built.
            if (cameraLink != null)
            {
                cameraLink.FrameReceived -= CameraLink_FrameReceived;
                cameraLink.Dispose();
                cameraLink = null;
            }
            // The grabber link is created before the serial port is opened. Its Width and Height
            // are used further down as the full window.
            cameraLink = new ZenlanoCameraLinkExtern(cameraInfo.Resource, filename, 128);
            cameraLink.FrameReceived += CameraLink_FrameReceived;
            if (cameraLink == null)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }
            //打开相机
            if (!ZenlanoCameraCmdExtern.Init())
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            // OpenCOM gives up after 3 seconds, and a timeout is reported the same way as a failed
            // open.
            if (!ZenlanoCameraCmdExtern.OpenCOM(cameraInfo.Device))
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.未找到串口));
            if (!ZenlanoCameraCmdExtern.StartCOM())
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.未找到串口));

            // The window starts at full grabber width and height. When the info has a band count
            // for index 1, that band's start and count set the vertical offset and height instead,
            // e.g. start 100 and count 200 give ROI (0, 100, width, 200).
            var offsetX = 0;
            var offsetY = 0;
            var width = cameraLink.Width;
            var height = cameraLink.Height;
            if (_inf.ToCameraWaveLengthByBandNumber(1) > 0)
            {
                offsetY = _inf.ToCameraWaveLengthByBandStart(1);
                height = _inf.ToCameraWaveLengthByBandNumber(1);
            }
            ZenlanoCameraCmdExtern.SetRoi(offsetX, offsetY, width, height);
            // The window is read back after the write, but the values read are not used further
            // here.
            ZenlanoCameraCmdExtern.GetRoi(out offsetX, out offsetY, out width, out height);
            // This is reached only if none of the checks above threw. A failed SetRoi does not
            // stop the open.
            base.OpenCamera();
        }

        public override void CloseCamera()
        {
            // The static field is cleared before the link is disposed, so it never points at a
            // link being torn down.
            if (cameraLink != null)
            {
                var link = cameraLink;
                cameraLink = null;
                link.FrameReceived -= CameraLink_FrameReceived;
                link.Dispose();
            }
            //关闭相机
            ZenlanoCameraCmdExtern.StopCOM();
            // Together with StopCOM above, this undoes OpenCamera's serial steps in reverse order.
            // Results are ignored, so a port that is already gone does not stop base.CloseCamera
            // from running.
            ZenlanoCameraCmdExtern.CloseCOM();
            ZenlanoCameraCmdExtern.UnInit();
            base.CloseCamera();
        }

        public override void StartGrab()
        {
            // A closed camera, or one that is already grabbing, is left as is without error.
            if (!IsOpen || IsGrab) return;
            if (cameraLink == null)
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败));
            // Only the window height is used. It becomes the grabber's frame height, so frames
            // follow the sensor ROI, and a failed read leaves it at 0.
            ZenlanoCameraCmdExtern.GetRoi(out _, out _, out var width, out var height);
            cameraLink.SetBitDepth(Bitdepth);
            cameraLink.SetHeight(height);
            cameraLink.StartGrab();
            base.StartGrab();
        }

        /// <summary>
        /// Runs for each frame the link raises. Frame height is reported as Bands and width as
        /// Samples. BitDepth is cast straight to EnumPixelFormat, giving the member whose number
        /// equals the bit depth. Milliseconds takes the GrabTime property, not a value from the
        /// frame.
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
            // Throws whenever no link exists, even if grabbing was never started.
            if (cameraLink == null)
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.停止采集失败));
            cameraLink.StopGrab();
            base.StopGrab();
        }
        #endregion

        #region 相机参数
        /// <summary>
        /// 采集帧频
        /// </summary>
        /// <returns></returns>
        public override AcquisitionFrameRate GetAcquisitionFrameRate()
        {
            // The frame rate and its range come from separate serial reads, and a failure in
            // either one throws.
            if (!ZenlanoCameraCmdExtern.GetFps(out var value))
            {
                throw new Exception("Get fps fail");
            }
            if (!ZenlanoCameraCmdExtern.GetFpsRange(out var max, out var min))
            {
                throw new Exception("Get fpsRange fail");
            }
            // The value is clamped into the range, e.g. 120 with a range of 10 to 100 gives 100.
            // If min exceeds max, min wins because Math.Max runs last.
            value = Math.Max(Math.Min(value, max), min);
            return new AcquisitionFrameRate(max, min, value);
        }
        /// <summary>
        /// 曝光模式
        /// 固定模式：EnumExposureMode.Off
        /// 连续模式：EnumExposureMode.Continuous
        /// 单帧模式： EnumExposureMode.Once
        /// </summary>
        /// <returns></returns>
        public override ExposureMode GetExposureMode()
        {
            // Only the fixed Off mode is offered, and no camera call is made.
            var mode = EnumExposureMode.Off;
            return new ExposureMode(new List<EnumExposureMode> { mode }, mode);
        }
        /// <summary>
        /// 曝光时间
        /// 单位微秒
        /// </summary>
        /// <returns></returns>
        public override ExposureTime GetExposureTime()
        {
            if (!ZenlanoCameraCmdExtern.GetExposureTime(out var value))
            {
                throw new Exception("GetExposureTime fail");
            }
            if (!ZenlanoCameraCmdExtern.GetExposureTimeRange(out var max, out var min))
            {
                throw new Exception("GetExposureTimeRange fail");
            }
            // This is the same clamp as for the frame rate.
            value = Math.Max(Math.Min(value, max), min);
            return new ExposureTime(max, min, value);
        }

        public override Gain GetGain()
        {
            if (!ZenlanoCameraCmdExtern.GetGain(out var value))
            {
                throw new Exception("GetExposureTime fail");
            }
            if (!ZenlanoCameraCmdExtern.GetGainRange(out var max, out var min))
            {
                throw new Exception("GetExposureTimeRange fail");
            }
            // Unlike frame rate and exposure, gain is returned without clamping to its range.
            return new Gain(max, min, value);
        }

        /// <summary>
        /// 采集位数
        /// 数字量16位：EnumPixelFormat.Mono16
        /// 数字量12位：EnumPixelFormat.Mono12
        /// 数字量10位：EnumPixelFormat.Mono10
        /// 数字量8位： EnumPixelFormat.Mono8
        /// </summary>
        /// <returns></returns>
        public override PixelFormat GetPixelFormat()
        {
            // This single fixed format matches Bitdepth, and SetPixelFormat accepts only this
            // value.
            var mode = EnumPixelFormat.Mono14;
            return new PixelFormat(new List<EnumPixelFormat> { mode }, mode);
        }
        /// <summary>
        /// 输出通道的数量
        /// 本机设备的探元数量
        /// </summary>
        /// <returns></returns>
        public override SampleBinning GetSampleBinning()
        {
            EnumBinning binning = EnumBinning.Binning1;
            return new SampleBinning(new List<EnumBinning> { binning }, binning);
        }
        /// <summary>
        /// 样本数
        /// 采集一次输出的探元数量
        /// </summary>
        /// <returns></returns>
        public override Samples GetSamples()
        {
            if (!ZenlanoCameraCmdExtern.GetWidth(out var samples))
            {
                throw new Exception("GetSamples fail");
            }
            // The limits are the constants 8, MaxWidth (640) and 8. Only the current value, the
            // window width, comes from the camera.
            return new Samples(8u, (uint)MaxWidth, 8u, samples);
        }

        /// <summary>
        /// 输出波段数量
        /// 单帧模式：1
        /// 位置模式：扫描的波段数
        /// 时间模式：1
        /// </summary>
        /// <returns></returns>
        public override BandBinning GetBandBinning()
        {
            EnumBinning binning = EnumBinning.Binning1;
            return new BandBinning(new List<EnumBinning> { binning }, binning);
        }

        /// <summary>
        /// 波段数
        /// 单帧模式：1
        /// 位置模式：场景波段数
        /// 时间模式：1
        /// </summary>
        /// <returns></returns>
        public override Bands GetBands()
        {
            if (!ZenlanoCameraCmdExtern.GetHeight(out var bands))
            {
                throw new Exception("GetBands fail");
            }
            // The limits are 1, MaxHeight (512) and 4. The current count is the camera's window
            // height.
            return new Bands(1u, (uint)MaxHeight, 4u, bands);
        }

        public override BandROI GetBandROI()
        {
            if (!ZenlanoCameraCmdExtern.GetRoi(out var offsetX, out var offsetY, out var width, out var height))
            {
                throw new Exception("GetBandROI fail");
            }
            // The offset is made relative to the configured band start, the inverse of SetBandROI,
            // e.g. a sensor offset of 150 with a band start of 100 is reported as 50.
            if (_inf?.ToCameraWaveLengthByBandNumber(1) > 0)
            {
                offsetY -= _inf.ToCameraWaveLengthByBandStart(1);
            }
            var minBandNumber = 4;
            var incBandnumber = 1;

            // The single zone counts as enabled whenever the window is shorter than full height.
            // Its offset ranges from 0 to MaxHeight minus height (a height of 200 allows 0 to
            // 312), and its size from 4 to MaxHeight in steps of 1.
            return new BandROI(
                new List<BandZone>
                {
                    new BandZone(0, height != MaxHeight,
                    new Integer(MaxHeight - height, 0, incBandnumber, offsetY),
                    new Integer(MaxHeight, minBandNumber, incBandnumber, height))
                });
        }
        /// <summary>
        /// 设置波段区域（相机只有一个窗口，关闭时为全高）
        /// </summary>
        /// <param name="bandZone"></param>
        /// <returns></returns>
        public override bool SetBandROI(BandZone bandZone)
        {
            // Horizontal offset and width are kept from the current window, so only the vertical
            // part changes.
            ZenlanoCameraCmdExtern.GetRoi(out var offsetX, out _, out var width, out _);
            // A disabled zone, or a size of 0, falls back to full sensor height starting at row 0.
            var offsetY = bandZone.Enable ? bandZone.Offset.Value : 0;
            var height = bandZone.Enable && bandZone.Size.Value > 0 ? bandZone.Size.Value : MaxHeight;
            // With a configured band, the offset is shifted by the band start and the height is
            // capped at the band count. For example, offset 20, size 300, start 100 and count 200
            // give row 120 and height 200.
            if (_inf?.ToCameraWaveLengthByBandNumber(1) > 0)
            {
                offsetY += _inf.ToCameraWaveLengthByBandStart(1);
                height = Math.Min(height, _inf.ToCameraWaveLengthByBandNumber(1));
            }
            var ok = ZenlanoCameraCmdExtern.SetRoi(offsetX, offsetY, width, height);
            // Listeners are told to re-read the ROI, band count and wavelengths only when the
            // write succeeded.
            if (ok) InternalParamChanged?.Invoke(EnumParamType.BandROI, EnumParamType.Bands, EnumParamType.Wavelength);
            return ok;
        }
        /// <summary>
        /// 	触发边沿
        /// FallingEdge：下降沿；
        /// RisingEdge：上升沿；
        /// AnyEdge：上升沿/下降沿；
        /// 无需触发也设置为RisingEdge
        /// </summary>
        /// <returns></returns>
        public override TriggerActivation GetTriggerActivation()
        {
            // Only rising edge is offered, and no camera call is made.
            var act = EnumTriggerActivation.RisingEdge;
            return new TriggerActivation(new List<EnumTriggerActivation> { act }, act);
        }

        /// <summary>
        /// 触发模式：
        /// EXPOSURE: 硬件外触发，触发主要用于精确控制成像时间，   
        /// FIXED_RATE：软件触发,触发主要用于多帧、帧频连续成像或背景与目标分开成像的区分，
        /// 内部触发是将帧频转化到硬件上的数据输出速度，一般通过数据采集卡设置达到数据输出速度的设置
        /// </summary>
        /// <returns></returns>
        public override TriggerMode GetTriggerMode()
        {
            var internalTrigger = false;
            if (!ZenlanoCameraCmdExtern.GetInTriggerEnable(ref internalTrigger))
            {
                throw new Exception("GetTriggerMode fail");
            }
            // An enabled internal trigger maps to Off, and a disabled one maps to Line1.
            var mode = internalTrigger ? EnumTriggerMode.Off : EnumTriggerMode.Line1;
            return new TriggerMode(new List<EnumTriggerMode> { EnumTriggerMode.Off, EnumTriggerMode.Line1 }, mode);
        }

        /// <summary>
        /// 设置采集帧频
        /// </summary>
        /// <param name="frameRate"></param>
        /// <returns></returns>
        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            var ok = ZenlanoCameraCmdExtern.SetFps(frameRate);
            // Unlike SetBandROI, this raises the change event whether or not SetFps succeeded.
            InternalParamChanged?.Invoke(EnumParamType.AcquisitionFrameRate);
            return ok;
        }
        /// <summary>
        /// 设置曝光模式
        /// </summary>
        /// <param name="exposureAuto"></param>
        /// <returns></returns>
        public override bool SetExposureMode(EnumExposureMode exposureAuto)
        {
            // Nothing is sent to the camera. Only Off is accepted, and anything else returns
            // false.
            var ok = exposureAuto == EnumExposureMode.Off;
            if (ok) InternalParamChanged?.Invoke(EnumParamType.ExposureMode);
            return ok;
        }
        /// <summary>
        /// 设置曝光时间
        /// </summary>
        /// <param name="exposureTime"></param>
        /// <returns></returns>
        public override bool SetExposureTime(float exposureTime)
        {
            var ok = ZenlanoCameraCmdExtern.SetExposureTime(exposureTime);
            // Exposure and frame rate are both announced, so listeners re-read the frame rate
            // after an exposure change.
            InternalParamChanged?.Invoke(EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate);
            return ok;
        }

        public override bool SetGain(float gain)
        {
            // The float gain is truncated toward zero before it is sent, e.g. 3.7 becomes 3.
            var ok = ZenlanoCameraCmdExtern.SetGain((int)gain);
            InternalParamChanged?.Invoke(EnumParamType.Gain);
            return ok;
        }
        /// <summary>
        /// 设置采集位数
        /// </summary>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            var ok = pixelFormat == EnumPixelFormat.Mono14;
            //更改采集位数会清空之前的设置
            if (ok) InternalParamChanged?.Invoke(EnumParamType.PixelFormat);
            return ok;
        }
        /// <summary>
        /// 设置输出通道的数量
        /// </summary>
        public override bool SetSampleBinning(EnumBinning binning)
        {
            // Only Binning1 counts as success, and no camera call is made.
            var ok = binning == EnumBinning.Binning1;
            InternalParamChanged?.Invoke(EnumParamType.SampleBinning);
            return ok;
        }

        /// <summary>
        /// 设置单次拍摄的波段数
        /// </summary>

        public override bool SetBandBinning(EnumBinning binning)
        {
            var ok = binning == EnumBinning.Binning1;
            if (ok) InternalParamChanged?.Invoke(EnumParamType.BandBinning);
            return ok;
        }
        /// <summary>
        /// 设置触发方式
        /// </summary>
        /// <param name="triggerActivation"></param>
        /// <returns></returns>
        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            var ok = triggerActivation == EnumTriggerActivation.RisingEdge;
            if (ok) InternalParamChanged?.Invoke(EnumParamType.TriggerActivation);
            return ok;
        }
        /// <summary>
        /// 设置跳帧采集
        /// </summary>
        /// <param name="triggerMode"></param>
        /// <returns></returns>
        public override bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            // Any mode other than Off, not only Line1, turns the internal trigger off.
            var ok = ZenlanoCameraCmdExtern.SetInTriggerEnable(triggerMode == EnumTriggerMode.Off);
            InternalParamChanged?.Invoke(EnumParamType.TriggerMode);
            return ok;
        }

        /// <summary>
        /// 推扫方向
        /// </summary>
        /// <returns></returns>
        public override SampleDirection GetSampleDirection()
        {
            // The result of the flip read is ignored. A failed read leaves hFlip false, so
            // Original is reported.
            ZenlanoCameraCmdExtern.GetHFlip(out var hFlip);
            var direction = hFlip ? EnumDirection.Reverse : EnumDirection.Original;
            return new SampleDirection(new List<EnumDirection> { EnumDirection.Original, EnumDirection.Reverse }, direction);
        }

        public override bool SetSampleDirection(EnumDirection direction)
        {
            // Reverse sets HFlip, and any other direction clears it.
            var ok = ZenlanoCameraCmdExtern.SetHFlip(direction == EnumDirection.Reverse);
            if (ok) InternalParamChanged?.Invoke(EnumParamType.SampleDirection);
            return ok;
        }


        /// <summary>
        /// 波段方向
        /// </summary>
        /// <returns></returns>
        public override BandDirection GetBandDirection()
        {
            // VFlip backs the band direction in the same way that HFlip backs the sample
            // direction.
            ZenlanoCameraCmdExtern.GetVFlip(out var vFlip);
            var direction = vFlip ? EnumDirection.Reverse : EnumDirection.Original;
            return new BandDirection(new List<EnumDirection> { EnumDirection.Original, EnumDirection.Reverse }, direction);
        }

        public override bool SetBandDirection(EnumDirection direction)
        {
            var ok = ZenlanoCameraCmdExtern.SetVFlip(direction == EnumDirection.Reverse);
            // The band ROI is announced as changed along with the direction.
            if (ok) InternalParamChanged?.Invoke(EnumParamType.BandDirection, EnumParamType.BandROI);
            return ok;
        }

        /// <summary>
        /// Software triggering is not offered.
        /// </summary>
        public override bool SoftwareTrigger() => false;
        public override DigitalShift GetDigitalShift()
        {
            // Digital shift is reported as all zeros, and the setter below sends nothing.
            return new DigitalShift(0, 0, 0);
        }

        public override bool SetDigitalShift(float digitalShift)
        {
            // Any value is accepted and announced without reaching the camera.
            var ok = true;
            if (ok) InternalParamChanged?.Invoke(EnumParamType.DigitalShift);
            return ok;
        }

        public override BinningMode GetBinningMode()
        {
            return new BinningMode(new List<EnumBinningMode> { EnumBinningMode.Sum }, EnumBinningMode.Sum);
        }

        public override bool SetBinningMode(EnumBinningMode binningMode)
        {
            var ok = binningMode == EnumBinningMode.Sum;
            if (ok) InternalParamChanged?.Invoke(EnumParamType.BinningMode);
            return ok;
        }

        public override AutoExposureTimeUpperLimit GetAutoExposureTimeUpperLimit()
        {
            return new AutoExposureTimeUpperLimit(0, 0, 0);
        }


        public override bool SetAutoExposureTimeUpperLimit(float autoExposureTimeUpperLimit)
        {
            var ok = true;
            if (ok) InternalParamChanged?.Invoke(EnumParamType.AutoExposureTimeUpperLimit);
            return ok;
        }

        public override MechanicalShutter GetMechanicalShutter()
        {
            return new MechanicalShutter(new List<EnumMechanicalShutter> { EnumMechanicalShutter.Off }, EnumMechanicalShutter.Off);
        }

        public override bool SetMechanicalShutter(EnumMechanicalShutter mechanicalShutter)
        {
            var ok = mechanicalShutter == EnumMechanicalShutter.Off;
            if (ok) InternalParamChanged?.Invoke(EnumParamType.MechanicalShutter);
            return ok;
        }
        public override Rotate GetRotate()
        {
            // The choice list is empty while the value is RotateDegree0, and SetRotate still
            // accepts that one value.
            return new Rotate(new List<EnumRotate> { }, EnumRotate.RotateDegree0);
        }

        public override bool SetRotate(EnumRotate rotate)
        {
            var ok = rotate == EnumRotate.RotateDegree0;
            if (ok) InternalParamChanged?.Invoke(EnumParamType.Rotate);
            return ok;
        }
        public override UserSet GetUserSetSelector()
        {
            return new UserSet() { Items = new List<EnumUserSet> { EnumUserSet.Default }, Value = EnumUserSet.Default };
        }

        public override bool SetUserSetSelector(EnumUserSet userSet)
        {
            var ok = userSet == EnumUserSet.Default;
            if (ok) InternalParamChanged?.Invoke(EnumParamType.UserSet);
            return ok;
        }
        /// <summary>
        /// User set load and save are not supported and report false.
        /// </summary>
        public override bool GetUsetSetLoad()
        {
            return false;
        }

        public override bool SetUsetSetSave()
        {
            return false;
        }
        #endregion
    }
}
