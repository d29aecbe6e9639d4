/*
 * Drives one camera through the ZenlanoCameraCmdExtern command wrapper and maps the generic Camera
 * parameter API onto it. OpenCamera runs a fixed setup sequence: binning mode, trigger, sample and
 * band binning, then ROI 0 over the whole window. StartGrab starts a background thread. That
 * thread polls for frames, copies each into a Mono16 GrabData and raises GrabedData until StopGrab
 * clears the shared flag and joins it. Setters raise InternalParamChanged with the parameter types
 * a listener should re-read. Band ROIs are cached in the zones list, and any setter that moves
 * bands or ROIs clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cameras.Parms;
using System.Threading;
using Cameras.Tools;
using Cameras.Zenlano.Expands;
using System.Runtime.InteropServices;
using Cameras.Zenlano.Entitys;

namespace Cameras.Zenlano
{
    /// <summary>
    ///  泰禾光电相机
    /// </summary>
    public partial class ZenlanoCamera : Camera
    {
        /// <summary>
        /// Holds the senser argument when it is a ZenlanoCameraInfo; the as-cast leaves it null for
        /// any other info type. OpenCamera reads DeviceIndex from it.
        /// </summary>
        private ZenlanoCameraInfo cameraInfo;
        public ZenlanoCamera(ICameraInfo senser) : base(senser)
        {
            cameraInfo = senser as ZenlanoCameraInfo;
            
            // The command wrapper gets the same info object; every hardware call in this class
            // goes through it.
            camera = new ZenlanoCameraCmdExtern(senser);
        }

        public override event ConnectionLostEvent ConnectionLost;

        public override event GrabedDataEvent GrabedData; // 数据采集完成时触发

        protected override event ParamChangedEvent InternalParamChanged;       //相机参数内部变化时触发
        
        /// <summary>
        /// Returns at once if already open. Otherwise each setup step must succeed in order, and
        /// any failed step throws the same open-failure message. base.OpenCamera runs only after
        /// every step has passed.
        /// </summary>
        public override void OpenCamera()
        {
            if (IsOpen)
                return;
            CheckCameraInfo();
            Console.WriteLine("OpenDevice");
            // 使用设备枚举时的索引号打开相机
            if (!camera.OpenDevice(cameraInfo.DeviceIndex))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }
            Console.WriteLine("SetBinningMode");
            if (!camera.SetBinningMode( //设置取带方式
                ZenlanoCam_BinningMode.binningSum))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }
            Console.WriteLine("SetTriggerEnable");

            if (!camera.SetTriggerEnable(false)) //设置外触发
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }
            Console.WriteLine("SetSampleBinning");
            if (!camera.SetSampleBinning(EnumBinning.Binning1)) // 设置 列像素合并
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }
            Console.WriteLine("SetBandBinning");
            if (!camera.SetBandBinning(EnumBinning.Binning1)) // 设置 行像素合并
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }
            Console.WriteLine("GetHeightMax");
            // The first output is used as the top row of the full window and the second as its
            // height. They feed the ROI call below so channel 0 covers the whole window.
            camera.GetHeightMax(out var y, out var height, out var heightMin, out var heightInc);

            Console.WriteLine($"SetRoi e y{y} height{height}");

            if (!camera.SetRoi(0,true,y,height)) //设置ROI 1通道
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }
            Console.WriteLine("OpenCamera  Ok ");
            base.OpenCamera();
        }

        /// <summary>
        /// StopGrab comes first so the grab thread has ended before the device is closed.
        /// </summary>
        public override void CloseCamera()
        {
            StopGrab();
            camera.CloseDevice();
            base.CloseCamera();
        }

        /// <summary>
        /// Does nothing unless the camera is open and not grabbing. A StartDevice failure throws
        /// the open-failure message. Failures after that are wrapped as a start-grab failure with
        /// the cause kept as the inner exception.
        /// </summary>
        public override void StartGrab()
        {
            if (!IsOpen || IsGrab)
                return;
            if (!camera.StartDevice()) // 让相机进入图像采集模式并准备触发
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }

            try
            {
                // Wavelengths are fetched only when the info reports a positive fixed count.
                if (_inf.ToCameraWaveLengthByFixedCount() > 0)
                {
                    GetWavelength();
                }

                _threadFlag = true;
                // A background thread does not keep the process alive on exit. The highest
                // priority helps the polling loop keep up with the frame rate.
                _grabThread = new Thread(OnGetGrabData)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Highest
                };
                _grabThread.Start();


                base.StartGrab();
            }
            catch (Exception e)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败), e);
            }
        }

        /// <summary>
        /// The flag is cleared before stopping the device so the loop ends at its next check. Join
        /// then waits for that, so GrabedData no longer fires once base.StopGrab runs.
        /// </summary>
        public override void StopGrab()
        {

            if (!IsOpen || !IsGrab)
                return;
            try
            {
                _threadFlag = false;
                // 让相机停止采集图像
                camera.StopDevice();
                _grabThread.Join();
                base.StopGrab();
            }
            catch (Exception e)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.停止采集失败), e);
            }
        }

        /// <summary>
        /// Runs on the grab thread. Width and height are read once, so the buffer size stays fixed
        /// for the whole grab.
        /// </summary>
        private void OnGetGrabData()
        {
            camera.GetWidth(out var samples);
            camera.GetHeight(out var bands);
            // FrameId starts at 0 and counts only frames that were delivered. A zero pointer is
            // skipped without taking a number.
            var index = 0ul;
            while (_threadFlag)
            {
                var dataPtr = camera.GetImageData();

                if (dataPtr != IntPtr.Zero)
                {
                    // Two bytes per pixel because frames are tagged Mono16. For example, 640
                    // samples by 224 bands gives 286720 bytes. A fresh array is made for each
                    // frame, so subscribers may keep it.
                    byte[] bytes = new byte[samples * bands * 2];
                    Marshal.Copy(dataPtr, bytes, 0, bytes.Length);
                    GrabData imageGrabdata = new GrabData()
                    {
                        Bands = bands,
                        Samples = samples,
                        Milliseconds = GrabTime,
                        PixelFormat = EnumPixelFormat.Mono16,
                        Values = bytes,
                        FrameId = index ++
                    };
                    // When fixed wave indexes are set, KeepBands reduces the frame to those bands
                    // before subscribers see it.
                    if (FixedWaveIndexs?.Length>0)
                    {
                        GrabDataHandler.KeepBands(imageGrabdata, FixedWaveIndexs);
                    }

                    // Subscribers run on the grab thread, so slow handlers delay the next poll.
                    GrabedData?.Invoke(imageGrabdata);
                }
            }
        }

        /// <summary>
        /// Both reads must succeed or the call throws. The range call returns high before low.
        /// </summary>
        public override AcquisitionFrameRate GetAcquisitionFrameRate()
        {
            // 获取帧频参数
            bool ret;
            ret = camera.GetFps(out float fps);
            if (!ret) // 获取帧频失败
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }

            // 获取帧频支持的取值范围
            float range_low, range_high;

            ret = camera.GetFpsRange(out range_high, out range_low);
            if (!ret) // 获取帧频取值范围失败
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }

            // Clamps the reported value into the device range. For example, with range 10–500 a
            // read of 600 becomes 500 and a read of 5 becomes 10.
            fps = Math.Max(Math.Min(fps, range_high), range_low);
            return new AcquisitionFrameRate(range_high, range_low, fps);
        }

        public override ExposureMode GetExposureMode()
        {
            // 获取当前曝光方式
            camera.GetExposureMode(out var mode);

            // The choice list is fixed at Off and Continuous; only the current mode comes from the
            // device.
            return new ExposureMode(
                        new List<EnumExposureMode>() {
                            EnumExposureMode.Off,   // 定时曝光，固定时间
                            EnumExposureMode.Continuous,    // 脉宽曝光，跟随触发脉冲
                        },
                        mode);
        }

        public override ExposureTime GetExposureTime()
        {
            // 获取曝光时间
            bool ret;
            float exp;
            ret = camera.GetExposureTime(out exp);
            if (!ret) // 获取曝光失败
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            // 获取曝光支持的数值范围
            float range_low, range_high;
            ret = camera.GetExposureTimeRange(out range_high, out range_low);
            if (!ret) // 获取曝光时间数值范围失败
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            // Same clamp as the frame rate: min against the high bound, then max against the low
            // bound.
            exp = Math.Max(Math.Min(exp, range_high), range_low);
            return new ExposureTime(range_high, range_low, exp);
        }

        /// <summary>
        /// The gain is read as an integer analog factor and is not clamped, unlike exposure and
        /// frame rate.
        /// </summary>
        public override Gain GetGain()
        {
            bool ret;
            int analogFactor;
            ret = camera.GetGain(out analogFactor);
            if (!ret) // 获取增益值失败
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }

            ret = camera.GetGainRange(out int range_high, out int range_low);
            if (!ret) // 获取增益数值范围失败
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            return new Gain(range_high, range_low, analogFactor);
        }

        public override PixelFormat GetPixelFormat()
        {
            // 获取相机支持的像素格式列表
            camera.GetPixelFormats(out List<EnumPixelFormat> list);

            camera.GetPixelFormat(out EnumPixelFormat currFormat);

            return new PixelFormat(list, currFormat);
        }

        public override Cameras.Parms.SampleBinning GetSampleBinning()
        {
            camera.GetSampleBinnings(out List<EnumBinning> list);

            camera.GetSampleBinning(out EnumBinning currBinning);
            return new Cameras.Parms.SampleBinning(list, currBinning);
        }

        /// <summary>
        /// Both reads must succeed. The signed device values are cast to uint for the Samples
        /// parameter.
        /// </summary>
        public override Cameras.Parms.Samples GetSamples()
        {
            // 获取 Samples ( 行像素个数 )
            int sample;

            if (!camera.GetWidthMax(out _, out var sampleMax, out var sampleMin, out var sampleInc))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }

            if (!camera.GetWidth(out sample))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            return new Cameras.Parms.Samples((uint)sampleInc, (uint)sampleMax, 
                (uint)sampleMin, (uint)sample);
        }

        public override Cameras.Parms.BandBinning GetBandBinning()
        {
            camera.GetBandBinnings(out List<EnumBinning> list);

            camera.GetBandBinning(out EnumBinning currBinning);
            return new Cameras.Parms.BandBinning(list, currBinning);
        }

        /// <summary>
        /// A sample binning change also announces Samples, because binning can change the row width
        /// that listeners display.
        /// </summary>
        public override bool SetSampleBinning(EnumBinning binning)
        {
            var result = camera.SetSampleBinning(binning);
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.SampleBinning, EnumParamType.Samples);

            return result;
        }

        public override bool SetBandBinning(EnumBinning binning)
        {
            var result = camera.SetBandBinning(binning);
            if (result)
            {
                // The ROI cache is cleared so the next GetBandROI rebuilds zones under the new
                // band binning.
                zones.Clear();
                InternalParamChanged?.Invoke(EnumParamType.BandBinning, EnumParamType.Bands, EnumParamType.BandROI);
            }

            return result;
        }

        /// <summary>
        /// The limits come from the full-window query, and the current count comes from the current
        /// height.
        /// </summary>
        public override Cameras.Parms.Bands GetBands()
        {
            // 获取相机高度
            if (!camera.GetHeightMax(out _, out var bandMax, out var bandMin, out var bandInc))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }

            if (!camera.GetHeight(out var band))
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }

            return new Cameras.Parms.Bands((uint)bandInc, (uint)bandMax, (uint)bandMin, (uint)band);

        }

        /// <summary>
        /// Zones are built from the device only when the cache is empty, one per ROI slot. Offsets
        /// are given relative to the window top. For example, with window top 100, height 200 and
        /// minimum height 4, offsetMax is 196, and a ROI at device row 150 with height 50 is
        /// reported as offset 50.
        /// </summary>
        public override Cameras.Parms.BandROI GetBandROI()
        {
            if (zones.Count == 0)
            {
                camera.GetRoiNum(out int roiCount);
                camera.GetHeightMax(out var top, out var curRoiHeight, out var heightMin, out var inc);
                int offsetMax = curRoiHeight - Math.Max(0, heightMin);
                for (int i = 0; i < roiCount; i++)
                {
                    camera.GetRoi(i, out var enabled, out var offset,
                        out var height);
                    // A slot counts as a real sub-band only when it is enabled and narrower than
                    // the full window. Other slots are reported disabled, at offset 0 and full
                    // height.
                    if (enabled && height != curRoiHeight)
                    {
                        zones.Add(new BandZone(i,
                             enabled,
                            new Cameras.Parms.Integer(offsetMax, 0, inc, offset - top), // 偏移从窗口第一行计
                            new Cameras.Parms.Integer(curRoiHeight, heightMin, inc, height)));
                    }
                    else
                        zones.Add(new BandZone(i, false,
                            new Cameras.Parms.Integer(offsetMax, 0, inc, 0),
                            new Cameras.Parms.Integer(curRoiHeight, heightMin, inc, curRoiHeight)));
                }
            }

            // Deep copies are returned so callers editing offsets or sizes cannot change the
            // cached zones.
            List<BandZone> copies = new List<BandZone>();
            foreach (var zone in zones)
            {
                copies.Add(new BandZone(zone.Index, zone.Enable, new Integer(zone.Offset.Max, zone.Offset.Min, zone.Offset.Inc, zone.Offset.Value), new Integer(zone.Size.Max, zone.Size.Min, zone.Size.Inc, zone.Size.Value)));
            }
            return new BandROI(copies);
        }

        /// <summary>
        /// Converts the window-relative offset back to a device row. For example, window top 100
        /// plus offset 50 gives row 150.
        /// </summary>
        public override bool SetBandROI(BandZone bandZone)
        {
            camera.GetHeightMax(out var y, out var windowHeight, out _, out _);
            int top = y + bandZone.Offset.Value, height = bandZone.Size.Value; // 偏移从窗口第一行计
            // Turning off channel 0 sends the full window rows instead of the zone's own offset
            // and size.
            if (bandZone.Index == 0 && !bandZone.Enable) // 0 通道关闭时恢复为整个窗口，同 OpenCamera
                (top, height) = (y, windowHeight);

            var result = camera.SetRoi(bandZone.Index, bandZone.Enable, top, height);
            if (result)
            {
                // The cache is cleared so the next GetBandROI reads back what the device accepted.
                zones.Clear();
                InternalParamChanged?.Invoke(EnumParamType.BandROI, EnumParamType.Bands);
            }

            return result;
        }

        public override Cameras.Parms.TriggerActivation GetTriggerActivation()
        {
            camera.GetTriggerActivations(out var activations);
            camera.GetTriggerActivation(out var activation);
            return new TriggerActivation(activations, activation);
        }

        /// <summary>
        /// The device only reports trigger enabled or disabled. Enabled is shown as Line1 and
        /// disabled as Off.
        /// </summary>
        public override Cameras.Parms.TriggerMode GetTriggerMode()
        {
            var ret = camera.GetTriggerEnable(out var currEnable);
            if (!ret) // 获取取帧模式设置失败
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.获取相机参数失败));
            }
            var currentMode = currEnable ? EnumTriggerMode.Line1 : EnumTriggerMode.Off;
            return new TriggerMode(
                new List<EnumTriggerMode>() {
                    EnumTriggerMode.Off,
                    EnumTriggerMode.Line1,
                },
                currentMode);
        }

        /// <summary>
        /// Listeners are notified whatever the result.
        /// </summary>
        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            var result =  camera.SetFps(frameRate);
            InternalParamChanged?.Invoke(EnumParamType.AcquisitionFrameRate);
            return result;
        }

        public override bool SetExposureMode(EnumExposureMode exposureMode)
        {
            var result = camera.SetExposureMode(exposureMode);
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.ExposureMode);

            return result;
        }

        /// <summary>
        /// Frame rate is also announced, so listeners re-read it after an exposure change. This
        /// fires whatever the result.
        /// </summary>
        public override bool SetExposureTime(float exposureTime)
        {
            var result = camera.SetExposureTime(exposureTime);
            InternalParamChanged?.Invoke(EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate);
            return result;
        }

        public override bool SetGain(float gain)
        {
            // The cast truncates toward zero. For example, 3.7 is sent as 3.
            var result = camera.SetGain((int)gain);
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.Gain);

            return result;
        }

        /// <summary>
        /// Writes nothing to the device. It reports success only when the requested format already
        /// matches the current one.
        /// </summary>
        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            camera.GetPixelFormat(out var cameraCurr);
            var result = pixelFormat == cameraCurr;
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.PixelFormat);

            return result;
        }

        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            var ret = camera.SetTriggerActivation(triggerActivation);
            if (ret)
            {
                InternalParamChanged?.Invoke(EnumParamType.TriggerActivation);
            }
            return ret;
        }

        /// <summary>
        /// Any mode other than Off turns external triggering on, so Line1 is the only non-Off mode
        /// that round-trips through GetTriggerMode.
        /// </summary>
        public override bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            var result = camera.SetTriggerEnable(triggerMode != EnumTriggerMode.Off);
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.TriggerMode);

            return result;
        }
        public override Cameras.Parms.SampleDirection GetSampleDirection()
        {
            camera.GetSampleDirection(out EnumDirection dir);
            return new Cameras.Parms.SampleDirection(new List<EnumDirection>()
            {
                EnumDirection.Original, EnumDirection.Reverse
            }, dir);
        }

        public override bool SetSampleDirection(EnumDirection direction)
        {
            var result = camera.SetSampleDirection(direction);
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.SampleDirection);

            return result;
        }

        public override Cameras.Parms.BandDirection GetBandDirection()
        {
            camera.GetBandDirection(out EnumDirection dir);
            return new Cameras.Parms.BandDirection(new List<EnumDirection>()
            {
                EnumDirection.Original, EnumDirection.Reverse
            }, dir);
        }

        /// <summary>
        /// Band direction also announces BandROI, since flipping bands affects how ROIs are shown.
        /// </summary>
        public override bool SetBandDirection(EnumDirection direction)
        {
            var result = camera.SetBandDirection(direction);
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.BandROI, EnumParamType.BandDirection);

            return result;
        }

        /// <summary>
        /// Software triggering is not offered, so this always reports failure.
        /// </summary>
        public override bool SoftwareTrigger()
        {
            return false;
        }

        /// <summary>
        /// Digital shift and the auto-exposure limit return zeroed parameters. Their setters accept
        /// any value and only raise the change event.
        /// </summary>
        public override DigitalShift GetDigitalShift()
        {
            return new DigitalShift(0, 0, 0);
        }

        public override bool SetDigitalShift(float digitalShift)
        {
            var result = true;

            if (result)
                InternalParamChanged?.Invoke(EnumParamType.DigitalShift);

            return result;
        }

        public override BinningMode GetBinningMode()
        {
            return new BinningMode(new List<EnumBinningMode>()
            {
                EnumBinningMode.Sum
            },EnumBinningMode.Sum);
        }

        /// <summary>
        /// Sum is the only accepted mode, matching the binningSum mode set in OpenCamera. Other
        /// modes return false without touching the device.
        /// </summary>
        public override bool SetBinningMode(EnumBinningMode binningMode)
        {
            var result = binningMode == EnumBinningMode.Sum;
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.BinningMode);

            return result;
        }

        public override AutoExposureTimeUpperLimit GetAutoExposureTimeUpperLimit()
        {
            return new AutoExposureTimeUpperLimit(0, 0, 0);
        }

        public override bool SetAutoExposureTimeUpperLimit(float autoExposureTimeUpperLimit)
        {
            var result = true;

            if (result)
                InternalParamChanged?.Invoke(EnumParamType.AutoExposureTimeUpperLimit);

            return result;
        }

        /// <summary>
        /// Mechanical shutter, rotation and user set each accept only one fixed value. Their
        /// setters compare against it without calling the device.
        /// </summary>
        public override MechanicalShutter GetMechanicalShutter()
        {
            return new MechanicalShutter(new List<EnumMechanicalShutter>()
            {
                EnumMechanicalShutter.Off
            }, EnumMechanicalShutter.Off);
        }

        public override bool SetMechanicalShutter(EnumMechanicalShutter mechanicalShutter)
        {
            var result = mechanicalShutter == EnumMechanicalShutter.Off;

            if (result)
                InternalParamChanged?.Invoke(EnumParamType.MechanicalShutter);

            return result;
        }

        public override Rotate GetRotate()
        {
            // 获取相机纠正
            return new Rotate(new List<EnumRotate>(), EnumRotate.RotateDegree0);
        }

        public override bool SetRotate(EnumRotate rotate)
        {
            var result = rotate == EnumRotate.RotateDegree0;
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.Rotate);

            return result;
        }

        public override UserSet GetUserSetSelector()
        {
            return new UserSet()
            {
                Items = new List<EnumUserSet>()
                {
                    EnumUserSet.Default
                },
                Value= EnumUserSet.Default
            };
        }

        public override bool SetUserSetSelector(EnumUserSet userSet)
        {
            var result = userSet == EnumUserSet.Default;
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.UserSetSelector);

            return result;
        }

        /// <summary>
        /// Loading and saving user sets are not supported, so both always return false.
        /// </summary>
        public override bool GetUsetSetLoad()
        {
            return false;
        }

        public override bool SetUsetSetSave()
        {
            return false;
        }

        #region  相机配置参数，内部参数，不提供给外部
        
        /// <summary>
        /// Written by the start and stop calls and read by the grab thread's loop condition.
        /// </summary>
        private bool _threadFlag;
        private Thread _grabThread; // 图像采集线程对象
        private ZenlanoCameraCmdExtern camera;
        /// <summary>
        /// Cache filled by GetBandROI. The binning and ROI setters clear it to force a re-read.
        /// </summary>
        List<BandZone> zones = new List<BandZone>();

        #endregion
    }
}
