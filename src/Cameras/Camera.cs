/*
 * Abstract camera base that turns an ICameraInfo into a CameraInfo, tracks open and grab state,
 * builds wavelength arrays from calibration data and applies batches of parameters. Subclasses
 * supply every parameter getter and setter, plus the InternalParamChanged, GrabedData and
 * ConnectionLost events. OpenCamera, CloseCamera, StartGrab and StopGrab update IsOpen and IsGrab
 * and raise the matching public events. GetWavelength combines calibration values from _inf with
 * the live band binning, band count, ROI and band direction that subclasses report. SetParams
 * switches change notification into a buffered mode, calls the individual setters in ParamType
 * order, and then raises ParamChanged once for the whole batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cameras.Tools;

namespace Cameras
{
    public abstract partial class Camera
    {
        #region 字段/属性

        /// <summary>
        /// Holds the constructor argument unchanged; GetWavelength and SetParams read calibration
        /// and device data from it through ToCameraWaveLength, ToCameraInfo2 and
        /// ToCameraWaveLengthByFixedCount.
        /// </summary>
        protected ICameraInfo _inf;
        /// <summary>
        /// 参数改变事件
        /// </summary>
        public event ParamChangedEvent ParamChanged;

        /// <summary>
        /// 获取相机信息
        /// </summary>
        public CameraInfo Info { get;}
        /// <summary>
        /// 获取相机是否连接
        /// </summary>
        public bool IsOpen { get; protected set; }
        /// <summary>
        /// 获取相机是否采集
        /// </summary>
        public bool IsGrab { get; protected set; }

        /// <summary>
        /// 波段索引
        /// </summary>
        protected int[] FixedWaveIndexs = null;

        #endregion

        #region 构造/析构

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="info"></param>
        protected Camera(ICameraInfo info)
        {
            // Info is get-only, so this is the only place it can be assigned; it is filled only
            // when info also implements ICameraInfo2 and otherwise remains null.
            if (info is ICameraInfo2 info2)
            {
                // DeviceCode, ModelName, SerialNumber and the two shutter flags come from the
                // ICameraInfo2 view, while the sensor and connection fields are read through the
                // base ICameraInfo.
                Info = new CameraInfo
                {
                    DeviceCode = info2.DeviceCode,
                    ModelName = info2.ModelName,
                    SerialNumber = info2.SerialNumber,
                    SensorSN = info.SensorSN,
                    SensorSnUnmatched = info.SensorSnUnmatched,
                    SensorType = info.SensorType,
                    ConnectionMethod = info.ConnectionMethod,
                    EnableMcuShutter = info2.EnableMcuShutter,
                    EnableSensorShutter = info2.EnableSensorShutter,
                };
            }

            // Pixel size is copied only when the info also carries wavelength calibration, and it
            // writes into the Info object created above.
            if (info is ICameraWaveLength wave)
            {
                Info.PixelSize = wave.PixelSize;
            }


            _inf = info;

            // Every change notification that a subclass raises passes through here: while
            // SyncParamChanged is true it goes straight to ParamChanged, and during SetParams the
            // parameter types are collected in _cacheParamChanged so they can be raised later as
            // one event.
            InternalParamChanged += obj =>
            {
                if (SyncParamChanged) ParamChanged?.Invoke(obj);
                else _cacheParamChanged.AddRange(obj);
            };
        }
        #endregion
        #region 事件

        /// <summary>
        /// Subclasses raise this event when a parameter changes; they should not raise ParamChanged
        /// directly, or the batching that SetParams does would be bypassed.
        /// </summary>
        protected abstract event ParamChangedEvent InternalParamChanged;

        /// <summary>
        /// 打开相机
        /// </summary>

        public event CameraOpenedEvent CameraOpened;

        /// <summary>
        /// 关闭相机
        /// </summary>

        public event CameraClosedEvent CameraClosed;

        /// <summary>
        /// 开始采集
        /// </summary>
        public event GrabStartedEvent GrabStarted;
        /// <summary>
        /// 停止采集
        /// </summary>
        public event GrabStoppedEvent GrabStopped;
        /// <summary>
        /// 图像获取
        /// </summary>
        public abstract event GrabedDataEvent GrabedData;
        /// <summary>
        /// 连接丢失
        /// </summary>
        public abstract event ConnectionLostEvent ConnectionLost;
        #endregion

        #region 公共方法

        /// <summary>
        /// Unix-epoch milliseconds recorded at the last StartGrab; GrabTime adds the stopwatch's
        /// elapsed time to it.
        /// </summary>
        private long startGrabTime;
        /// <summary>
        /// Gives an absolute timestamp that advances with the monotonic stopwatch rather than the
        /// wall clock, e.g. a start of 1,000,000 ms plus 250 ms elapsed gives 1,000,250; after
        /// StopGrab resets the stopwatch it returns the start value again.
        /// </summary>
        protected long GrabTime => startGrabTime + stopwatch.ElapsedMilliseconds;
        private System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// 检查相机参数
        /// </summary>
        public void CheckCameraInfo()
        {
            //序列号不匹配
            if (Info.SensorSnUnmatched)
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.未找到匹配的相机));

        }

        /// <summary>
        /// 打开
        /// </summary>
        /// <returns></returns>
        public virtual void OpenCamera()
        {
            // OpenCamera raises CameraOpened only on the transition from closed to open, so
            // repeated calls leave subscribers alone.
            bool oldValue = IsOpen;
            IsOpen = true;
            if (!oldValue)
                CameraOpened?.Invoke();
        }
        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public virtual void CloseCamera()
        {
            // Closing also clears IsGrab without raising GrabStopped, and CameraClosed fires only
            // if the camera was open.
            bool oldValue = IsOpen;
            IsOpen = false;
            IsGrab = false;

            if (oldValue)
                CameraClosed?.Invoke();
        }

        /// <summary>
        /// 开始
        /// </summary>
        /// <returns></returns>
        public virtual void StartGrab()
        {
            // Unlike OpenCamera, StartGrab raises GrabStarted on every call; the stopwatch
            // restarts so GrabTime counts from this moment.
            IsGrab = true;
            stopwatch.Restart();
            // The whole-millisecond part of the current UTC time since the Unix epoch; the cast to
            // long truncates the fraction.
            startGrabTime = (long)(DateTime.UtcNow.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;
            GrabStarted?.Invoke();
        }
        /// <summary>
        /// 停止
        /// </summary>
        /// <returns></returns>
        public virtual void StopGrab()
        {
            // Resetting the stopwatch makes GrabTime fall back to the start timestamp until the
            // next StartGrab.
            IsGrab = false;
            stopwatch.Reset();
            GrabStopped?.Invoke();
        }
        /// <summary>
        /// 软件触发
        /// </summary>
        /// <returns></returns>
        public abstract bool SoftwareTrigger();
        /// <summary>
        /// 获取波长
        /// </summary>
        /// <returns></returns>
        public virtual Parms.Wavelength GetWavelength()
        {
            // Both arrays stay null when there are no calibration coefficients, and the method
            // then returns a Wavelength built from two nulls.
            float[] wavelengths = null, allWavelengths = null;

            var wave = _inf.ToCameraWaveLength();
            var info = _inf.ToCameraInfo2();
            if (_inf != null && wave.Coefficients != null)
            {
                var bandBinning = GetBandBinning();
                var bands = GetBands();
                // Rescales the calibrated band count from the calibration binning to the current
                // band binning, e.g. 300 bands at binning 1 with band binning 2 gives 150.
                int toBands = wave.Bands * wave.Binning / (int)bandBinning.Value;
                // The calibration window start is rescaled in the same way, e.g. a start of 20 at
                // binning 1 with band binning 2 gives 10.
                int toBandStart = wave.BandStart * wave.Binning / (int)bandBinning.Value;
                // 固定波长时 GetBands 为固定的数量，窗口不按它截
                int toBandNumber = (int)Math.Min(wave.BandNumber * wave.Binning / (int)bandBinning.Value, _inf.ToCameraWaveLengthByFixedCount() > 0 ? int.MaxValue : bands.Max);
                // Builds the wavelength table from the calibrated band count and the coefficients
                // at the rescaled count; wavelengths starts as an independent copy, so the two
                // arrays can be narrowed separately.
                allWavelengths = WavelengthHandler.GetWaveLength(wave.Bands, wave.Coefficients, toBands);
                wavelengths = allWavelengths.ToArray();
                // 截到相机打开的视频带窗口，固定波长的索引按窗口内的行计
                if (wave.BandNumber > 0)
                {
                    // With toBandStart 10 and toBandNumber 100, both arrays keep elements 10 to
                    // 109; a BandNumber of 0 skips the windowing and keeps every band.
                    wavelengths = wavelengths.Skip(toBandStart).Take(toBandNumber).ToArray();
                    allWavelengths = allWavelengths.Skip(toBandStart).Take(toBandNumber).ToArray();
                }
                if (wave.FixedWavelengths is not null && wave.FixedWavelengths.Length > 0)
                {
                    // Fixed wavelengths listed in the calibration take precedence over the
                    // device-code presets below; both ref arrays may be replaced, and the returned
                    // indices are kept in FixedWaveIndexs.
                    FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref allWavelengths, ref wavelengths, wave.FixedWavelengths);
                }
                else
                {
                    // When no explicit list is given, each listed device code passes its own fixed
                    // argument set to GetFixedWavelengths.
                    switch (info.DeviceCode)
                    {
                        case 5030: FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref allWavelengths, ref wavelengths, 30, 20, 400); break;
                        case 5060: FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref allWavelengths, ref wavelengths, 60, 10, 400); break;
                        case 5090: FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref allWavelengths, ref wavelengths, 90, 6.66f, 400); break;
                        case 50120: FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref allWavelengths, ref wavelengths, 120, 5, 400); break;
                        case 50150: FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref allWavelengths, ref wavelengths, 150, 4, 400); break;
                        case 50180: FixedWaveIndexs = WavelengthHandler.GetFixedWavelengths(ref allWavelengths, ref wavelengths, 180, 3.33f, 400); break;
                        default:
                            // Any other device code trims only wavelengths to the current band ROI
                            // zones, while allWavelengths keeps the full window.
                            var bandROI = GetBandROI();
                            wavelengths = WavelengthHandler.WaveLengthROI(wavelengths, bandROI.BandZones);
                            break;
                    }
                }
            }
            // Reversal comes last so it applies to whichever arrays the branches above produced;
            // the null-conditional calls cover the case without coefficients, where both arrays
            // are still null.
            if (GetBandDirection().Value == EnumDirection.Reverse)
            {
                allWavelengths = allWavelengths?.Reverse().ToArray();
                wavelengths = wavelengths?.Reverse().ToArray();
            }

            return new Parms.Wavelength(allWavelengths, wavelengths);
        }


        #endregion

        #region 参数

        /// <summary>
        /// 获取采集帧率
        /// </summary>
        /// <returns></returns>
        public abstract Parms.AcquisitionFrameRate GetAcquisitionFrameRate();
        /// <summary>
        /// 设置采集帧率
        /// </summary>
        /// <param name="frameRate"></param>
        /// <returns></returns>
        public abstract bool SetAcquisitionFrameRate(float frameRate);
        /// <summary>
        /// 获取曝光时间
        /// </summary>
        /// <returns></returns>
        public abstract Parms.ExposureTime GetExposureTime();
        /// <summary>
        /// 设置曝光时间
        /// </summary>
        /// <param name="exposureTime"></param>
        /// <returns></returns>
        public abstract bool SetExposureTime(float exposureTime);
        /// <summary>
        /// 获取空间合并
        /// </summary>
        /// <returns></returns>
        public abstract Parms.SampleBinning GetSampleBinning();
        /// <summary>
        /// 设置空间合并
        /// </summary>
        /// <param name="binning"></param>
        /// <returns></returns>
        public abstract bool SetSampleBinning(EnumBinning binning);
        /// <summary>
        /// 获取波段合并
        /// </summary>
        /// <returns></returns>
        public abstract Parms.BandBinning GetBandBinning();
        /// <summary>
        /// 设置波段合并
        /// </summary>
        /// <param name="binning"></param>
        /// <returns></returns>
        public abstract bool SetBandBinning(EnumBinning binning);
        /// <summary>
        /// 获取像素格式
        /// </summary>
        /// <returns></returns>
        public abstract Parms.PixelFormat GetPixelFormat();
        /// <summary>
        /// 设置像素格式
        /// </summary>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        public abstract bool SetPixelFormat(EnumPixelFormat pixelFormat);
        /// <summary>
        /// 获取触发模式
        /// </summary>
        /// <returns></returns>
        public abstract Parms.TriggerMode GetTriggerMode();
        /// <summary>
        /// 设置触发模式
        /// </summary>
        /// <param name="triggerMode"></param>
        /// <returns></returns>
        public abstract bool SetTriggerMode(EnumTriggerMode triggerMode);
        /// <summary>
        /// 获取触发极性
        /// </summary>
        /// <returns></returns>
        public abstract Parms.TriggerActivation GetTriggerActivation();
        /// <summary>
        /// 设置触发极性
        /// </summary>
        /// <param name="triggerActivation"></param>
        /// <returns></returns>
        public abstract bool SetTriggerActivation(EnumTriggerActivation triggerActivation);
        /// <summary>
        /// 获取空间维数
        /// </summary>
        /// <returns></returns>
        public abstract Parms.Samples GetSamples();
        /// <summary>
        /// 获取波段数
        /// </summary>
        /// <returns></returns>
        public abstract Parms.Bands GetBands();
        /// <summary>
        /// 获取波段区域
        /// </summary>
        /// <returns></returns>
        public abstract Parms.BandROI GetBandROI();
        /// <summary>
        /// 设置波段区域
        /// </summary>
        /// <param name="bandZone"></param>
        /// <returns></returns>
        public abstract bool SetBandROI(Parms.BandZone bandZone);
        /// <summary>
        /// 获取增益
        /// </summary>
        /// <returns></returns>
        public abstract Parms.Gain GetGain();
        /// <summary>
        /// 设置增益
        /// </summary>
        /// <param name="gain"></param>
        /// <returns></returns>
        public abstract bool SetGain(float gain);
        /// <summary>
        /// 获取数字偏移
        /// </summary>
        /// <returns></returns>
        public abstract Parms.DigitalShift GetDigitalShift();
        /// <summary>
        /// 设置数字偏移
        /// </summary>
        /// <param name="digitalShift"></param>
        /// <returns></returns>
        public abstract bool SetDigitalShift(float digitalShift);
        /// <summary>
        /// 获取曝光模式
        /// </summary>
        /// <returns></returns>
        public abstract Parms.ExposureMode GetExposureMode();
        /// <summary>
        /// 设置曝光模式
        /// </summary>
        /// <param name="exposureMode"></param>
        /// <returns></returns>
        public abstract bool SetExposureMode(EnumExposureMode exposureMode);
        /// <summary>
        /// 获取空间方向
        /// </summary>
        /// <returns></returns>
        public abstract Parms.SampleDirection GetSampleDirection();
        /// <summary>
        /// 设置空间方向
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public abstract bool SetSampleDirection(EnumDirection direction);
        /// <summary>
        /// 获取波段方向
        /// </summary>
        /// <returns></returns>
        public abstract Parms.BandDirection GetBandDirection();
        /// <summary>
        /// 设置波段方向
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public abstract bool SetBandDirection(EnumDirection direction);
        /// <summary>
        /// 获取合并模式
        /// </summary>
        /// <returns></returns>
        public abstract Parms.BinningMode GetBinningMode();
        /// <summary>
        /// 设置合并模式
        /// </summary>
        /// <param name="binningMode"></param>
        /// <returns></returns>
        public abstract bool SetBinningMode(EnumBinningMode binningMode);
        /// <summary>
        /// 获取自动曝光时间上限
        /// </summary>
        /// <returns></returns>
        public abstract Parms.AutoExposureTimeUpperLimit GetAutoExposureTimeUpperLimit();
        /// <summary>
        /// 设置自动曝光时间上限
        /// </summary>
        /// <param name="autoExposureTimeUpperLimit"></param>
        /// <returns></returns>
        public abstract bool SetAutoExposureTimeUpperLimit(float autoExposureTimeUpperLimit);
        /// <summary>
        /// 获取机械快门
        /// </summary>
        /// <returns></returns>
        public abstract Parms.MechanicalShutter GetMechanicalShutter();
        /// <summary>
        /// 设置机械快门
        /// </summary>
        /// <param name="mechanicalShutter"></param>
        /// <returns></returns>
        public abstract bool SetMechanicalShutter(EnumMechanicalShutter mechanicalShutter);
        /// <summary>
        /// 获取旋转
        /// </summary>
        /// <returns></returns>
        public abstract Parms.Rotate GetRotate();
        /// <summary>
        /// 设置旋转
        /// </summary>
        /// <param name="rotate"></param>
        /// <returns></returns>
        public abstract bool SetRotate(EnumRotate rotate);
        /// <summary>
        /// 获取用户配置集
        /// </summary>
        /// <returns></returns>
        public abstract Parms.UserSet GetUserSetSelector();
        /// <summary>
        /// 设置用户配置集
        /// </summary>
        /// <param name="userSet"></param>
        /// <returns></returns>
        public abstract bool SetUserSetSelector(EnumUserSet userSet);
        /// <summary>
        /// 加载用户配置集
        /// </summary>
        /// <returns></returns>
        public abstract bool GetUsetSetLoad();
        /// <summary>
        /// 保存用户配置集
        /// </summary>
        /// <returns></returns>
        public abstract bool SetUsetSetSave();

        #endregion


        /// <summary>
        /// 同步修改参数
        /// </summary>
        private List<EnumParamType> _cacheParamChanged = new();

        /// <summary>
        /// True means notifications from InternalParamChanged are forwarded immediately; SetParams
        /// holds it false while it runs.
        /// </summary>
        protected bool SyncParamChanged = true;
        /// <summary>
        /// 设置相机参数
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool SetParams(params IBaseParam[] param)
        {
            try
            {
                // Clears anything left from an earlier batch, including one that ended in an
                // exception, before buffering starts.
                _cacheParamChanged.Clear();
                SyncParamChanged = false;
                // A null array is treated as empty, and null entries are dropped.
                var set = (param ?? Array.Empty<IBaseParam>()).Where(i => i != null).ToList();
                // If the caller did not supply a band direction, one is added from the
                // calibration's reverse flag, so every batch sets the band direction; a direction
                // supplied by the caller wins.
                if (_inf.ToCameraWaveLength().RevereseBands)
                {
                    if (!set.Exists(i => i.ParamType == EnumParamType.BandDirection))
                        set.Add(new Parms.BandDirection { Value = EnumDirection.Reverse });
                }
                else
                {
                    if (!set.Exists(i => i.ParamType == EnumParamType.BandDirection))
                        set.Add(new Parms.BandDirection { Value = EnumDirection.Original });
                }

                // The sample direction gets the same default from the calibration's sample-reverse
                // flag when the caller omits it.
                if (_inf.ToCameraWaveLength().RevereseSamples)
                {
                    if (!set.Exists(i => i.ParamType == EnumParamType.SampleDirection))
                        set.Add(new Parms.SampleDirection { Value = EnumDirection.Reverse });
                }
                else
                {
                    if (!set.Exists(i => i.ParamType == EnumParamType.SampleDirection))
                        set.Add(new Parms.SampleDirection { Value = EnumDirection.Original });
                }

                // Sorting by ParamType fixes the order in which the setters run, whatever order
                // the caller used; the sort is stable, so entries of the same type keep the
                // caller's order, and Distinct removes entries that are equal by the parameter
                // types' own equality.
                set = set.Distinct().OrderBy(i => i.ParamType).ToList();
                foreach (var i in set)
                {
                    // Setter return values are ignored, and parameter types without a case here
                    // are skipped silently, so SetParams reports true unless a setter throws.
                    switch (i)
                    {
                        case Parms.AcquisitionFrameRate f:
                            SetAcquisitionFrameRate(f.Value);
                            break;
                        // When a fixed-count setup is active, no case matches a BandBinning entry
                        // and it is ignored.
                        case Parms.BandBinning f when _inf.ToCameraWaveLengthByFixedCount() == 0:
                            SetBandBinning(f.Value);
                            break;
                        case Parms.BandROI f:
                            // Each enabled zone is applied by a separate SetBandROI call, and
                            // disabled zones are skipped.
                            foreach (var g in f.BandZones.Where(z => z.Enable))
                                SetBandROI(g);
                            break;
                        case Parms.BandZone f:
                            SetBandROI(f);
                            break;
                        // Bands and Samples are accepted for symmetry with the getters but change
                        // nothing.
                        case Parms.Bands _:
                            break;
                        case Parms.ExposureMode f:
                            SetExposureMode(f.Value);
                            break;
                        case Parms.ExposureTime f:
                            SetExposureTime(f.Value);
                            break;
                        case Parms.Gain f:
                            SetGain(f.Value);
                            break;
                        case Parms.PixelFormat f:
                            SetPixelFormat(f.Value);
                            break;
                        case Parms.SampleBinning f:
                            SetSampleBinning(f.Value);
                            break;
                        case Parms.Samples _:
                            break;
                        case Parms.TriggerActivation f:
                            SetTriggerActivation(f.Value);
                            break;
                        case Parms.TriggerMode f:
                            SetTriggerMode(f.Value);
                            break;
                        case Parms.BandDirection f:
                            SetBandDirection(f.Value);
                            break;
                        case Parms.SampleDirection f:
                            SetSampleDirection(f.Value);
                            break;
                        case Parms.DigitalShift f:
                            SetDigitalShift(f.Value);
                            break;
                        case Parms.AutoExposureTimeUpperLimit f:
                            SetAutoExposureTimeUpperLimit(f.Value);
                            break;
                        case Parms.MechanicalShutter f:
                            SetMechanicalShutter(f.Value);
                            break;
                        case Parms.Rotate f:
                            SetRotate(f.Value);
                            break;
                        case Parms.BinningMode f:
                            SetBinningMode(f.Value);
                            break;
                    }
                }

                // Raises a single event with each changed parameter type listed once in ascending
                // order, and only if at least one setter reported a change.
                if (_cacheParamChanged.Count > 0) ParamChanged?.Invoke(_cacheParamChanged.OrderBy(i => i).Distinct().ToArray());
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Restores immediate forwarding even when a setter throws; changes buffered before
                // the exception are not raised and are cleared at the next call.
                SyncParamChanged = true;
            }

            return true;
        }


    }
}
