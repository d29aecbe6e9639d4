/*
 * Wraps a native infrared camera SDK behind bool-returning calls that the camera layer uses to
 * enumerate, open, stream from, configure and close one device. The constructor initialises the
 * SDK. OpenDevice stores the handle in _device, which later calls read, and CloseCamera resets it
 * to a zero handle. Frames arrive through the callback registered by StartGrab, which a GCHandle
 * keeps referenced, or by polling GetImageBuffer. The band ROI helpers shift between band-relative
 * rows and sensor rows using offsets from the injected camera info. The user-memory helpers store
 * a camera-info struct at offset 0, followed immediately by a wavelength struct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Cameras.Structs;
using Cameras.Tools;
using Singlechips;

namespace Cameras.Torrefen.Expands
{
    /// <summary>
    /// 文档：TorrefenCamera SDK Developers Guide v5.0.5
    /// </summary>
    public class TorrefenCameraExtern
    {
        /// <summary>
        /// Native handle of the open device. It holds the default value until OpenDevice assigns
        /// it, and CloseCamera resets it to a zero handle, so the IsValid checks in the other
        /// methods fail after closing.
        /// </summary>
        private TorrefenCameraSdk.DevHandle _device;

        /// <summary>
        /// Keeps a managed reference to the delegate handed to the SDK so it is not collected while
        /// native code may still call it.
        /// </summary>
        private TorrefenCameraSdk.CallbackFunc _callback;

        /// <summary>
        /// GCHandle around _callback whose pointer is passed to the SDK as callback user data. It
        /// is freed and reallocated by each StartGrab and freed by StopGrab.
        /// </summary>
        private GCHandle _selfHandle;

        /// <summary>
        /// Camera description read only by the band ROI methods to map band rows onto sensor rows.
        /// It may be null, in which case no band offset or cap is applied.
        /// </summary>
        private readonly ICameraInfo _inf;

        //Y偏移
        internal int HeightMin = 2; //1 Warnning, 2 Error
        //与相机厂商联系
        internal int HeightInc = 1; //Warnning: 2的N次方, Error: 2的N次方 | 1的N次方

        /// <summary>
        /// Init runs straight away, so the SDK is initialised for each instance before any
        /// enumeration or open.
        /// </summary>
        public TorrefenCameraExtern(ICameraInfo inf)
        {
            _inf = inf;

            Init();
        }

        #region 相机接口

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            TorrefenCameraSdk.TorrefenIr_Init();
        }

        /// <summary>
        /// 枚举设备
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        internal bool GetEnumDevices(out TorrefenCameraSdk.DeviceInformation[] devices)
        {
            // Enumeration takes two passes. The first call passes a null array and only fills
            // numDev with the device count. The second call fills an array of exactly that size.
            uint numDev = 0;

            //电脑网口数量小于相机网口数量，且IPv4地址无法分配时，会出现无法检测全部IP
            var result = TorrefenCameraSdk.TorrefenIr_EnumerateDevices(null, ref numDev, TorrefenCameraSdk.EnumerationFlag.EF_GigEVision) == 0;

            // With zero devices the second query is skipped and an empty array is returned, so
            // callers can iterate without a null check. The result then comes from the first call
            // alone.
            if (numDev > 0)
            {
                //设备数量不为0
                devices = new TorrefenCameraSdk.DeviceInformation[numDev];
                // This pass asks with the cached-enumeration flag instead of the GigE Vision flag,
                // and the array was sized from the count found by the first pass.
                result = TorrefenCameraSdk.TorrefenIr_EnumerateDevices(devices, ref numDev, TorrefenCameraSdk.EnumerationFlag.EF_UseCached) == 0;
            }
            else
            {
                devices = new TorrefenCameraSdk.DeviceInformation[numDev];
            }

            return result;
        }

        /// <summary>
        /// 连接相机
        /// </summary>
        /// <param name="information"></param>
        /// <returns></returns>
        internal bool OpenDevice(TorrefenCameraSdk.DeviceInformation information)
        {
            try
            {
                // The device is opened by URL with a zero handle as input. Any exception thrown in
                // this block, including the command setup below, is caught and reported as false.
                _device = TorrefenCameraSdk.TorrefenIr_OpenDevice(new TorrefenCameraSdk.DevHandle { Handle = IntPtr.Zero }, information.url);

                //创建默认为控制码1，会导致相机无法进入帧传输状态
                CameraCommands.INNER1_protocol(1809, 1, 0);

                //连接控制类通信创建
                TorrefenCameraSdk.TorrefenIr_SendSeriaPortCmd(_device, CameraCommands.CMD_MODEL1, CameraCommands.CMD_MODEL1.Length);

                // Success needs both a non-zero handle and the SDK confirming that the device is
                // open.
                return _device.IsValid && TorrefenCameraSdk.TorrefenIr_IsOpen(_device);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 断开相机
        /// </summary>
        /// <returns></returns>
        internal bool CloseCamera()
        {
            // When nothing is open, this returns false without calling the SDK, so a second
            // CloseCamera just returns false.
            bool result = false;

            if (_device.IsValid && TorrefenCameraSdk.TorrefenIr_IsOpen(_device))
            {
                //销毁设备
                result = TorrefenCameraSdk.TorrefenIr_Close(_device);

                //重置设备句柄
                _device = new TorrefenCameraSdk.DevHandle { Handle = IntPtr.Zero };
            }

            return result;
        }

        #endregion

        #region 曝光控制

        /// <summary>
        /// 开始采集
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        internal bool StartGrab(TorrefenCameraSdk.CallbackFunc callback)
        {
            //判断设备是否创建
            if (!_device.IsValid || !IsOpen()) return false;

            // The delegate is stored before the GCHandle is taken, so the handle wraps the same
            // object that is registered with the SDK.
            _callback = callback;

            //获取数据回调指针（释放上一次的）
            if (_selfHandle.IsAllocated) _selfHandle.Free();
            // Any previous handle is freed first so repeated StartGrab calls do not pile up
            // handles. The new handle's pointer goes to the SDK as user data, which a callback can
            // turn back into the delegate with GCHandle.FromIntPtr.
            _selfHandle = GCHandle.Alloc(_callback);

            // Returns the SDK's registration result. If registration fails, the handle stays
            // allocated until the next StartGrab or StopGrab.
            return TorrefenCameraSdk.TorrefenIr_SetCallBackFun(_device, _callback, GCHandle.ToIntPtr(_selfHandle));
        }

        /// <summary>
        /// 停止采集
        /// </summary>
        public void StopGrab()
        {
            //判断设备是否创建
            if (!_device.IsValid || !IsOpen()) return;

            // The callback is unregistered before the handle is freed, so the SDK is no longer
            // given the pointer to that handle once it is released.
            TorrefenCameraSdk.TorrefenIr_SetCallBackFun(_device, null, IntPtr.Zero);
            if (_selfHandle.IsAllocated) _selfHandle.Free();
        }

        #endregion

        #region 图像参数

        /// <summary>
        /// 是否已打开相机
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            // Asks the SDK on every call instead of caching the state. The other methods pair this
            // with _device.IsValid.
            return TorrefenCameraSdk.TorrefenIr_IsOpen(_device);
        }

        /// <summary>
        /// 获取图像数据
        /// </summary>
        /// <returns></returns>
        public bool GetImageBuffer(out int width, out int height, out ushort[] ushortBuffer)
        {
            // Outputs are reset first, so every false return leaves width 0, height 0 and a null
            // buffer.
            width = 0;
            height = 0;
            ushortBuffer = null;

            //判断设备是否创建
            if (!_device.IsValid || !IsOpen()) return false;

            // The array is read only when the SDK reports a new frame. Otherwise this returns
            // false without allocating.
            if (TorrefenCameraSdk.TorrefenIr_GetNewArray(_device))
            {
                var frameInfo = new TorrefenCameraSdk.FrameInfo();
                // The buffer is sized from the current digit-array dimensions, e.g. 640 x 512
                // gives 327680 elements. Math.Max turns a negative product into an empty buffer
                // instead of throwing.
                GetSize(out width, out height);
                ushortBuffer = new ushort[Math.Max(0, width * height)];
                var result = TorrefenCameraSdk.TorrefenIr_GetDigitArray(_device, ushortBuffer, ref frameInfo);
                // The returned width and height are replaced with the window size from the frame
                // header, which is what the SDK reports for the frame just copied.
                width = (int)frameInfo.win_wid;
                height = (int)frameInfo.win_hei;

                return result;
            }

            return false;
        }

        #endregion

        #region 相机参数

        /// <summary>
        /// 获取帧率
        /// </summary>
        /// <param name="frameRateMax"></param>
        /// <param name="frameRateMin"></param>
        /// <param name="frameRate"></param>
        /// <returns></returns>
        public bool GetAcquisitionFrameRate(out float frameRateMax, out float frameRateMin, out float frameRate)
        {
            frameRateMax = 0f;
            frameRateMin = 0f;
            frameRate = 0f;

            // Only the handle is checked here, not IsOpen as in the grab and image methods.
            if (!_device.IsValid) return false;

            var fr = new TorrefenCameraSdk.FltReg();
            if (!TorrefenCameraSdk.TorrefenIr_GetFrameFreq(_device, ref fr))
            {
                return false;
            }

            frameRateMax = fr.Max;
            frameRateMin = fr.Min;
            // The current rate is clamped into the reported range. For example, with Min 10 and
            // Max 100, a Value of 120 gives 100 and a Value of 5 gives 10.
            frameRate = Math.Min(Math.Max(fr.Min, fr.Value), fr.Max);

            return true;
        }

        /// <summary>
        /// 设置帧率
        /// </summary>
        /// <param name="frameRate"></param>
        /// <returns></returns>
        internal bool SetAcquisitionFrameRate(float frameRate)
        {
            if (!_device.IsValid) return false;

            // No range check happens here. Callers can read the limits first with
            // GetAcquisitionFrameRate.
            if (!TorrefenCameraSdk.TorrefenIr_SetFrameFreq(_device, frameRate))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取积分时间
        /// </summary>
        /// <param name="exposureTimeMax"></param>
        /// <param name="exposureTimeMin"></param>
        /// <param name="exposureTime"></param>
        /// <returns></returns>
        internal bool GetExposureTime(out float exposureTimeMax, out float exposureTimeMin, out float exposureTime)
        {
            exposureTime = 0f;
            exposureTimeMax = 0f;
            exposureTimeMin = 0f;

            if (!_device.IsValid) return false;

            // Exposure is read from an integer register, so the float outputs carry only whole
            // numbers.
            var expose = new TorrefenCameraSdk.IntReg();
            if (!TorrefenCameraSdk.TorrefenIr_GetExposureTime(_device, ref expose))
            {
                return false;
            }

            exposureTime = expose.Value;
            exposureTimeMin = expose.Min;
            exposureTimeMax = expose.Max;

            return true;
        }

        /// <summary>
        /// 设置积分时间
        /// </summary>
        /// <param name="exposureTime"></param>
        /// <returns></returns>
        internal bool SetExposureTime(float exposureTime)
        {
            // The cast truncates toward zero, e.g. 99.9 is sent as 99, which matches the integer
            // register read by GetExposureTime.
            if (!TorrefenCameraSdk.TorrefenIr_SetExposureTime(_device, (int)exposureTime))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取增益值
        /// </summary>
        /// <param name="gainMax"></param>
        /// <param name="gainMin"></param>
        /// <param name="gain"></param>
        /// <returns></returns>
        internal bool GetGain(out float gainMax, out float gainMin, out float gain)
        {
            gain = 0f;
            gainMax = 0f;
            gainMin = 0f;

            if (!_device.IsValid) return false;

            // The SDK fills up to eight 32-bit ints, and cmdLength gives the buffer size in bytes
            // (8 x 4 = 32). The other register reads below use the same pattern.
            int[] buffer = new int[8];
            var cmdLength = 32;
            if (!TorrefenCameraSdk.TorrefenIr_GetGain(_device, buffer, ref cmdLength))
            {
                return false;
            }

            // The first int is taken as the current gain. The limits are the smallest and largest
            // of all eight buffer entries, e.g. {4,1,2,4,0,0,0,0} gives min 0 and max 4.
            gain = buffer[0];
            gainMin = buffer.Min();
            gainMax = buffer.Max();

            return true;
        }

        /// <summary>
        /// 设置增益值
        /// </summary>
        /// <param name="gain"></param>
        /// <returns></returns>
        internal bool SetGain(float gain)
        {
            if (!_device.IsValid) return false;

            // The value is truncated to an int before it is sent, as with exposure time.
            return TorrefenCameraSdk.TorrefenIr_SetGain(_device, (int)gain);
        }

        /// <summary>
        /// 获取曝光(积分)模式
        /// </summary>
        /// <param name="exposureMode"></param>
        /// <param name="exposureModes"></param>
        /// <returns></returns>
        internal bool GetExposureMode(out EnumExposureMode exposureMode, out List<EnumExposureMode> exposureModes)
        {
            exposureMode = EnumExposureMode.Off;
            exposureModes = new List<EnumExposureMode>();

            if (!_device.IsValid) return false;

            int[] buffer = new int[8];
            var cmdLength = 32;
            // A reported length of zero counts as failure, as does a false return.
            if (!TorrefenCameraSdk.TorrefenIr_GetExposureMode(_device, buffer, ref cmdLength) || cmdLength == 0)
            {
                return false;
            }

            for (int i = 4; i < cmdLength / 4; i += 4)
            {
                exposureModes.Add(CastExposureMode(buffer[i]));
            }

            // The current mode comes from the first int of the buffer.
            exposureMode = CastExposureMode(buffer[0]);

            return true;
        }

        /// <summary>
        /// 曝光(积分)模式枚举转换
        /// </summary>
        /// <param name="exposureMode"></param>
        /// <returns></returns>
        private EnumExposureMode CastExposureMode(int exposureMode)
        {
            // Every code maps to Off, so Off is the only mode this class can report.
            return exposureMode switch
            {
                0 => EnumExposureMode.Off,
                _ => EnumExposureMode.Off
            };
        }

        /// <summary>
        /// 曝光(积分)模式枚举转换
        /// </summary>
        /// <param name="exposureMode"></param>
        /// <returns></returns>
        private int CastExposureMode(EnumExposureMode exposureMode)
        {
            // Inverse of the conversion above: every mode yields code 0.
            return exposureMode switch
            {
                EnumExposureMode.Off => 0,
                _ => 0,
            };
        }

        /// <summary>
        /// 设置曝光(积分)模式
        /// </summary>
        /// <param name="exposureMode"></param>
        /// <returns></returns>
        internal bool SetExposureMode(EnumExposureMode exposureMode)
        {
            if (!_device.IsValid) return false;

            // Nothing is sent to the camera. Off is accepted as success and any other mode returns
            // false.
            return exposureMode == EnumExposureMode.Off;
        }

        /// <summary>
        /// 获取翻转方向
        /// </summary>
        /// <param name="widthDirection"></param>
        /// <param name="heightDirection"></param>
        /// <returns></returns>
        internal bool GetFlipDir(out EnumDirection widthDirection, out EnumDirection heightDirection)
        {
            heightDirection = EnumDirection.Original;
            widthDirection = EnumDirection.Original;

            if (!_device.IsValid) return false;

            int[] buffer = new int[8];
            var cmdLength = 32;
            if (!TorrefenCameraSdk.TorrefenIr_GetFlipDir(_device, buffer, ref cmdLength))
            {
                return false;
            }

            // Flip codes: 1 reverses the height axis, 2 the width axis and 3 both. Unknown codes
            // fall back to no flip.
            switch (buffer[0])
            {
                case 0:
                    heightDirection = EnumDirection.Original;
                    widthDirection = EnumDirection.Original;
                    break;
                case 1:
                    heightDirection = EnumDirection.Reverse;
                    widthDirection = EnumDirection.Original;
                    break;
                case 2:
                    heightDirection = EnumDirection.Original;
                    widthDirection = EnumDirection.Reverse;
                    break;
                case 3:
                    heightDirection = EnumDirection.Reverse;
                    widthDirection = EnumDirection.Reverse;
                    break;
                default:
                    heightDirection = EnumDirection.Original;
                    widthDirection = EnumDirection.Original;
                    break;
            }

            return true;
        }

        /// <summary>
        /// 设置方向
        /// </summary>
        /// <param name="bandDirection"></param>
        /// <returns></returns>
        internal bool SetBandDirection(EnumDirection bandDirection)
        {
            if (!_device.IsValid) return false;

            // The current flip is read first, so only the height axis changes and the width flip
            // is kept. If that read fails, both axes start as Original.
            GetFlipDir(out EnumDirection widthDirection, out EnumDirection heightDirection);
            heightDirection = bandDirection;

            // Re-encodes the two axes as 0 to 3. For example, height Reverse with width Original
            // gives 1, and both Reverse gives 3.
            var flipDir = (heightDirection == EnumDirection.Reverse && widthDirection == EnumDirection.Reverse) ?
                         3 : widthDirection == EnumDirection.Reverse ?
                         2 : heightDirection == EnumDirection.Reverse ?
                         1 : 0;

            return TorrefenCameraSdk.TorrefenIr_SetFlipDir(_device, flipDir);
        }

        /// <summary>
        /// 设置方向
        /// </summary>
        /// <param name="sampleDirection"></param>
        /// <returns></returns>
        internal bool SetSampleDirection(EnumDirection sampleDirection)
        {
            if (!_device.IsValid) return false;

            // Same read-modify-write as SetBandDirection, but here the width axis is replaced and
            // the height flip is kept.
            GetFlipDir(out EnumDirection widthDirection, out EnumDirection heightDirection);
            widthDirection = sampleDirection;

            var flipDir = (heightDirection == EnumDirection.Reverse && widthDirection == EnumDirection.Reverse) ?
                         3 : widthDirection == EnumDirection.Reverse ?
                         2 : heightDirection == EnumDirection.Reverse ?
                         1 : 0;

            return TorrefenCameraSdk.TorrefenIr_SetFlipDir(_device, flipDir);
        }

        /// <summary>
        /// 获取像素位深
        /// </summary>
        /// <param name="pixelFormat"></param>
        /// <param name="pixelFormats"></param>
        /// <returns></returns>
        internal bool GetPixelFormat(out EnumPixelFormat pixelFormat,
            out List<EnumPixelFormat> pixelFormats)
        {
            pixelFormat = EnumPixelFormat.Mono8;
            pixelFormats = new List<EnumPixelFormat>();

            if (!_device.IsValid) return false;

            int[] buffer = new int[8];
            var cmdLength = 32;
            if (!TorrefenCameraSdk.TorrefenIr_GetPixelFormat(_device, buffer, ref cmdLength))
            {
                return false;
            }

            // The first int is the current format. The following ints up to cmdLength/4 are listed
            // as available formats, e.g. cmdLength 12 adds entries 1 and 2.
            pixelFormat = CastPixelFormat(buffer[0]);

            for (int i = 1; i < cmdLength / 4; i++)
            {
                pixelFormats.Add(CastPixelFormat(buffer[i]));
            }

            return true;
        }

        /// <summary>
        /// 设置像素位深
        /// </summary>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        internal bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            if (!_device.IsValid) return false;

            var code = CastPixelFormat(pixelFormat);

            return TorrefenCameraSdk.TorrefenIr_SetPixelFormat(_device, code);
        }

        /// <summary>
        /// 像素模式枚举转换
        /// </summary>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        private EnumPixelFormat CastPixelFormat(int pixelFormat)
        {
            // Code 0 is Mono16 and any other code is Mono8.
            return pixelFormat switch
            {
                0 => EnumPixelFormat.Mono16,
                _ => EnumPixelFormat.Mono8
            };
        }

        /// <summary>
        /// 像素模式枚举转换
        /// </summary>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        private int CastPixelFormat(EnumPixelFormat pixelFormat)
        {
            // Mono8 is sent as 1 and any other format as 0, the code the read side treats as
            // Mono16.
            return pixelFormat switch
            {
                EnumPixelFormat.Mono8 => 1,
                _ => 0,
            };
        }

        #endregion

        #region 触发模式

        /// <summary>
        /// 获取触发状态
        /// </summary>
        /// <param name="triggerMode"></param>
        /// <param name="triggerModes"></param>
        /// <returns></returns>
        internal bool GetTriggerMode(out EnumTriggerMode triggerMode, out List<EnumTriggerMode> triggerModes)
        {
            triggerMode = EnumTriggerMode.Off;
            // The available list is fixed, not read from the camera, and is returned even when the
            // handle is invalid.
            triggerModes = new List<EnumTriggerMode>
            {
                EnumTriggerMode.Off,
                EnumTriggerMode.Line1,
                EnumTriggerMode.Software
            };

            if (!_device.IsValid) return false;

            int[] buffer = new int[8];
            var cmdLength = 32;
            var result = TorrefenCameraSdk.TorrefenIr_GetTriggerMode(_device, buffer, ref cmdLength);
            // Mode 0 means free-running. Any other value means triggered, and the source register
            // then chooses the hardware line (0) or software (anything else).
            if (buffer[0] == 0)
            {
                triggerMode = EnumTriggerMode.Off;
            }
            else
            {
                int[] sourceBuffer = new int[8];
                // cmdLength is reused as left by the first call. Because of the short-circuit, the
                // source read is skipped when the mode read failed, and the zeroed sourceBuffer
                // then maps to Line1.
                result = result && TorrefenCameraSdk.TorrefenIr_GetTriggerSource(_device, sourceBuffer, ref cmdLength);
                triggerMode = sourceBuffer[0] == 0 ? EnumTriggerMode.Line1 : EnumTriggerMode.Software;
            }

            return result;
        }

        /// <summary>
        /// 设置触发模式
        /// </summary>
        /// <param name="triggerMode"></param>
        /// <returns></returns>
        internal bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            if (!_device.IsValid) return false;

            var result = false;

            // Triggered modes write 1 to the mode register and then set the source. The source
            // write is skipped if the mode write fails, and any other enum value leaves the result
            // false.
            if (triggerMode == EnumTriggerMode.Off)
            {
                result = TorrefenCameraSdk.TorrefenIr_SetTriggerMode(_device, 0);
            }
            else if (triggerMode == EnumTriggerMode.Line1)
            {
                result = TorrefenCameraSdk.TorrefenIr_SetTriggerMode(_device, 1);
                result = result && TorrefenCameraSdk.TorrefenIr_SetTriggerSource(_device, 0);
            }
            else if (triggerMode == EnumTriggerMode.Software)
            {
                result = TorrefenCameraSdk.TorrefenIr_SetTriggerMode(_device, 1);
                result = result && TorrefenCameraSdk.TorrefenIr_SetTriggerSource(_device, 1);
            }

            return result;
        }

        /// <summary>
        /// Sends one software trigger through the SDK.
        /// </summary>
        internal bool SoftwareTrigger()
        {
            if (!_device.IsValid) return false;

            return TorrefenCameraSdk.TorrefenIr_SetSoftTrigger(_device);
        }

        #endregion

        #region ROI

        /// <summary>
        /// 获取Roi区域开启对象
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        internal bool GetRoiModes(out bool enable)
        {
            // ROI window mode counts as enabled only when the first int equals 1.
            int[] buffer = new int[8];
            var cmdLength = 32;
            var result = TorrefenCameraSdk.TorrefenIr_GetWinMode(_device, buffer, ref cmdLength);
            enable = buffer[0] == 1;

            return result;
        }

        /// <summary>
        /// 设置Roi区域开启对象
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        internal bool SetRoiModes(bool enable)
        {
            // Encodes the flag as 1 or 0 for the window-mode register.
            return TorrefenCameraSdk.TorrefenIr_SetWinMode(_device, (uint)(enable ? 1 : 0));
        }

        /// <summary>
        /// 获取Roi区域
        /// </summary>
        /// <param name="count"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        internal bool GetRoi(out int count, out int x, out int y, out int width, out int height)
        {
            // Room for eight ROI records of 12 bytes each (a uint index plus four ushorts), hence
            // 96 bytes. The returned byte length divided by 12 gives the number filled, e.g. 24
            // bytes gives 2.
            TorrefenCameraSdk.Roi[] buffer = new TorrefenCameraSdk.Roi[8];
            var cmdLength = 96;
            var result = TorrefenCameraSdk.TorrefenIr_GetRoi(_device, buffer, ref cmdLength);
            count = cmdLength / 12;

            // Only the first ROI is reported. When there is none, all coordinates come back as 0
            // and the SDK result is still returned.
            if (count > 0)
            {
                x = buffer[0].x;
                y = buffer[0].y;
                width = buffer[0].w;
                height = buffer[0].h;
                return result;
            }

            x = 0;
            y = 0;
            width = 0;
            height = 0;

            return result;
        }

        /// <summary>
        /// 设置Roi区域
        /// </summary>
        /// <param name="index"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        internal bool SetRoi(int index, int x, int y, int width, int height)
        {
            // Coordinates are narrowed to ushort, so values outside 0 to 65535 wrap around.
            var roi = new TorrefenCameraSdk.Roi
            {
                idx = (uint)index,
                x = (ushort)x,
                y = (ushort)y,
                w = (ushort)width,
                h = (ushort)height,
            };

            return TorrefenCameraSdk.TorrefenIr_SetRoi(_device, roi);
        }

        /// <summary>
        /// 获取界面可视区域
        /// </summary>
        /// <param name="widthMax"></param>
        /// <param name="heightMax"></param>
        /// <returns></returns>
        internal bool GetSize(out int widthMax, out int heightMax)
        {
            int width = 0;
            int height = 0;
            // Both sizes start at 0, so a call that does not write them yields a 0 x 0 size.
            var result = TorrefenCameraSdk.TorrefenIr_GetDigitArrayPara(_device, ref width, ref height);

            widthMax = width;
            heightMax = height;

            return result;
        }

        /// <summary>
        /// 获取Band通道Roi区域
        /// </summary>
        /// <param name="y"></param>
        /// <param name="height"></param>
        /// <param name="heightMax"></param>
        /// <returns></returns>
        internal bool GetBandROI(out int y, out int height, out int heightMax)
        {
            // heightMax starts as the full array height and is narrowed to the band's row count
            // when the camera info defines band 1.
            GetSize(out int widthMax, out heightMax);

            var result = GetRoiModes(out bool enable);
            if (enable)
            {
                // Converts the sensor ROI to band-relative rows. For example, band start 100, band
                // rows 200, ROI y 150 and height 300 give y 50, height 200 and heightMax 200.
                result = GetRoi(out int count, out _, out y, out _, out height);
                // A null _inf makes this lifted comparison false, so the raw sensor values are
                // returned unchanged.
                if (_inf?.ToCameraWaveLengthByBandNumber(1) > 0)
                {
                    y -= _inf.ToCameraWaveLengthByBandStart(1);
                    height = Math.Min(height, _inf.ToCameraWaveLengthByBandNumber(1));
                    heightMax = _inf.ToCameraWaveLengthByBandNumber(1);
                }
            }
            else
            {
                // With window mode off, the whole array height counts as the band.
                y = 0;
                height = heightMax;
            }

            return result;
        }

        /// <summary>
        /// 设置Band通道Roi区域
        /// </summary>
        /// <param name="y"></param>
        /// <param name="height"></param>
        internal bool SetBandROI(int y, int height)
        {
            GetSize(out int widthMax, out int heightMax);

            //为0时直接设置最大值
            height = height == 0 ? heightMax : height;

            if (_inf?.ToCameraWaveLengthByBandNumber(1) > 0)
            {
                // Inverse of GetBandROI: the band-relative y is shifted to sensor rows and the
                // height is capped at the band size, e.g. y 50 with band start 100 is written as
                // 150.
                y += _inf.ToCameraWaveLengthByBandStart(1);
                height = Math.Min(height, _inf.ToCameraWaveLengthByBandNumber(1));
            }

            // Window mode is enabled only when the height differs from the full array height. The
            // ROI itself is written in both cases, at x 0 with the full width.
            var enable = height != heightMax ? true : false;
            // SetRoi runs only if the window-mode write succeeded.
            return SetRoiModes(enable) && SetRoi(0, 0, y, widthMax, height);
        }

        #endregion

        #region 寄存器操作

        public bool WriteMemoryByCameraInfo(StructCameraInfo deviceInfo)
        {
            // The camera info is serialised and written at user-memory offset 0. The wavelength
            // block is stored directly after it.
            var bytes = deviceInfo.ToBytes();
            bool result;
            unsafe
            {
                fixed (byte* ptr = bytes)
                {
                    result = TorrefenCameraSdk.TorrefenIr_WriteUserMem(_device, 0, (uint)bytes.Length, bytes);
                }
            }
            return result;
        }

        internal StructCameraInfo ReadMemoryByDeviceInfo()
        {
            // The buffer length equals the marshalled struct size, so exactly one StructCameraInfo
            // is read. A failed read returns the default struct.
            byte[] bytes = new byte[Marshal.SizeOf(default(StructCameraInfo))];
            unsafe
            {
                fixed (byte* ptr = bytes)
                {
                    if (TorrefenCameraSdk.TorrefenIr_ReadUserMem(_device, 0, (uint)bytes.Length, bytes))
                    {
                        return bytes.ToStruct<StructCameraInfo>();
                    }
                }
            }

            return default;
        }

        public bool WriteMemoryByWaveLength(StructCameraWaveLength waveLength)
        {
            // The offset is the marshalled size of StructCameraInfo, so the wavelength data starts
            // right where the camera-info block ends and the two do not overlap.
            uint start = (uint)Marshal.SizeOf(default(StructCameraInfo));
            var bytes = waveLength.ToBytes();
            bool result;
            unsafe
            {
                fixed (byte* ptr = bytes)
                {
                    result = TorrefenCameraSdk.TorrefenIr_WriteUserMem(_device, start, (uint)bytes.Length, bytes);
                }
            }

            return result;
        }

        public StructCameraWaveLength ReadMemoryByWaveLength()
        {
            // Uses the same offset as WriteMemoryByWaveLength so that it reads back what was
            // written there. A failed read returns the default struct.
            uint start = (uint)Marshal.SizeOf(default(StructCameraInfo));

            byte[] bytes = new byte[Marshal.SizeOf(default(StructCameraWaveLength))];
            unsafe
            {
                fixed (byte* ptr = bytes)
                {
                    if (TorrefenCameraSdk.TorrefenIr_ReadUserMem(_device, start, (uint)bytes.Length, bytes))
                    {
                        return bytes.ToStruct<StructCameraWaveLength>();
                    }
                }
            }

            return default;
        }

        #endregion
    }
}
