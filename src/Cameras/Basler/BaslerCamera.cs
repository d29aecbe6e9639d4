/*
 * Adapts a Basler Pylon camera to the shared Camera base. Opening the camera sets up the sensor
 * readout window, the getters and setters map named GenICam nodes to this library's parameter
 * types, and captured frames are passed on as GrabData events. The expected call order is
 * OpenCamera, then StartGrab and StopGrab, then CloseCamera. Reads and writes of camera parameters
 * go through the basler device object, which OpenCamera creates and CloseCamera disposes and
 * clears. Setters return the result of Pylon's TrySetValue and, on success, raise
 * InternalParamChanged listing the parameter types whose values or ranges may have changed. Two
 * wavelength settings shape the vertical window: a fixed band count keeps vertical binning at 4,
 * and a band number limits the readout height and makes ROI offsets relative to the band start.
 */
using Basler.Pylon;
using Cameras;
using Cameras.Parms;
using System;
using System.Collections.Generic;
using System.Linq;

using Cameras.Tools;

namespace Cameras.Basler
{
    /// <summary>
    /// BaslerCamera ，Basler品牌相机实现类
    /// </summary>
    public class BaslerCamera : Camera
    {
        #region 参数


        /// <summary>
        /// 相机传感器
        /// </summary>
        private BaslerCameraInfo senser;
        /// <summary>
        /// Basler相机
        /// </summary>
        internal global::Basler.Pylon.Camera basler;
        #endregion

        /// <summary>
        /// BaslerCamera 构造
        /// </summary>
        /// <param name="senser"></param>
        public BaslerCamera(ICameraInfo senser) : base(senser)
        {
            // Rounds BandStart and BandNumber down to even values on the object returned here: a
            // start of 7 becomes 6 and a count of 5 becomes 4; even values are left as they are.
            ICameraWaveLength inf = _inf.ToCameraWaveLength();
            inf.BandStart -= inf.BandStart % 2;
            inf.BandNumber -= inf.BandNumber % 2;

            // The `as` cast yields null when the info is not a BaslerCameraInfo; OpenCamera calls
            // CheckCameraInfo before it dereferences senser.Camera.
            this.senser = senser as BaslerCameraInfo;
        }

        #region 相机事件
        /// <summary>
        /// 采集数据
        /// </summary>
        public override event GrabedDataEvent GrabedData;
        /// <summary>
        /// 链接中断
        /// </summary>
        public override event ConnectionLostEvent ConnectionLost;
        /// <summary>
        /// 相机参数改变 - 强制更新所有参数
        /// </summary>
        protected override event ParamChangedEvent InternalParamChanged;
        #endregion
        #region 相机基础功能
        /// <summary>
        /// 打开相机
        /// </summary>
        public override void OpenCamera()
        {
            // Opening an already open camera does nothing, so the window setup below runs only on
            // a fresh open.
            if (base.IsOpen) return;
            CheckCameraInfo();

            try
            {
                // A device left over from an earlier failed open is closed and disposed first, so
                // two Pylon handles never exist for one sensor.
                if (basler != null) CloseCamera();
                basler = new global::Basler.Pylon.Camera(senser.Camera);

                // Both handlers are attached before Open, so a connection drop or frame during
                // setup is still routed to this class's events.
                basler.ConnectionLost += (o, e) => ConnectionLost?.Invoke();
                basler.StreamGrabber.ImageGrabbed += OnImageGrabbed;
                basler.Open();

                // Turns on the frame-rate limit and switches off auto exposure and auto gain, so
                // the values set through SetAcquisitionFrameRate, SetExposureTime and SetGain take
                // effect. TrySetValue failures are ignored here.
                basler.Parameters[PLCamera.AcquisitionFrameRateEnable].TrySetValue(true);
                basler.Parameters[PLCamera.ExposureAuto].TrySetValue("Off");
                basler.Parameters[PLCamera.GainAuto].TrySetValue("Off");

                // In fixed band count mode, vertical binning is forced to 4, which matches the
                // single Binning4 option reported by GetBandBinning.
                if (_inf.ToCameraWaveLengthByFixedCount() > 0)
                    basler.Parameters[PLCamera.BinningVertical].TrySetValue(4);

                // The default window is the full sensor height at offset 0. It is narrowed only
                // when a band number is configured.
                var heightMax = basler.Parameters[PLCamera.HeightMax];
                long offsetY = 0;
                var height = heightMax.GetValue();
                // 传入了视频带参数
                if (_inf?.ToCameraWaveLength().BandNumber > 0)
                {
                    // GetBandBinning reads the live BinningVertical value, which is valid only
                    // because basler.Open has already run. The band start and band count are then
                    // converted for that binning factor.
                    int bandBinning = (int)GetBandBinning().Value;
                    offsetY += _inf.ToCameraWaveLengthByBandStart(bandBinning);
                    height = _inf.ToCameraWaveLengthByBandNumber(bandBinning);
                }

                // 关闭4个ROI区域
                for (int i = 0; i < 4; i++)
                {
                    // Selecting each zone and turning its mode off clears all four vertical ROI
                    // zones, so the readout height below is not cut by a zone left from an earlier
                    // session.
                    SetParamEnum("ROIZoneSelector", $"Zone{i}");
                    SetParamEnum("ROIZoneMode", "Off");
                }

                // OffsetY is reset to 0 before Height is written because the largest allowed
                // height shrinks as the offset grows. Writing the new height first and the real
                // offset after lets the full range be accepted.
                basler.Parameters[PLCamera.OffsetY].TrySetValue(0);

                basler.Parameters[PLCamera.Height].TrySetValue(height);
                basler.Parameters[PLCamera.OffsetY].TrySetValue(offsetY);

                // Horizontally, the window is always reset to offset 0 at the full WidthMax.
                basler.Parameters[PLCamera.OffsetX].TrySetValue(0);
                var widthMax = basler.Parameters[PLCamera.WidthMax];
                basler.Parameters[PLCamera.Width].TrySetValue(widthMax.GetValue());
                // The base open runs only after all device setup has succeeded.
                base.OpenCamera();
            }
            catch (Exception ex)
            {
                // On any failure, the partly opened device is closed and the error is rethrown
                // wrapped in the open-failed message, with the original as the inner exception.
                CloseCamera();
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败), ex);
            }
        }
        /// <summary>
        /// 关闭相机
        /// </summary>
        public override void CloseCamera()
        {
            // Closing is skipped only when the base reports closed and no device object exists. A
            // device left behind by a failed open is still released.
            if (!IsOpen && basler == null) return;

            try
            {
                if (basler != null)
                {
                    // The device is closed and then disposed. Setting the field to null makes the
                    // next OpenCamera build a new Pylon Camera.
                    basler.Close();
                    basler.Dispose();
                    basler = null;
                }
                base.CloseCamera();
            }
            catch (Exception ex)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.关闭相机失败), ex);
            }
        }
        /// <summary>
        /// 开始采集
        /// </summary>
        public override void StartGrab()
        {
            // StartGrab does nothing when the camera is closed or already grabbing, so repeated
            // calls do not restart the stream grabber.
            if (!IsOpen) return;
            if (IsGrab) return;
            try
            {
                if (basler != null && basler.IsOpen)
                {
                    // In fixed band count mode, GetWavelength is called before each acquisition
                    // starts.
                    if (_inf.ToCameraWaveLengthByFixedCount() > 0)
                        GetWavelength();
                    // Continuous acquisition with GrabStrategy.OneByOne delivers frames in capture
                    // order. ProvidedByStreamGrabber runs the grab loop on Pylon's own thread, and
                    // that thread raises ImageGrabbed, which calls OnImageGrabbed.
                    basler.Parameters[PLCamera.AcquisitionMode].SetValue(PLCamera.AcquisitionMode.Continuous);
                    basler.StreamGrabber.Start(GrabStrategy.OneByOne, GrabLoop.ProvidedByStreamGrabber);
                }
                // The base start runs even when there is no open device, so the grabbing flag
                // follows the request.
                base.StartGrab();
            }
            catch (Exception ex)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败), ex);
            }
        }
        /// <summary>
        /// 停止采集
        /// </summary>
        public override void StopGrab()
        {
            if (!IsOpen) return;
            if (!IsGrab) return;
            try
            {
                // Stopping the stream grabber ends the ImageGrabbed callbacks. The
                // null-conditional skips the call when the device has already been released.
                basler?.StreamGrabber.Stop();
                base.StopGrab();
            }
            catch (Exception ex)
            {
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.停止采集失败), ex);
            }
        }
        #endregion
        #region 相机配置参数


        /// <summary>
        /// 获取采样频率
        /// </summary>
        /// <returns></returns>
        public override AcquisitionFrameRate GetAcquisitionFrameRate()
        {
            // With the frame-rate limit off, ResultingFrameRate gives the highest rate the current
            // exposure, format and window allow. That reading becomes max before the limit is
            // switched back on.
            this.basler.Parameters[PLCamera.AcquisitionFrameRateEnable].TrySetValue(false);
            GetParamFloat("ResultingFrameRate", out float max, out float _, out float __);
            this.basler.Parameters[PLCamera.AcquisitionFrameRateEnable].TrySetValue(true);
            // Only the value and minimum of AcquisitionFrameRate are kept. Its own maximum goes
            // into the throwaway variable because the achievable rate read above is the real
            // ceiling.
            GetParamFloat("AcquisitionFrameRate", out float value, out __, out float min);
            // Example: a configured rate of 300 with a resulting rate of 200 is reported as 200. A
            // node minimum of 0 is raised to 0.01, so the reported range never includes zero.
            value = Math.Min(value, max);
            min = Math.Max(0.01f, min);
            return new AcquisitionFrameRate(max, min, value);
        }
        /// <summary>
        /// 获取曝光时间
        /// </summary>
        /// <returns></returns>
        public override ExposureTime GetExposureTime()
        {
            // Returns the camera's own ExposureTime limits and current value without any changes.
            GetParamFloat("ExposureTime", out float value, out float max, out float min);
            return new ExposureTime(max, min, value);
        }
        /// <summary>
        /// 获取采样分频
        /// </summary>
        /// <returns></returns>
        public override SampleBinning GetSampleBinning()
        {
            // 获取采样分频
            GetParamInteger("BinningHorizontal", out int value, out int _, out int __, out int ___);
            // The horizontal binning factor is parsed as an EnumBinning value. SetSampleBinning
            // writes (int)binning directly, so the enum's numbers stand for the binning factors.
            // If parsing fails, the result falls back to Binning1.
            if (!Enum.TryParse(value.ToString(), out EnumBinning enumBinning)) enumBinning = EnumBinning.Binning1;
            return new SampleBinning(new List<EnumBinning>()
            {
                EnumBinning.Binning1,
                EnumBinning.Binning2,
                EnumBinning.Binning4,
            },
            enumBinning);
        }
        /// <summary>
        /// 获取视频带分频
        /// </summary>
        /// <returns></returns>
        public override BandBinning GetBandBinning()
        {
            // Fixed band count mode reports only Binning4, matching what OpenCamera sets, and does
            // not read the camera at all.
            var fixCount = _inf.ToCameraWaveLengthByFixedCount();
            if (fixCount > 0)
                return new BandBinning(new List<EnumBinning>()
                {
                    EnumBinning.Binning4,
                }, EnumBinning.Binning4);
            // 获取视频带分频
            GetParamInteger("BinningVertical", out int value, out int _, out int __, out int ___);
            if (!Enum.TryParse(value.ToString(), out EnumBinning enumBinning)) enumBinning = EnumBinning.Binning1;
            return new BandBinning(new List<EnumBinning>()
            {
                EnumBinning.Binning1,
                EnumBinning.Binning2,
                EnumBinning.Binning4,
            },
            enumBinning);
        }
        /// <summary>
        /// 设置采样分频
        /// </summary>
        /// <param name="binning"></param>
        /// <returns></returns>
        public override bool SetSampleBinning(EnumBinning binning)
        {
            // A change in horizontal binning also changes the width range, so Samples is included
            // in the change notice.
            bool ret = SetParamInteger("BinningHorizontal", (int)binning);
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.SampleBinning, EnumParamType.Samples);
            return ret;
        }
        /// <summary>
        /// 设置视频带分频
        /// </summary>
        /// <param name="binning"></param>
        /// <returns></returns>
        public override bool SetBandBinning(EnumBinning binning)
        {
            // 固定波段数量只支持4分频
            if (_inf.ToCameraWaveLengthByFixedCount() > 0)
                return binning == EnumBinning.Binning4;
            // In fixed band count mode, the early return above reports true for Binning4 and false
            // otherwise, without writing to the camera.
            bool ret = SetParamInteger("BinningVertical", (int)binning);
            // 传入了视频带参数，按新的分频重设视频带
            if (ret && _inf?.ToCameraWaveLength().BandNumber > 0)
            {
                // After a binning change in band number mode, the band window is recalculated for
                // the new factor. Offset is cleared first so the new height is not limited by the
                // old offset.
                basler.Parameters[PLCamera.OffsetY].TrySetValue(0);
                basler.Parameters[PLCamera.Height].TrySetValue(_inf.ToCameraWaveLengthByBandNumber((int)binning));
                basler.Parameters[PLCamera.OffsetY].TrySetValue(_inf.ToCameraWaveLengthByBandStart((int)binning));
            }
            // The notice includes Bands and BandROI because the height range and the zone limits
            // both depend on vertical binning.
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.BandBinning, EnumParamType.Bands, EnumParamType.BandROI);
            return ret;
        }
        /// <summary>
        /// 获取像素格式
        /// </summary>
        /// <returns></returns>
        public override Cameras.Parms.PixelFormat GetPixelFormat()
        {
            // 获取像素格式
            GetParamEnum("PixelFormat", out string value);
            // Camera formats outside Mono8 to Mono16 are reported as Mono12. Only Mono8 and Mono12
            // are offered, the same two formats that SetPixelFormat accepts and OnImageGrabbed
            // turns into frames.
            var enumPixelFormat = value switch
            {
                "Mono8" => EnumPixelFormat.Mono8,
                "Mono10" => EnumPixelFormat.Mono10,
                "Mono12" => EnumPixelFormat.Mono12,
                "Mono16" => EnumPixelFormat.Mono16,
                _ => EnumPixelFormat.Mono12,
            };
            return new Cameras.Parms.PixelFormat(new List<EnumPixelFormat>()
            {
                EnumPixelFormat.Mono8,
                EnumPixelFormat.Mono12,
            }, enumPixelFormat);
        }
        /// <summary>
        /// 设置采样频率
        /// </summary>
        /// <param name="frameRate"></param>
        /// <returns></returns>
        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            // The rate is written as given, without clamping. Out-of-range values show up as a
            // false result from TrySetValue.
            bool ret = SetParamFloat("AcquisitionFrameRate", frameRate);
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.AcquisitionFrameRate);
            return ret;
        }
        /// <summary>
        /// 设置曝光时间
        /// </summary>
        /// <param name="exposureTime"></param>
        /// <returns></returns>
        public override bool SetExposureTime(float exposureTime)
        {
            // Exposure limits the frame rate the camera can reach, so AcquisitionFrameRate is
            // included in the notice.
            bool ret = SetParamFloat("ExposureTime", exposureTime);
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate);
            return ret;
        }
        /// <summary>
        /// 获取Bands范围
        /// </summary>
        /// <returns></returns>
        public override Bands GetBands()
        {
            var fixCount = _inf.ToCameraWaveLengthByFixedCount();
            // 固定波段数量
            if (fixCount > 0)
            {
                // In fixed band count mode, the increment, maximum, minimum and value all equal
                // the band count, so the count cannot be changed.
                return new Bands((uint)fixCount, (uint)fixCount, (uint)fixCount, (uint)fixCount);
            }
            // Otherwise the range comes from the camera: HeightMax is the maximum, and the Height
            // node gives the minimum, increment and current value.
            GetParamInteger("BinningVertical", out int value, out _, out _, out _);
            GetParamInteger("HeightMax", out int max, out _, out _, out _);
            GetParamInteger("Height", out int height, out int _, out int min, out int inc);

            // 固定视频带模式
            if (_inf?.ToCameraWaveLength().BandNumber > 0)
            {
                // In band number mode, the maximum is the configured band count converted for the
                // current vertical binning, not the full sensor height.
                max = _inf.ToCameraWaveLengthByBandNumber(value);
            }
            return new Bands((uint)inc, (uint)max, (uint)min, (uint)height);
        }
        /// <summary>
        /// 获取Samples范围
        /// </summary>
        /// <returns></returns>
        public override Samples GetSamples()
        {
            // SensorWidth is used here rather than WidthMax, so the maximum does not depend on the
            // current window.
            GetParamInteger("BinningHorizontal", out int binningHorizontal, out _, out _, out _);
            GetParamInteger("SensorWidth", out int widthMax, out _, out _, out _);
            // 从官方文档中获得的，SampleOffManageable相机的像素数量。
            int sampleOffManageable = 16;
            // Example: SensorWidth 1936 with horizontal binning 2 gives (1936 - 16) / 2 = 960
            // samples. The integer division drops any remainder.
            int max = (widthMax - sampleOffManageable) / binningHorizontal;
            // The minimum, increment and current value come straight from the Width node.
            GetParamInteger("Width", out int width, out _, out int min, out int inc);
            return new Samples((uint)inc, (uint)max, (uint)min, (uint)width);
        }
        /// <summary>
        /// 获取触发方式
        /// </summary>
        /// <returns></returns>
        public override TriggerMode GetTriggerMode()
        {
            // When TriggerMode is Off, the trigger source is ignored. Camera line Line3 is
            // reported as Line2, the reverse of SetTriggerMode, and any other source is reported
            // as Line1.
            GetParamEnum("TriggerMode", out string triggerMode);
            GetParamEnum("TriggerSource", out string triggerSource);
            var mode = triggerMode == "Off" ? EnumTriggerMode.Off : triggerSource switch
            {
                "Software" => EnumTriggerMode.Software,
                "Line1" => EnumTriggerMode.Line1,
                "Line3" => EnumTriggerMode.Line2,
                _ => EnumTriggerMode.Line1,
            };
            return new TriggerMode(new List<EnumTriggerMode>()
            {
                EnumTriggerMode.Off,
                EnumTriggerMode.Software,
                EnumTriggerMode.Line1,
                EnumTriggerMode.Line2,
            }, mode);
        }
        /// <summary>
        /// 获取触发激活方式
        /// </summary>
        /// <returns></returns>
        public override TriggerActivation GetTriggerActivation()
        {
            // Any activation other than the two edge types is reported as RisingEdge.
            GetParamEnum("TriggerActivation", out string value);
            var mode = value switch
            {
                "RisingEdge" => EnumTriggerActivation.RisingEdge,
                "FallingEdge" => EnumTriggerActivation.FallingEdge,
                _ => EnumTriggerActivation.RisingEdge,
            };
            return new TriggerActivation(new List<EnumTriggerActivation>()
            {
                EnumTriggerActivation.RisingEdge,
                EnumTriggerActivation.FallingEdge,
            }, mode);
        }
        /// <summary>
        /// 获取视频带ROI
        /// </summary>
        /// <returns></returns>
        public override BandROI GetBandROI()
        {
            // One BandZone is built for each of the four ROI zones, in order from Zone0 to Zone3.
            var list = new List<BandZone>();

            // Vertical binning is read once and used to convert the band start and band count for
            // every zone.
            GetParamInteger("BinningVertical", out int binningVertical, out _, out _, out _);

            for (int i = 0; i < 4; i++)
            {
                // Reading a zone requires selecting it, so this getter changes the camera's
                // ROIZoneSelector and leaves it on Zone3.
                SetParamEnum("ROIZoneSelector", $"Zone{i}");

                GetParamEnum("ROIZoneMode", out string zoneMode);
                GetParamInteger("ROIZoneSize", out int zoneSize, out int zoneSizeMax, out int zoneSizeMin, out int zoneSizeInc);
                GetParamInteger("ROIZoneOffset", out int zoneOffset, out _, out int zoneOffsetMin, out int zoneOffsetInc);

                var enable = zoneMode == "On" ? true : false;
                if (enable)
                {
                    // The size maximum plus the current offset gives the total vertical extent the
                    // zones can use. bandMin = bandMax - zoneSizeMin is the largest offset that
                    // still leaves room for a zone of minimum size. Example: size max 1000 and
                    // offset 24 give bandMax 1024; with a minimum size of 4, bandMin is 1020.
                    int bandMax = zoneSizeMax + zoneOffset;
                    int bandMin = bandMax - zoneSizeMin;
                    // 固定视频带模式
                    if (_inf?.ToCameraWaveLength().BandNumber > 0)
                    {
                        // In band number mode, the extent is the band count for this binning, and
                        // the offset is converted to be relative to the band start.
                        bandMax = _inf.ToCameraWaveLengthByBandNumber(binningVertical);
                        bandMin = bandMax - zoneSizeMin;
                        // Example: offset 40 with band start 30 gives min(40, max(10, 0)) = 10.
                        // Offset 20 with band start 30 gives min(20, max(-10, 0)) = 0.
                        zoneOffset = Math.Min(zoneOffset, Math.Max(zoneOffset - _inf.ToCameraWaveLengthByBandStart(binningVertical), 0));
                        // A zone larger than the band is cut to the band count. A zone that covers
                        // the whole band is reported as disabled because it does not narrow
                        // anything.
                        zoneSize = Math.Min(zoneSize, bandMax);
                        enable = zoneSize == bandMax ? false : true;
                    }

                    // The offset range is given with bandMin as its first argument and the size
                    // range with bandMax, alongside the node's own minimum and increment. The loop
                    // then moves to the next zone.
                    list.Add(new BandZone(i, enable,
                       new Integer(bandMin, zoneOffsetMin, zoneOffsetInc, zoneOffset),
                       new Integer(bandMax, zoneSizeMin, zoneSizeInc, zoneSize)
                    ));
                    continue;
                }
                else
                {
                    // A disabled zone gets the same limits as an enabled one, but it is reported
                    // with offset 0 and a size covering the whole extent.
                    int bandMax = zoneSizeMax + zoneOffset;
                    int bandMin = bandMax - zoneSizeMin;
                    if (_inf?.ToCameraWaveLength().BandNumber > 0)
                    {
                        bandMax = _inf.ToCameraWaveLengthByBandNumber(binningVertical);
                        bandMin = bandMax - zoneSizeMin;
                    }
                    list.Add(new BandZone(i, enable,
                       new Integer(bandMin, zoneOffsetMin, zoneOffsetInc, 0),
                       new Integer(bandMax, zoneSizeMin, zoneSizeInc, bandMax)
                    ));
                }
            }

            return new BandROI(list);
        }
        /// <summary>
        /// 设置视频带ROI
        /// </summary>
        /// <param name="bandZone"></param>
        /// <returns></returns>
        public override bool SetBandROI(BandZone bandZone)
        {
            // In band number mode, the caller's offset is relative to the band start. Example:
            // offset 10 with band start 30 is written as 40.
            GetParamInteger("BinningVertical", out int binningVertical, out _, out _, out _);
            int offset = bandZone.Offset.Value;
            // 固定视频带模式，偏移相对于视频带起始
            if (_inf?.ToCameraWaveLength().BandNumber > 0)
                offset += _inf.ToCameraWaveLengthByBandStart(binningVertical);

            // Each step runs only if the previous one succeeded. After the first failure, later
            // writes are skipped and false is returned.
            bool ret = SetParamEnum("ROIZoneSelector", $"Zone{bandZone.Index}");
            // 先将偏移归零，使区域大小可取到最大值
            ret = ret && SetParamInteger("ROIZoneOffset", 0);
            // The size limits are read after the offset is set to 0, when the maximum is largest.
            // SetParamInteger rounds the requested size down to the increment and clamps it into
            // the range.
            GetParamInteger("ROIZoneSize", out _, out int sizeMax, out int sizeMin, out int sizeInc);
            ret = ret && SetParamInteger("ROIZoneSize", bandZone.Size.Value, sizeMax, sizeMin, sizeInc);
            // The offset limits are read after the new size is written, because the allowed offset
            // depends on it.
            GetParamInteger("ROIZoneOffset", out _, out int offsetMax, out int offsetMin, out int offsetInc);
            ret = ret && SetParamInteger("ROIZoneOffset", offset, offsetMax, offsetMin, offsetInc);
            // The zone is switched on or off only after its size and offset are in place.
            ret = ret && SetParamEnum("ROIZoneMode", bandZone.Enable ? "On" : "Off");
            // Zone changes also narrow the readable height, so Bands is included in the notice.
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.BandROI, EnumParamType.Bands);
            return ret;
        }
        /// <summary>
        /// 获取视频增益
        /// </summary>
        /// <returns></returns>
        public override Gain GetGain()
        {
            // Returns the camera's own Gain limits and current value without any changes.
            GetParamFloat("Gain", out float value, out float max, out float min);
            return new Gain(max, min, value);
        }
        /// <summary>
        /// 获取自动曝光模式
        /// </summary>
        /// <returns></returns>
        public override ExposureMode GetExposureMode()
        {
            // Each enum entry the camera lists is converted. An entry other than Off, Once or
            // Continuous makes CastExposureAuto throw NotSupportedException.
            GetParamEnum("ExposureAuto", out string value, out List<string> values);
            var exposureModeValues = new List<EnumExposureMode>();
            foreach (var item in values)
            {
                exposureModeValues.Add(CastExposureAuto(item));
            }
            return new ExposureMode(exposureModeValues, CastExposureAuto(value));
        }
        /// <summary>
        /// 获取样本方向
        /// </summary>
        /// <returns></returns>
        public override SampleDirection GetSampleDirection()
        {
            // The sample direction follows the camera's ReverseX flag: true means Reverse.
            GetParamBoolean("ReverseX", out bool value);
            var dir = value ? EnumDirection.Reverse : EnumDirection.Original;
            return new SampleDirection(new List<EnumDirection>()
            {
                EnumDirection.Original,
                EnumDirection.Reverse,
            }, dir);
        }
        /// <summary>
        /// 获取视频带顺序
        /// </summary>
        /// <returns></returns>
        public override BandDirection GetBandDirection()
        {
            // The band direction follows the camera's ReverseY flag: true means Reverse.
            GetParamBoolean("ReverseY", out bool value);
            var dir = value ? EnumDirection.Reverse : EnumDirection.Original;
            return new BandDirection(new List<EnumDirection>()
            {
                EnumDirection.Original,
                EnumDirection.Reverse,
            }, dir);
        }
        /// <summary>
        /// 设置 - 像素格式
        /// </summary>
        /// <param name="pixelFormat">像素格式</param>
        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            // Only Mono8 and Mono12 are accepted. Any other format returns false without writing
            // to the camera.
            var pixelFormatValue = pixelFormat switch
            {
                Cameras.EnumPixelFormat.Mono8 => "Mono8",
                Cameras.EnumPixelFormat.Mono12 => "Mono12",
                _ => null,
            };
            if (pixelFormatValue == null) return false;
            bool ret = SetParamEnum("PixelFormat", pixelFormatValue);
            // The pixel format can change the frame rate the camera can reach, so
            // AcquisitionFrameRate is included in the notice.
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.PixelFormat, EnumParamType.AcquisitionFrameRate);
            return ret;
        }
        /// <summary>
        /// 设置 - 触发模式
        /// </summary>
        /// <param name="triggerMode">触发模式</param>
        public override bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            // An empty source is kept only for Off, which never writes TriggerSource. Unknown
            // modes return false before anything is written.
            var triggerSource = string.Empty;
            switch (triggerMode)
            {
                case EnumTriggerMode.Off:
                    break;
                case EnumTriggerMode.Software:
                    triggerSource = "Software";
                    break;
                case EnumTriggerMode.Line1:
                    triggerSource = "Line1";
                    break;
                case EnumTriggerMode.Line2:
                    // The library's Line2 is the camera's Line3 input; GetTriggerMode maps it
                    // back.
                    triggerSource = "Line3";
                    break;
                default: return false;
            }

            // For modes other than Off, TriggerMode is set to On first. TriggerSource is written
            // only if that succeeds.
            var ret = triggerMode == EnumTriggerMode.Off ? SetParamEnum("TriggerMode", "Off") : SetParamEnum("TriggerMode", "On") && SetParamEnum("TriggerSource", triggerSource);
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.TriggerMode);
            return ret;
        }
        /// <summary>
        /// 设置 - 触发激活方式
        /// </summary>
        /// <param name="triggerActivation">触发激活方式</param>
        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            // Maps the two edge types to the camera's TriggerActivation names.
            var triggerActivationValue = string.Empty;
            switch (triggerActivation)
            {
                case EnumTriggerActivation.RisingEdge:
                    triggerActivationValue = "RisingEdge";
                    break;
                case EnumTriggerActivation.FallingEdge:
                    triggerActivationValue = "FallingEdge";
                    break;
            }
            var ret = SetParamEnum("TriggerActivation", triggerActivationValue);
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.TriggerActivation);
            return ret;
        }
        /// <summary>
        /// 设置视频增益
        /// </summary>
        /// <param name="gain"></param>
        /// <returns></returns>
        public override bool SetGain(float gain)
        {
            // The gain is written as given; TrySetValue reports whether the camera accepted it.
            bool ret = SetParamFloat("Gain", gain);
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.Gain);
            return ret;
        }
        /// <summary>
        /// 设置自动曝光模式
        /// </summary>
        /// <param name="exposureAuto"></param>
        /// <returns></returns>
        public override bool SetExposureMode(EnumExposureMode exposureAuto)
        {
            // Exposure mode names match the camera's ExposureAuto values exactly. Values outside
            // the three known modes throw NotSupportedException before anything is written.
            var value = CastExposureAuto(exposureAuto);
            bool ret = SetParamEnum("ExposureAuto", value);
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.ExposureMode);
            return ret;
        }
        /// <summary>
        /// 设置样本方向
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public override bool SetSampleDirection(EnumDirection direction)
        {
            // SetSampleDirection writes Reverse as ReverseX = true; every other direction writes
            // false.
            bool value = direction == EnumDirection.Reverse ? true : false;
            bool ret = SetParamBoolean("ReverseX", value);
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.SampleDirection);
            return ret;
        }
        /// <summary>
        /// 设置视频带顺序
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public override bool SetBandDirection(EnumDirection direction)
        {
            bool value = direction == EnumDirection.Reverse ? true : false;
            // Reversing the band order changes how zone offsets map onto the sensor, so BandROI is
            // included in the notice.
            bool ret = SetParamBoolean("ReverseY", value);
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.BandDirection, EnumParamType.BandROI);
            return ret;
        }
        /// <summary>
        /// 设置软件触发
        /// </summary>
        /// <returns></returns>
        public override bool SoftwareTrigger()
        {
            // This forwards to SetSoftwareTrigger, which returns false instead of throwing when
            // the trigger command fails.
            return SetSoftwareTrigger();
        }
        /// <summary>
        /// 获取数字位移
        /// </summary>
        /// <returns></returns>
        public override DigitalShift GetDigitalShift()
        {
            // DigitalShift is an integer node, but its limits and value are handed to DigitalShift
            // as they are.
            GetParamInteger("DigitalShift", out int value, out int max, out int min, out int inc);
            return new DigitalShift(max, min, value);
        }
        /// <summary>
        /// 设置数字位移
        /// </summary>
        /// <param name="digitalShift"></param>
        /// <returns></returns>
        public override bool SetDigitalShift(float digitalShift)
        {
            // The float is truncated to an integer, so 2.9 is written as 2.
            bool ret = SetParamInteger("DigitalShift", (int)digitalShift);
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.DigitalShift);
            return ret;
        }
        /// <summary>
        /// 获取分频模式
        /// </summary>
        /// <returns></returns>
        public override BinningMode GetBinningMode()
        {
            // Only the horizontal binning mode is read. SetBinningMode keeps the vertical mode
            // equal to it.
            GetParamEnum("BinningHorizontalMode", out string value, out List<string> values);
            var binningModeValues = new List<Cameras.EnumBinningMode>();
            foreach (var item in values)
            {
                binningModeValues.Add(CastBinningMode(item));
            }
            var binningMode = CastBinningMode(value);
            return new BinningMode(binningModeValues, binningMode);
        }
        /// <summary>
        /// 设置分频模式
        /// </summary>
        public override bool SetBinningMode(EnumBinningMode binningMode)
        {
            // The same mode is written to both axes. The vertical write is skipped if the
            // horizontal one fails.
            var value = CastBinningMode(binningMode);
            var ret = SetParamEnum("BinningHorizontalMode", value);
            ret = ret && SetParamEnum("BinningVerticalMode", value);
            if (ret) InternalParamChanged?.Invoke(EnumParamType.BinningMode);
            return ret;
        }
        /// <summary>
        /// 获取自动曝光时间最大值
        /// </summary>
        /// <returns></returns>
        public override AutoExposureTimeUpperLimit GetAutoExposureTimeUpperLimit()
        {
            // Returns the camera's AutoExposureTimeUpperLimit limits and current value.
            GetParamFloat("AutoExposureTimeUpperLimit", out float value, out float max, out float min);
            return new AutoExposureTimeUpperLimit(max, min, value);
        }
        /// <summary>
        /// 设置自动曝光时间最大值
        /// </summary>
        /// <returns></returns>
        public override bool SetAutoExposureTimeUpperLimit(float autoExposureTimeUpperLimit)
        {
            // The limit is written without clamping.
            var ret = SetParamFloat("AutoExposureTimeUpperLimit", autoExposureTimeUpperLimit);
            if (ret) InternalParamChanged?.Invoke(EnumParamType.AutoExposureTimeUpperLimit);
            return ret;
        }
        /// <summary>
        /// 获取机械快门状态
        /// </summary>
        /// <returns></returns>
        public override MechanicalShutter GetMechanicalShutter()
        {
            // Only Off is reported; this getter does not read the camera.
            var items = new List<EnumMechanicalShutter>() { EnumMechanicalShutter.Off };
            var value = EnumMechanicalShutter.Off;
            return new MechanicalShutter(items, value);
        }

        /// <summary>
        /// 设置机械快门开关
        /// </summary>
        /// <returns></returns>
        public override bool SetMechanicalShutter(EnumMechanicalShutter mechanicalShutter)
        {
            // Only Off is accepted, and it raises the change notice without any camera write. Any
            // other value returns false.
            bool ret = mechanicalShutter == EnumMechanicalShutter.Off ? true : false;
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.MechanicalShutter);
            return ret;
        }
        /// <summary>
        /// 获取旋转
        /// </summary>
        /// <returns></returns>
        public override Rotate GetRotate()
        {
            // No rotation options are listed, and the value is always 0 degrees.
            var items = new List<EnumRotate>() { };
            var value = EnumRotate.RotateDegree0;
            return new Rotate(items, value);
        }
        /// <summary>
        /// 设置旋转开关
        /// </summary>
        /// <returns></returns>
        public override bool SetRotate(EnumRotate rotate)
        {
            // Only 0 degrees is accepted, and there is no camera write.
            bool ret = rotate == EnumRotate.RotateDegree0 ? true : false;
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.Rotate);
            return ret;
        }
        /// <summary>
        /// 设置与加载设置组合选择器
        /// </summary>
        /// <returns></returns>
        public override UserSet GetUserSetSelector()
        {
            // Only the Default user set is offered.
            return new UserSet()
            {
                Items = new List<EnumUserSet>() { EnumUserSet.Default },
                Value = EnumUserSet.Default,
            };
        }
        /// <summary>
        /// 设置设置选择器
        /// </summary>
        /// <returns></returns>
        public override bool SetUserSetSelector(EnumUserSet userSet)
        {
            // Only Default is accepted, and it raises the change notice without a camera write.
            bool ret = userSet == EnumUserSet.Default ? true : false;
            if (ret)
                InternalParamChanged?.Invoke(EnumParamType.UserSet);
            return ret;
        }
        /// <summary>
        /// 获取设置加载状态
        /// </summary>
        public override bool GetUsetSetLoad()
        {
            // Always returns false, without any camera access.
            return false;
        }
        /// <summary>
        /// 发送设置 - 使用参数 - 保存当前参数到相机的掉电参数
        /// </summary>
        public override bool SetUsetSetSave()
        {
            // Always returns false, without any camera access.
            return false;
        }
        #endregion
        #region 私有功能

        /// <summary>
        /// 响应相机数据事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnImageGrabbed(object sender, ImageGrabbedEventArgs e)
        {
            // Runs on the stream grabber's thread. Any exception from conversion or from
            // GrabedData subscribers is discarded, and that frame is dropped.
            try
            {
                // 相机采集完成触发
                if (e.GrabResult.GrabSucceeded)
                {
                    // Stays null for pixel types other than the Mono8 and Mono12 families, and
                    // frames with a null value are not passed on.
                    EnumPixelFormat? pixelDepth = default;
                    // Signed 8-bit is labelled Mono8. Packed and unpacked 12-bit layouts are all
                    // labelled Mono12, with the bytes passed on as the camera sent them.
                    switch (e.GrabResult.PixelTypeValue)
                    {
                        case PixelType.Mono8:
                        case PixelType.Mono8signed:
                            pixelDepth = EnumPixelFormat.Mono8;
                            break;
                        case PixelType.Mono12packed:
                        case PixelType.Mono12p:
                        case PixelType.Mono12:
                            pixelDepth = EnumPixelFormat.Mono12;
                            break;
                    }
                    if (pixelDepth != null)
                    {
                        // Width becomes Samples and height becomes Bands. ToArray copies the pixel
                        // bytes, so the GrabData does not share the grab result's buffer.
                        GrabData gData = new GrabData
                        {
                            Samples = e.GrabResult.Width,
                            Bands = e.GrabResult.Height,
                            Milliseconds = e.GrabResult.Timestamp,
                            PixelFormat = pixelDepth.Value,
                            Values = ((byte[])e.GrabResult.PixelData).ToArray(),
                            FrameId = (ulong)e.GrabResult.ID,
                        };

                        // When fixed wave indexes are set, only those bands are kept before the
                        // frame is handed to subscribers.
                        if (FixedWaveIndexs?.Length > 0)
                            gData.KeepBands(FixedWaveIndexs);
                        // Subscribers run on the grabber thread, so a slow handler holds up
                        // delivery of the next frame.
                        GrabedData?.Invoke(gData);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Like the other Get helpers, this returns true or throws. The thrown exception names the
        /// node and wraps the Pylon error.
        /// </summary>
        private bool GetParamBoolean(string nodeName, out bool value)
        {
            try
            {
                value = basler.Parameters[new BooleanName(nodeName)].GetValue();
                return true;
            }
            catch (Exception ex) { throw new Exception("获取" + nodeName + "值失败", ex); }
        }

        /// <summary>
        /// Reads the current entry and the full list of entry names from the same enum node.
        /// </summary>
        private bool GetParamEnum(string nodeName, out string value, out List<string> values)
        {
            try
            {
                value = basler.Parameters[new EnumName(nodeName)].GetValue();
                values = basler.Parameters[new EnumName(nodeName)].GetAllValues().ToList();
                return true;
            }
            catch (Exception ex) { throw new Exception("获取" + nodeName + "值失败", ex); }
        }

        private bool GetParamEnum(string nodeName, out string value)
        {
            try
            {
                value = basler.Parameters[new EnumName(nodeName)].GetValue();
                return true;
            }
            catch (Exception ex) { throw new Exception("获取" + nodeName + "值失败", ex); }
        }

        private bool GetParamString(string nodeName, out string value)
        {
            try
            {
                value = basler.Parameters[new StringName(nodeName)].GetValue();
                return true;
            }
            catch (Exception ex) { throw new Exception("获取" + nodeName + "值失败", ex); }
        }

        /// <summary>
        /// Pylon returns doubles, which are narrowed to float. The caller receives minimum, maximum
        /// and current value.
        /// </summary>
        private void GetParamFloat(string nodeName, out float value, out float max, out float min)
        {
            try
            {
                var parm = basler.Parameters[new FloatName(nodeName)];
                min = (float)parm.GetMinimum();
                max = (float)parm.GetMaximum();
                value = Convert.ToSingle(parm.GetValue());
            }
            catch (Exception ex) { throw new Exception("获取" + nodeName + "值失败", ex); }
        }

        /// <summary>
        /// Pylon integers are 64-bit and are cast to int here. Callers use the increment to round
        /// values they write back.
        /// </summary>
        private void GetParamInteger(string nodeName, out int value, out int max, out int min, out int inc)
        {
            try
            {
                var parm = basler.Parameters[new IntegerName(nodeName)];
                min = (int)parm.GetMinimum();
                // These are the node's limits as they stand now. For Height and the ROI nodes,
                // they depend on the current offset and size.
                max = (int)parm.GetMaximum();
                inc = (int)parm.GetIncrement();
                value = (int)parm.GetValue();
            }
            catch (Exception ex) { throw new Exception("获取" + nodeName + "值失败", ex); }
        }

        private bool SetParamBoolean(string nodeName, bool value)
        {
            try
            {
                // Returns false when the camera rejects the value. It throws only when the node
                // lookup or access itself fails.
                return basler.Parameters[new BooleanName(nodeName)].TrySetValue(value);
            }
            catch (Exception ex) { throw new Exception("设置" + nodeName + "值失败", ex); }
        }

        private bool SetParamEnum(string nodeName, string value)
        {
            try
            {
                return basler.Parameters[new EnumName(nodeName)].TrySetValue(value);
            }
            catch (Exception ex) { throw new Exception("设置" + nodeName + "值失败", ex); }
        }

        private bool SetParamString(string nodeName, string value)
        {
            try
            {
                return basler.Parameters[new StringName(nodeName)].TrySetValue(value);
            }
            catch (Exception ex) { throw new Exception("设置" + nodeName + "值失败", ex); }
        }

        /// <summary>
        /// Clamps into [min, max] before writing. Example: 12.5 with limits 0 to 10 is written as
        /// 10.
        /// </summary>
        private bool SetParamFloat(string nodeName, float value, float max, float min)
        {
            // Values inside the range pass through unchanged.
            value = value > max ? max : value < min ? min : value;
            try
            {
                return basler.Parameters[new FloatName(nodeName)].TrySetValue(value);
            }
            catch (Exception ex) { throw new Exception("设置" + nodeName + "值失败", ex); }
        }

        private bool SetParamFloat(string nodeName, float value)
        {
            try
            {
                return basler.Parameters[new FloatName(nodeName)].TrySetValue(value);
            }
            catch (Exception ex) { throw new Exception("设置" + nodeName + "值失败", ex); }
        }

        /// <summary>
        /// Rounds down to the increment and then clamps into [min, max], which matches how
        /// SetBandROI uses it.
        /// </summary>
        private bool SetParamInteger(string nodeName, int value, int max, int min, int inc)
        {
            // Example: 1030 with increment 4 becomes 1028. Already aligned values are left as they
            // are.
            value = value % inc == 0 ? value : value - (value % inc);
            // Example: 1028 with a maximum of 1024 is written as 1024.
            value = value > max ? max : value < min ? min : value;
            try
            {
                return basler.Parameters[new IntegerName(nodeName)].TrySetValue(value);
            }
            catch (Exception ex) { throw new Exception("设置" + nodeName + "值失败", ex); }
        }

        private bool SetParamInteger(string nodeName, int value)
        {
            try
            {
                return basler.Parameters[new IntegerName(nodeName)].TrySetValue(value);
            }
            catch (Exception ex) { throw new Exception("设置" + nodeName + "值失败", ex); }
        }
        /// <summary>
        /// Unlike the other helpers, this catches every exception and returns false instead of
        /// rethrowing.
        /// </summary>
        private bool SetSoftwareTrigger()
        {
            try
            {
                basler.ExecuteSoftwareTrigger();
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// Binning mode names other than Sum and Average throw NotSupportedException.
        /// </summary>
        private EnumBinningMode CastBinningMode(string item)
        {
            return item switch
            {
                "Sum" => EnumBinningMode.Sum,
                "Average" => EnumBinningMode.Average,
                _ => throw new NotSupportedException(),
            };
        }
        /// <summary>
        /// The reverse of the string mapping, so only Sum and Average can be written.
        /// </summary>
        private string CastBinningMode(EnumBinningMode item)
        {
            return item switch
            {
                EnumBinningMode.Sum => "Sum",// 掺杂
                EnumBinningMode.Average => "Average",// 平均
                _ => throw new NotSupportedException(),
            };
        }
        /// <summary>
        /// Camera ExposureAuto names other than Off, Once and Continuous throw
        /// NotSupportedException.
        /// </summary>
        private EnumExposureMode CastExposureAuto(string item)
        {
            return item switch
            {
                "Off" => EnumExposureMode.Off,
                "Once" => EnumExposureMode.Once,
                "Continuous" => EnumExposureMode.Continuous,
                _ => throw new NotSupportedException(),
            };
        }
        /// <summary>
        /// The reverse mapping used by SetExposureMode. Any other enum value throws.
        /// </summary>
        private string CastExposureAuto(EnumExposureMode exposureAuto)
        {
            return exposureAuto switch
            {
                EnumExposureMode.Off => "Off",
                EnumExposureMode.Once => "Once",
                EnumExposureMode.Continuous => "Continuous",
                _ => throw new NotSupportedException(),
            };
        }
        #endregion
    }
}
