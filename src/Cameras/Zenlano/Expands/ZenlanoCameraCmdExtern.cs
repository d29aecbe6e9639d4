/*
 * Wraps ZenlanoCamSdk native calls behind methods that mostly return true only when the SDK
 * returns 0. EnumDevices caches a driver list that OpenDevice can index into; OpenDevice stores
 * the native handle that every device call needs, and CloseDevice clears it. Two binning factors,
 * refreshed by the binning getters and setters, convert ROI values: callers see device values
 * divided by the factor, and values they send are multiplied by it. Binning should therefore be
 * read or set before ROI and size calls so the factors match the device.
 */
using Cameras;
using Cameras.Zenlano.Entitys;
using Cameras.Tools;
using System;
using System.Collections.Generic;

namespace Cameras.Zenlano.Expands
{
    public class ZenlanoCameraCmdExtern
    {
        /// <summary>
        /// Camera description given at construction; OpenDevice takes a driver id from it, and
        /// GetHeightMax asks it for a wavelength band window.
        /// </summary>
        private readonly ICameraInfo _inf;
        /// <summary>
        /// Native handle from OpenDevice; IntPtr.Zero means no open device, and HasDevice gates
        /// every device call on it.
        /// </summary>
        private IntPtr _handle = IntPtr.Zero;
        /// <summary>
        /// Driver snapshot from the last EnumDevices; emptied when enumeration fails, so OpenDevice
        /// re-enumerates when it is empty.
        /// </summary>
        private ZenlanoCamDriver[] _drivers = new ZenlanoCamDriver[0];
        /// <summary>
        /// Horizontal binning factor, starting at 1; changed only by GetSampleBinning and
        /// SetSampleBinning, so it reflects the last value read or set here.
        /// </summary>
        private int SampleBinning = 1;
        /// <summary>
        /// Vertical counterpart of SampleBinning, changed only by GetBandBinning and
        /// SetBandBinning.
        /// </summary>
        private int BandBinning = 1;

        public ZenlanoCameraCmdExtern(ICameraInfo inf)
        {
            _inf = inf;
        }

        /// <summary>
        /// Enumerates into a buffer sized to the SDK's maximum device count, caches the reported
        /// entries in _drivers and returns one device record per entry in the same order, so an
        /// array index is valid for OpenDevice.
        /// </summary>
        public ZenlanoCam_Device[] EnumDevices()
        {
            var drivers = new ZenlanoCamDriver[ZenlanoCamSdk.TANHOCAM_MAX_DEVICES];
            int count;
            if (ZenlanoCamSdk.ZenlanoCam_EnumCameras(drivers, drivers.Length, out count) != 0)
            {
                _drivers = new ZenlanoCamDriver[0];
                return new ZenlanoCam_Device[0];
            }

            // Clamps the reported count into 0..buffer length so Array.Copy cannot go out of
            // range; a reported -1 becomes 0 and anything above capacity becomes the capacity.
            count = Math.Max(0, Math.Min(count, drivers.Length));
            _drivers = new ZenlanoCamDriver[count];
            Array.Copy(drivers, _drivers, count);
            var devices = new ZenlanoCam_Device[count];
            for (var i = 0; i < count; i++)
            {
                devices[i] = new ZenlanoCam_Device
                {
                    driverName = _drivers[i].DriverName,
                    driverId = _drivers[i].DriverId,
                    driverType = ToDriverType(_drivers[i].InterfaceType)
                };
            }
            return devices;
        }

        /// <summary>
        /// Returns true at once if a handle is already open, even for a different index. Otherwise
        /// a ZenlanoCameraInfo with a non-empty driverId wins; failing that, the cached list is
        /// enumerated if empty and indexed, and an out-of-range index returns false without
        /// opening.
        /// </summary>
        public bool OpenDevice(int index)
        {
            try
            {
                if (_handle != IntPtr.Zero)
                {
                    return true;
                }

                string driverId = null;
                if (_inf is ZenlanoCameraInfo info && !string.IsNullOrEmpty(info.Device.driverId))
                {
                    driverId = info.Device.driverId;
                }
                else
                {
                    if (_drivers.Length == 0)
                    {
                        EnumDevices();
                    }

                    if (index < 0 || index >= _drivers.Length)
                    {
                        return false;
                    }

                    driverId = _drivers[index].DriverId;
                }

                // The SDK writes the handle into _handle; success only when it returns 0.
                return ZenlanoCamSdk.ZenlanoCam_Open(driverId, out _handle) == 0;
            }
            catch (Exception)
            {
                _handle = IntPtr.Zero;
                return false;
            }
        }

        /// <summary>
        /// Clears _handle before calling close, so even if close fails or throws, later calls no
        /// longer use the old handle. With nothing open it returns true.
        /// </summary>
        public bool CloseDevice()
        {
            try
            {
                if (_handle == IntPtr.Zero)
                {
                    return true;
                }

                var handle = _handle;
                _handle = IntPtr.Zero;
                return ZenlanoCamSdk.ZenlanoCam_Close(handle) == 0;
            }
            catch
            {
                _handle = IntPtr.Zero;
                return false;
            }
        }

        /// <summary>
        /// False without a device; otherwise the result of the native start call.
        /// </summary>
        public bool StartDevice()
        {
            return HasDevice() && ZenlanoCamSdk.ZenlanoCam_DriverStart(_handle) == 0;
        }

        public bool StopDevice()
        {
            return HasDevice() && ZenlanoCamSdk.ZenlanoCam_DriverStop(_handle) == 0;
        }

        /// <summary>
        /// Maps the SDK speed code: 2 gives USB2, 1 and 3 give USB3, and any other code, a missing
        /// device or a failed query also give USB2, so failure cannot be told apart from USB2.
        /// </summary>
        public EnumConnectionMethod GetUsbConnectionMethod()
        {
            int speed;
            if (!HasDevice() || ZenlanoCamSdk.ZenlanoCam_ReturnUSBType(_handle, out speed) != 0)
            {
                return EnumConnectionMethod.USB2;
            }

            switch (speed)
            {
                case 2:
                    return EnumConnectionMethod.USB2;
                case 3:
                    return EnumConnectionMethod.USB3;
                case 1:
                    return EnumConnectionMethod.USB3;
                default:
                    return EnumConnectionMethod.USB2;
            }
        }

        /// <summary>
        /// Waits for one frame with a timeout argument of 100 and returns its pointer; no device,
        /// timeout or error all yield IntPtr.Zero, which callers must check.
        /// </summary>
        public IntPtr GetImageData()
        {
            IntPtr frame;
            if (!HasDevice() || ZenlanoCamSdk.ZenlanoCam_WaitForFrame(_handle, out frame, 100) != 0)
            {
                return IntPtr.Zero;
            }

            return frame;
        }

        /// <summary>
        /// Width is the current horizontal ROI size, already divided by SampleBinning.
        /// </summary>
        public bool GetWidth(out int width)
        {
            int left;
            return GetHRoi(out left, out width);
        }

        /// <summary>
        /// Height is the current vertical ROI size, already divided by BandBinning.
        /// </summary>
        public bool GetHeight(out int height)
        {
            int top;
            return GetVRoi(out top, out height);
        }

        /// <summary>
        /// Minimum 4, step 2 and start 0 are fixed; the maximum is the model's MaxWidth over
        /// SampleBinning, e.g. 2048 at binning 2 gives 1024, and 0 when the model cannot be read.
        /// </summary>
        public bool GetWidthMax(out int x, out int widthMax, out int widthMin, out int widthInc)
        {
            x = 0;
            widthMin = 4;
            widthInc = 2;

            ZenlanoCameraModel model;
            var success = TryGetCameraModel(out model);
            widthMax = success ? (int)model.MaxWidth / SampleBinning : 0;
            return success;
        }

        /// <summary>
        /// If the camera info maps a positive band count at binning 1, the start and maximum come
        /// from its band window at the current BandBinning instead of the sensor model. A null _inf
        /// makes the comparison false and falls back to MaxHeight over BandBinning.
        /// </summary>
        public bool GetHeightMax(out int y, out int heightMax, out int heightMin, out int heightInc)
        {
            y = 0;
            heightMin = 4;
            heightInc = 2;

            if (_inf?.ToCameraWaveLengthByBandNumber(1) > 0)
            {
                y = _inf.ToCameraWaveLengthByBandStart(BandBinning);
                heightMax = _inf.ToCameraWaveLengthByBandNumber(BandBinning);
                return true;
            }

            ZenlanoCameraModel model;
            var success = TryGetCameraModel(out model);
            heightMax = success ? (int)model.MaxHeight / BandBinning : 0;
            return success;
        }

        /// <summary>
        /// Zeroed first so a missing device yields 0 fps with false.
        /// </summary>
        public bool GetFps(out float fps)
        {
            fps = 0f;
            return HasDevice() && ZenlanoCamSdk.ZenlanoCam_ReturnFps(_handle, out fps) == 0;
        }

        public bool SetFps(float fps)
        {
            return HasDevice() && ZenlanoCamSdk.ZenlanoCam_SendFps(_handle, fps) == 0;
        }

        /// <summary>
        /// Needs exposure, minimum fps and maximum fps all read successfully; the maximum is then
        /// capped at 1000000 over the exposure, e.g. exposure 5000 caps it at 200, while a
        /// non-positive exposure leaves the device maximum unchanged.
        /// </summary>
        public bool GetFpsRange(out float max, out float min)
        {
            min = 0f;
            max = 0f;

            float exposure;
            if (!HasDevice()
                || ZenlanoCamSdk.ZenlanoCam_ReturnExposureInf(_handle, out exposure) != 0
                || ZenlanoCamSdk.ZenlanoCam_ReturnMinFps(_handle, out min) != 0
                || ZenlanoCamSdk.ZenlanoCam_ReturnMaxFps(_handle, out max) != 0)
            {
                return false;
            }

            if (exposure > 0)
            {
                max = Math.Min(1000000f / exposure, max);
            }

            return true;
        }

        /// <summary>
        /// Formats the serial as uppercase hex, e.g. 41394 gives "A1B2". The string is produced
        /// even on failure, and a raw value of 0, which is also what failure leaves, yields an
        /// empty string after the trim.
        /// </summary>
        public bool GetCamSN(out string sn)
        {
            var rawSn = 0u;
            var success = HasDevice() && ZenlanoCamSdk.ZenlanoCam_GetCamSN(_handle, out rawSn) == 0;
            sn = rawSn.ToString("X").TrimStart('0');
            return success;
        }

        public bool GetExposureTime(out float exposureTime)
        {
            exposureTime = 0f;
            return HasDevice() && ZenlanoCamSdk.ZenlanoCam_ReturnExposureInf(_handle, out exposureTime) == 0;
        }

        /// <summary>
        /// Reads current fps and derives the rate the exposure allows as 1000000 over it; if that
        /// is below the current fps, fps is lowered first, e.g. fps 100 with exposure 20000 sends
        /// fps 50, then the exposure. A failed fps read or send stops before the exposure is sent;
        /// exposure 0 gives infinity, which never lowers fps.
        /// </summary>
        public bool SetExposureTime(float exposureTime)
        {
            var fps = 0f;
            var ret = HasDevice() && ZenlanoCamSdk.ZenlanoCam_ReturnFps(_handle, out fps) == 0;
            var requestedFps = 1000000f / exposureTime;
            if (requestedFps < fps)
            {
                ret = ret && ZenlanoCamSdk.ZenlanoCam_SendFps(_handle, requestedFps) == 0;
            }

            return ret && ZenlanoCamSdk.ZenlanoCam_SendExposure(_handle, exposureTime) == 0;
        }

        /// <summary>
        /// Both bounds must read successfully, maximum first; a failed maximum read leaves the
        /// minimum at 0.
        /// </summary>
        public bool GetExposureTimeRange(out float max, out float min)
        {
            max = 0f;
            min = 0f;

            return HasDevice()
                && ZenlanoCamSdk.ZenlanoCam_ReturnMaxExposureInf(_handle, out max) == 0
                && ZenlanoCamSdk.ZenlanoCam_ReturnMinExposureInf(_handle, out min) == 0;
        }

        /// <summary>
        /// Returns a one-entry list for the model's pixel depth (8, 12, 14 or 16 bits); any other
        /// depth, or an unreadable model, returns false with an empty list.
        /// </summary>
        public bool GetPixelFormats(out List<EnumPixelFormat> pixelFormats)
        {
            pixelFormats = new List<EnumPixelFormat>();
            int bitsPerPixel;
            if (!TryGetPixelDepth(out bitsPerPixel))
            {
                return false;
            }

            switch (bitsPerPixel)
            {
                case 8:
                    pixelFormats.Add(EnumPixelFormat.Mono8);
                    break;
                case 12:
                    pixelFormats.Add(EnumPixelFormat.Mono12);
                    break;
                case 14:
                    pixelFormats.Add(EnumPixelFormat.Mono14);
                    break;
                case 16:
                    pixelFormats.Add(EnumPixelFormat.Mono16);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike GetPixelFormats, an unrecognised depth throws NotSupportedException; only an
        /// unreadable model returns false with None.
        /// </summary>
        public bool GetPixelFormat(out EnumPixelFormat pixelFormat)
        {
            int bitsPerPixel;
            if (!TryGetPixelDepth(out bitsPerPixel))
            {
                pixelFormat = EnumPixelFormat.None;
                return false;
            }

            switch (bitsPerPixel)
            {
                case 8:
                    pixelFormat = EnumPixelFormat.Mono8;
                    break;
                case 12:
                    pixelFormat = EnumPixelFormat.Mono12;
                    break;
                case 14:
                    pixelFormat = EnumPixelFormat.Mono14;
                    break;
                case 16:
                    pixelFormat = EnumPixelFormat.Mono16;
                    break;
                default:
                    throw new NotSupportedException("PixelFormat error");
            }

            return true;
        }

        /// <summary>
        /// Gain stays 0 unless the device read succeeds; the unsigned value is then cast to int.
        /// </summary>
        public bool GetGain(out int gain)
        {
            gain = 0;
            var rawGain = 0u;
            var success = HasDevice() && ZenlanoCamSdk.ZenlanoCam_ReturnGainInf(_handle, out rawGain) == 0;
            if (!success)
            {
                return false;
            }

            gain = (int)rawGain;
            return true;
        }

        public bool SetGain(int gain)
        {
            // Negative gain is rejected before the uint cast and before any native call.
            return gain >= 0 && HasDevice() && ZenlanoCamSdk.ZenlanoCam_SendGain(_handle, (uint)gain) == 0;
        }

        /// <summary>
        /// Both outputs stay 0 unless both the maximum and the minimum reads succeed.
        /// </summary>
        public bool GetGainRange(out int max, out int min)
        {
            max = 0;
            min = 0;

            var rawMax = 0u;
            var rawMin = 0u;
            var success = HasDevice() && ZenlanoCamSdk.ZenlanoCam_ReturnMaxGainInf(_handle, out rawMax) == 0;
            if (!success)
            {
                return false;
            }

            success = ZenlanoCamSdk.ZenlanoCam_ReturnMinGainInf(_handle, out rawMin) == 0;
            if (!success)
            {
                return false;
            }

            max = (int)rawMax;
            min = (int)rawMin;
            return true;
        }

        /// <summary>
        /// Divides device offsets and sizes by the cached binning, truncating, e.g. hSize 1024 at
        /// SampleBinning 2 gives width 512. Outputs are filled even on failure, then from zeros.
        /// </summary>
        public bool GetRoi(out int left, out int top, out int width, out int height)
        {
            uint hOffset = 0u;
            uint vOffset = 0u;
            uint hSize = 0u;
            uint vSize = 0u;
            var success = HasDevice()
                && ZenlanoCamSdk.ZenlanoCam_ReturnRoiInf(_handle, out hOffset, out vOffset, out hSize, out vSize) == 0;

            left = (int)hOffset / SampleBinning;
            top = (int)vOffset / BandBinning;
            width = (int)hSize / SampleBinning;
            height = (int)vSize / BandBinning;
            return success;
        }

        /// <summary>
        /// Multiplies caller values by the cached binning before sending, e.g. width 512 at
        /// SampleBinning 2 sends 1024.
        /// </summary>
        public bool SetRoi(int left, int top, int width, int height)
        {
            var hOffset = (uint)(left * SampleBinning);
            var vOffset = (uint)(top * BandBinning);
            var hSize = (uint)(width * SampleBinning);
            var vSize = (uint)(height * BandBinning);
            return HasDevice() && ZenlanoCamSdk.ZenlanoCam_SendRoi(_handle, hOffset, vOffset, hSize, vSize) == 0;
        }

        /// <summary>
        /// Reads the full ROI and keeps only the vertical part.
        /// </summary>
        public bool GetVRoi(out int top, out int height)
        {
            uint hOffset = 0u;
            uint vOffset = 0u;
            uint hSize = 0u;
            uint vSize = 0u;
            var success = HasDevice()
                && ZenlanoCamSdk.ZenlanoCam_ReturnRoiInf(_handle, out hOffset, out vOffset, out hSize, out vSize) == 0;

            top = (int)(vOffset / BandBinning);
            height = (int)(vSize / BandBinning);
            return success;
        }

        /// <summary>
        /// Sends only the horizontal offset and size, scaled by SampleBinning.
        /// </summary>
        public bool SetHRoi(int left, int width)
        {
            var hOffset = (uint)(left * SampleBinning);
            var hSize = (uint)(width * SampleBinning);
            return HasDevice() && ZenlanoCamSdk.ZenlanoCam_SendHRoi(_handle, hOffset, hSize) == 0;
        }

        /// <summary>
        /// Reads the full ROI and keeps only the horizontal part.
        /// </summary>
        public bool GetHRoi(out int left, out int width)
        {
            uint hOffset = 0u;
            uint vOffset = 0u;
            uint hSize = 0u;
            uint vSize = 0u;
            var success = HasDevice()
                && ZenlanoCamSdk.ZenlanoCam_ReturnRoiInf(_handle, out hOffset, out vOffset, out hSize, out vSize) == 0;

            left = (int)(hOffset / SampleBinning);
            width = (int)(hSize / SampleBinning);
            return success;
        }

        /// <summary>
        /// Sets one of the per-index vertical ROIs in device units; index 0 is always sent enabled
        /// whatever enable says, and indices outside 0..7 return false.
        /// </summary>
        public bool SetRoi(int index, bool enable, int top, int height)
        {
            var vOffset = (uint)(top * BandBinning);
            var vSize = (uint)(height * BandBinning);
            return SendFidRoi(index, enable || index == 0, vOffset, vSize);
        }

        /// <summary>
        /// Fixed at 8, matching the eight indices SendFidRoi and ReturnFidRoi dispatch; the device
        /// is not queried and the call always succeeds.
        /// </summary>
        public bool GetRoiNum(out int num)
        {
            num = 8;
            return true;
        }

        /// <summary>
        /// Scales the indexed ROI by BandBinning; any nonzero raw flag means enabled. Because
        /// ReturnFidRoi zeroes its outputs first, a bad index or failure gives false, top 0 and
        /// height 0.
        /// </summary>
        public bool GetRoi(int index, out bool enable, out int top, out int height)
        {
            enable = false;
            uint rawEnable;
            uint vOffset;
            uint vSize;
            var success = ReturnFidRoi(index, out rawEnable, out vOffset, out vSize);
            enable = rawEnable != 0u;
            top = (int)(vOffset / BandBinning);
            height = (int)(vSize / BandBinning);
            return success;
        }

        /// <summary>
        /// True only when the read succeeds and the reported mode is nonzero.
        /// </summary>
        public bool GetIsMulRoiMode()
        {
            uint bandMode;
            return HasDevice()
                && ZenlanoCamSdk.ZenlanoCam_ReturnFidRoiInf(_handle, out bandMode) == 0
                && bandMode != 0u;
        }

        /// <summary>
        /// Enable is false whenever the read fails, so check the return value to tell off from
        /// failure.
        /// </summary>
        public bool GetTriggerEnable(out bool enable)
        {
            uint mode = 0u;
            var success = HasDevice() && ZenlanoCamSdk.ZenlanoCam_ReturnTriggerModeInf(_handle, out mode) == 0;
            enable = success && mode != 0u;
            return success;
        }

        /// <summary>
        /// Only rising edge is offered, with no device query.
        /// </summary>
        public void GetTriggerActivations(out List<EnumTriggerActivation> activations)
        {
            activations = new List<EnumTriggerActivation> { EnumTriggerActivation.RisingEdge };
        }

        public void GetTriggerActivation(out EnumTriggerActivation activation)
        {
            activation = EnumTriggerActivation.RisingEdge;
        }

        /// <summary>
        /// Sends nothing to the device; reports true only for RisingEdge.
        /// </summary>
        public bool SetTriggerActivation(EnumTriggerActivation activation)
        {
            return activation == EnumTriggerActivation.RisingEdge;
        }

        /// <summary>
        /// true selects the SDK output trigger mode constant and false the free-run constant.
        /// </summary>
        public bool SetTriggerEnable(bool enable)
        {
            var mode = enable ? ZenlanoCamSdk.ZENLANO_OUTPUT_TRG_MODE : ZenlanoCamSdk.ZENLANO_FREERUN_TRG_MODE;
            return HasDevice() && ZenlanoCamSdk.ZenlanoCam_SendTriggerMode(_handle, mode) == 0;
        }

        /// <summary>
        /// The list is fixed at 1, 2 and 4 regardless of the device; the return value only reports
        /// whether a device is open.
        /// </summary>
        public bool GetBandBinnings(out List<EnumBinning> binnings)
        {
            binnings = SupportedBinnings();
            return HasDevice();
        }

        /// <summary>
        /// Also refreshes the BandBinning cache. Raw values other than 1, 2 or 4, including the 0
        /// left by a failed read, map to Binning1 and a factor of 1.
        /// </summary>
        public bool GetBandBinning(out EnumBinning binning)
        {
            uint rawBinning = 0u;
            var success = HasDevice() && ZenlanoCamSdk.ZenlanoCam_ReturnBinningVSizeInf(_handle, out rawBinning) == 0;
            switch (rawBinning)
            {
                case 1:
                    binning = EnumBinning.Binning1;
                    BandBinning = 1;
                    break;
                case 2:
                    binning = EnumBinning.Binning2;
                    BandBinning = 2;
                    break;
                case 4:
                    binning = EnumBinning.Binning4;
                    BandBinning = 4;
                    break;
                default:
                    binning = EnumBinning.Binning1;
                    BandBinning = 1;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Same fixed list as the band binnings; the return value only reports whether a device is
        /// open.
        /// </summary>
        public bool GetSampleBinnings(out List<EnumBinning> binnings)
        {
            binnings = SupportedBinnings();
            return HasDevice();
        }

        /// <summary>
        /// Also refreshes the SampleBinning cache; unrecognised raw values or a failed read fall
        /// back to Binning1 and a factor of 1.
        /// </summary>
        public bool GetSampleBinning(out EnumBinning binning)
        {
            uint rawBinning = 0u;
            var success = HasDevice() && ZenlanoCamSdk.ZenlanoCam_ReturnBinningHSizeInf(_handle, out rawBinning) == 0;
            switch (rawBinning)
            {
                case 1:
                    binning = EnumBinning.Binning1;
                    SampleBinning = 1;
                    break;
                case 2:
                    binning = EnumBinning.Binning2;
                    SampleBinning = 2;
                    break;
                case 4:
                    binning = EnumBinning.Binning4;
                    SampleBinning = 4;
                    break;
                default:
                    binning = EnumBinning.Binning1;
                    SampleBinning = 1;
                    break;
            }

            return success;
        }

        /// <summary>
        /// Unsupported enum values return false without a native call; the cached factor changes
        /// only after the device accepts the new value.
        /// </summary>
        public bool SetSampleBinning(EnumBinning binning)
        {
            uint rawBinning;
            switch (binning)
            {
                case EnumBinning.Binning1:
                    rawBinning = 1u;
                    break;
                case EnumBinning.Binning2:
                    rawBinning = 2u;
                    break;
                case EnumBinning.Binning4:
                    rawBinning = 4u;
                    break;
                default:
                    return false;
            }

            var success = HasDevice() && ZenlanoCamSdk.ZenlanoCam_SendBinningHSize(_handle, rawBinning) == 0;
            if (success)
            {
                SampleBinning = (int)rawBinning;
            }

            return success;
        }

        /// <summary>
        /// Vertical counterpart of SetSampleBinning, updating BandBinning only on success.
        /// </summary>
        public bool SetBandBinning(EnumBinning binning)
        {
            uint rawBinning;
            switch (binning)
            {
                case EnumBinning.Binning1:
                    rawBinning = 1u;
                    break;
                case EnumBinning.Binning2:
                    rawBinning = 2u;
                    break;
                case EnumBinning.Binning4:
                    rawBinning = 4u;
                    break;
                default:
                    return false;
            }

            var success = HasDevice() && ZenlanoCamSdk.ZenlanoCam_SendBinningVSize(_handle, rawBinning) == 0;
            if (success)
            {
                BandBinning = (int)rawBinning;
            }

            return success;
        }

        /// <summary>
        /// Sends true for averaging and false for summing, which is the default.
        /// </summary>
        public bool SetBinningMode(ZenlanoCam_BinningMode mode = ZenlanoCam_BinningMode.binningSum)
        {
            return HasDevice() && ZenlanoCamSdk.ZenlanoCam_SendBinningMode(_handle, mode == ZenlanoCam_BinningMode.binningAvg) == 0;
        }

        /// <summary>
        /// A false flag or a failed read both give binningSum.
        /// </summary>
        public bool GetBinningMode(out ZenlanoCam_BinningMode mode)
        {
            var avgMode = false;
            var success = HasDevice() && ZenlanoCamSdk.ZenlanoCam_ReturnBinningModeInf(_handle, out avgMode) == 0;
            mode = avgMode ? ZenlanoCam_BinningMode.binningAvg : ZenlanoCam_BinningMode.binningSum;
            return success;
        }

        /// <summary>
        /// Auto exposure on gives Continuous; off, no device or a failed read give Off, with no
        /// success flag returned.
        /// </summary>
        public void GetExposureMode(out EnumExposureMode exposureMode)
        {
            var autoExposure = false;
            if (HasDevice() && ZenlanoCamSdk.ZenlanoCam_ReturnAgcInf(_handle, out autoExposure) == 0)
            {
                exposureMode = autoExposure ? EnumExposureMode.Continuous : EnumExposureMode.Off;
                return;
            }

            exposureMode = EnumExposureMode.Off;
        }

        /// <summary>
        /// Any mode whose numeric value is nonzero turns auto exposure on; only the member with
        /// value 0 turns it off.
        /// </summary>
        public bool SetExposureMode(EnumExposureMode exposureMode)
        {
            var enable = (uint)exposureMode != 0u;
            return HasDevice() && ZenlanoCamSdk.ZenlanoCam_SendAgc(_handle, enable) == 0;
        }

        /// <summary>
        /// Sample direction is the horizontal flip flag; a failed read reports Original.
        /// </summary>
        public bool GetSampleDirection(out EnumDirection direction)
        {
            var flip = false;
            var success = HasDevice() && ZenlanoCamSdk.ZenlanoCam_ReturnHFlipInf(_handle, out flip) == 0;
            direction = flip ? EnumDirection.Reverse : EnumDirection.Original;
            return success;
        }

        /// <summary>
        /// Reverse sets the horizontal flip and every other value clears it.
        /// </summary>
        public bool SetSampleDirection(EnumDirection direction)
        {
            var flip = direction == EnumDirection.Reverse;
            return HasDevice() && ZenlanoCamSdk.ZenlanoCam_SendHFlip(_handle, flip) == 0;
        }

        /// <summary>
        /// Band direction is the vertical flip flag; a failed read reports Original.
        /// </summary>
        public bool GetBandDirection(out EnumDirection direction)
        {
            var flip = false;
            var success = HasDevice() && ZenlanoCamSdk.ZenlanoCam_ReturnVFlipInf(_handle, out flip) == 0;
            direction = flip ? EnumDirection.Reverse : EnumDirection.Original;
            return success;
        }

        /// <summary>
        /// Reverse sets the vertical flip and every other value clears it.
        /// </summary>
        public bool SetBandDirection(EnumDirection direction)
        {
            var flip = direction == EnumDirection.Reverse;
            return HasDevice() && ZenlanoCamSdk.ZenlanoCam_SendVFlip(_handle, flip) == 0;
        }

        /// <summary>
        /// Only checks the handle is nonzero; it does not confirm the device still responds.
        /// </summary>
        private bool HasDevice()
        {
            return _handle != IntPtr.Zero;
        }

        /// <summary>
        /// Labels the interface type for device records; unknown types get "UNKNOWN".
        /// </summary>
        private static string ToDriverType(ZenlanoInterfaceType interfaceType)
        {
            switch (interfaceType)
            {
                case ZenlanoInterfaceType.Usb:
                    return "USB";
                case ZenlanoInterfaceType.Net:
                    return "NET";
                default:
                    return "UNKNOWN";
            }
        }

        /// <summary>
        /// Builds a new list on each call, so one caller changing it does not affect another.
        /// </summary>
        private static List<EnumBinning> SupportedBinnings()
        {
            return new List<EnumBinning> { EnumBinning.Binning1, EnumBinning.Binning2, EnumBinning.Binning4 };
        }

        /// <summary>
        /// Pixel depth comes from the sensor model record; it stays 0 when the model cannot be
        /// read.
        /// </summary>
        private bool TryGetPixelDepth(out int pixelDepth)
        {
            pixelDepth = 0;
            ZenlanoCameraModel model;
            if (!TryGetCameraModel(out model))
            {
                return false;
            }

            pixelDepth = model.PixelDepth;
            return true;
        }

        /// <summary>
        /// Reads the camera type from the handle, asks the SDK for that type's model record and
        /// copies it into a managed struct. A failed call or a null pointer returns false with a
        /// default model.
        /// </summary>
        private bool TryGetCameraModel(out ZenlanoCameraModel model)
        {
            model = new ZenlanoCameraModel();
            if (!HasDevice())
            {
                return false;
            }

            uint camType;
            IntPtr modelPtr;
            if (ZenlanoCamSdk.ZenlanoCam_GetCamType(_handle, out camType) != 0
                || ZenlanoCamSdk.ZenlanoCam_GetCameraModel(camType, out modelPtr) != 0
                || modelPtr == IntPtr.Zero)
            {
                return false;
            }

            model = (ZenlanoCameraModel)System.Runtime.InteropServices.Marshal.PtrToStructure(modelPtr, typeof(ZenlanoCameraModel));
            return true;
        }

        /// <summary>
        /// Dispatches indices 0 to 7 to separate native entry points; any other index, or no
        /// device, returns false without a call.
        /// </summary>
        private bool SendFidRoi(int index, bool enable, uint top, uint height)
        {
            if (!HasDevice())
            {
                return false;
            }

            int error;
            switch (index)
            {
                case 0:
                    error = ZenlanoCamSdk.ZenlanoCam_SendFid0VRoi(_handle, enable, top, height);
                    break;
                case 1:
                    error = ZenlanoCamSdk.ZenlanoCam_SendFid1VRoi(_handle, enable, top, height);
                    break;
                case 2:
                    error = ZenlanoCamSdk.ZenlanoCam_SendFid2VRoi(_handle, enable, top, height);
                    break;
                case 3:
                    error = ZenlanoCamSdk.ZenlanoCam_SendFid3VRoi(_handle, enable, top, height);
                    break;
                case 4:
                    error = ZenlanoCamSdk.ZenlanoCam_SendFid4VRoi(_handle, enable, top, height);
                    break;
                case 5:
                    error = ZenlanoCamSdk.ZenlanoCam_SendFid5VRoi(_handle, enable, top, height);
                    break;
                case 6:
                    error = ZenlanoCamSdk.ZenlanoCam_SendFid6VRoi(_handle, enable, top, height);
                    break;
                case 7:
                    error = ZenlanoCamSdk.ZenlanoCam_SendFid7VRoi(_handle, enable, top, height);
                    break;
                default:
                    return false;
            }

            return error == 0;
        }

        /// <summary>
        /// Zeroes all outputs before dispatching, so a missing device, an index outside 0..7 or an
        /// early return leaves zeros.
        /// </summary>
        private bool ReturnFidRoi(int index, out uint enable, out uint top, out uint height)
        {
            enable = 0u;
            top = 0u;
            height = 0u;
            if (!HasDevice())
            {
                return false;
            }

            int error;
            switch (index)
            {
                case 0:
                    error = ZenlanoCamSdk.ZenlanoCam_ReturnFid0VRoiInf(_handle, out enable, out top, out height);
                    break;
                case 1:
                    error = ZenlanoCamSdk.ZenlanoCam_ReturnFid1VRoiInf(_handle, out enable, out top, out height);
                    break;
                case 2:
                    error = ZenlanoCamSdk.ZenlanoCam_ReturnFid2VRoiInf(_handle, out enable, out top, out height);
                    break;
                case 3:
                    error = ZenlanoCamSdk.ZenlanoCam_ReturnFid3VRoiInf(_handle, out enable, out top, out height);
                    break;
                case 4:
                    error = ZenlanoCamSdk.ZenlanoCam_ReturnFid4VRoiInf(_handle, out enable, out top, out height);
                    break;
                case 5:
                    error = ZenlanoCamSdk.ZenlanoCam_ReturnFid5VRoiInf(_handle, out enable, out top, out height);
                    break;
                case 6:
                    error = ZenlanoCamSdk.ZenlanoCam_ReturnFid6VRoiInf(_handle, out enable, out top, out height);
                    break;
                case 7:
                    error = ZenlanoCamSdk.ZenlanoCam_ReturnFid7VRoiInf(_handle, out enable, out top, out height);
                    break;
                default:
                    return false;
            }

            return error == 0;
        }
    }
}
