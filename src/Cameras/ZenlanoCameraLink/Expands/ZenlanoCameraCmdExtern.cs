/*
 * Wraps the native ZenlanoComSdk serial-control calls for the camera as static methods: they start
 * and release the driver, list serial devices, open and start a port, and read and write frame
 * rate, exposure, gain, window (ROI), trigger and flip settings. The callers shown use this order:
 * Init, OpenCOM, StartCOM, then getters and setters, then StopCOM, CloseCOM and UnInit. No method
 * takes a port handle, so every parameter call acts on whatever port the driver has open at that
 * moment. Each method turns the native result into a bool, and getters copy the driver's unsigned
 * values into the signed or float types callers use.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cameras.ZenlanoCameraLink.Expands
{
    public class ZenlanoCameraCmdExtern
    {
        public static bool Init()
        {
            // The number is passed to the driver unchanged. Both the camera class and the
            // enumerator call this before any port work and pair it with UnInit.
            return ZenlanoComSdk.ZenlanoCom_DriverInit(262145u);
        }

        public static bool UnInit()
        {
            return ZenlanoComSdk.ZenlanoCom_DriverUninit();
        }

        public static ZenlanoCom_Device[] EnumCOMS()
        {
            // A fixed 128 KiB unmanaged buffer receives the device table. EnumCOM fills it and
            // returns the number of entries it wrote.
            IntPtr devices = Marshal.AllocHGlobal(1024 * 128);
            try
            {
                // The whole return expression, including Ptr2Device reading the buffer, is
                // evaluated before the finally block frees that buffer. The count is cast to uint
                // before it is passed on.
                return ZenlanoComSdk.Ptr2Device(devices, (uint)ZenlanoComSdk.ZenlanoCom_EnumCOM(devices));
            }
            finally
            {
                Marshal.FreeHGlobal(devices);
            }
        }

        public static bool OpenCOM(ZenlanoCom_Device device)
        {
            using var cancellationTokenSource = new CancellationTokenSource();
            bool success = false;

            // The token only drives the timeout delay below. It is never passed to the driver call
            // itself.
            cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(3));

            // The open call runs on a thread-pool thread, so a driver call that blocks cannot hold
            // the caller longer than the timeout. Any exception it throws becomes a false result.
            var task = Task.Run(() =>
            {
                try
                {
                    ZenlanoComSdk.ZenlanoCom_OpenCOM(device.driverId);
                    success = true;
                }
                catch
                {
                    success = false;
                }
            });

            // Delay(-1) never ends by itself, so this task completes only when the 3-second token
            // cancels it.
            var timeoutTask = Task.Delay(-1, cancellationTokenSource.Token);
            var completedTask = Task.WhenAny(task, timeoutTask).GetAwaiter().GetResult();

            // success is read only when the open task won the race. If the timeout won, the method
            // returns false while the driver call may still be running.
            if (completedTask == task)
            {
                return success;
            }
            return false;
        }

        public static bool CloseCOM()
        {
            var result = ZenlanoComSdk.ZenlanoCom_CloseCOM();
            // The native call reports success as 0, and any other code maps to false. StartCOM and
            // StopCOM use the same rule.
            return result == 0;
        }

        public static bool StartCOM()
        {
            var result = ZenlanoComSdk.ZenlanoCom_COMStart();
            // Both callers run this right after OpenCOM succeeds.
            return result == 0;
        }

        public static bool StopCOM()
        {
            var result = ZenlanoComSdk.ZenlanoCom_COMStop();
            return result == 0;
        }

        public static bool GetWidth(out uint width)
        {
            // The value is zeroed first because it is passed on by ref, so the caller sees 0
            // unless the driver writes into it.
            width = 0;
            return ZenlanoComSdk.ZenlanoCom_ReturnWinWidthInf(ref width);
        }

        public static bool GetHeight(out uint height)
        {
            height = 0;
            return ZenlanoComSdk.ZenlanoCom_ReturnWinHeightInf(ref height);
        }

        public static bool GetFps(out float fps)
        {
            fps = 0;
            return ZenlanoComSdk.ZenlanoCom_ReturnFpsInf(ref fps);
        }

        public static bool SetFps(float fps)
        {
            return ZenlanoComSdk.ZenlanoCom_SendFps(fps);
        }

        /// <summary>
        /// Min is queried before max, even though the out order is max then min. If the min query
        /// fails, max stays 0.
        /// </summary>
        public static bool GetFpsRange(out float max, out float min)
        {
            min = 0;
            max = 0;
            if (!ZenlanoComSdk.ZenlanoCom_ReturnMinFpsInf(ref min))
            {
                return false;
            }
            if (!ZenlanoComSdk.ZenlanoCom_ReturnMaxFpsInf(ref max))
            {
                return false;
            }
            return true;
        }

        public static bool GetCamSN(out string sn)
        {
            uint value = 0;
            var ok = ZenlanoComSdk.ZenlanoCom_ReturnCamSN(ref value);
            // The value is written as uppercase hex, e.g. 41394 gives "A1B2". A value of 0 formats
            // as "0" and trims to an empty string, which the enumerator treats as no camera. sn is
            // set even when ok is false.
            sn = value.ToString("X").TrimStart('0');
            return ok;
        }

        public static bool GetExposureTime(out float exposureTime)
        {
            exposureTime = 0;
            float exposure = 0;
            if (!ZenlanoComSdk.ZenlanoCom_ReturnExposureInf(ref exposure))
            {
                return false;
            }
            exposureTime = exposure;
            return true;
        }

        public static bool SetExposureTime(float exposureTime)
        {
            return ZenlanoComSdk.ZenlanoCom_SendExposure(exposureTime);
        }

        /// <summary>
        /// Max is read before min here, the reverse of GetFpsRange. A failed max read leaves min at
        /// 0.
        /// </summary>
        public static bool GetExposureTimeRange(out float max, out float min)
        {
            max = 0;
            min = 0;
            if (!ZenlanoComSdk.ZenlanoCom_ReturnMaxExposureInf(ref max))
            {
                return false;
            }
            if (!ZenlanoComSdk.ZenlanoCom_ReturnMinExposureInf(ref min))
            {
                return false;
            }
            return true;
        }

        public static bool GetGain(out int gain)
        {
            gain = 0;
            uint value = 0;
            if (!ZenlanoComSdk.ZenlanoCom_ReturnGainInf(ref value))
            {
                return false;
            }
            // The value is copied only after a successful read, so on failure gain stays 0.
            gain = (int)value;
            return true;
        }

        public static bool SetGain(int gain)
        {
            // A negative gain is reinterpreted as a large unsigned value by this cast, e.g. -1
            // becomes 4294967295 in an unchecked context.
            return ZenlanoComSdk.ZenlanoCom_SendGain((uint)gain);
        }

        public static bool GetGainRange(out int max, out int min)
        {
            max = 0;
            min = 0;
            uint maxValue = 0;
            uint minValue = 0;
            if (!ZenlanoComSdk.ZenlanoCom_ReturnMaxGainInf(ref maxValue))
            {
                return false;
            }
            if (!ZenlanoComSdk.ZenlanoCom_ReturnMinGainInf(ref minValue))
            {
                return false;
            }
            max = (int)maxValue;
            min = (int)minValue;
            return true;
        }

        public static bool GetRoi(out int left, out int top, out int width, out int height)
        {
            left = 0;
            top = 0;
            width = 0;
            height = 0;
            uint x = 0;
            uint y = 0;
            uint w = 0;
            uint h = 0;
            // All four outs stay 0 when the read fails. StartGrab then passes that 0 height on to
            // the grabber.
            if (!ZenlanoComSdk.ZenlanoCom_ReturnRoiInf(ref x, ref y, ref w, ref h))
            {
                return false;
            }
            left = (int)x;
            top = (int)y;
            width = (int)w;
            height = (int)h;
            return true;
        }

        public static bool SetRoi(int left, int top, int width, int height)
        {
            // The same signed-to-unsigned reinterpretation as SetGain applies to all four values.
            return ZenlanoComSdk.ZenlanoCom_SendRoi((uint)left, (uint)top, (uint)width, (uint)height);
        }

        /// <summary>
        /// Unlike the other getters this takes ref, so the caller's initial value remains if the
        /// driver writes nothing.
        /// </summary>
        public static bool GetInTriggerEnable(ref bool enable)
        {
            return ZenlanoComSdk.ZenlanoCom_ReturnTriggerInf(ref enable);
        }

        public static bool SetInTriggerEnable(bool enable)
        {
            // The camera class passes true only for EnumTriggerMode.Off.
            return ZenlanoComSdk.ZenlanoCom_SendTrigger(enable);
        }

        public static bool GetHFlip(out bool hFlip)
        {
            hFlip = false;
            // The camera class exposes HFlip as the sample direction and VFlip as the band
            // direction.
            return ZenlanoComSdk.ZenlanoCom_ReturnHFlipInf(ref hFlip);
        }

        public static bool SetHFlip(bool hFlip)
        {
            return ZenlanoComSdk.ZenlanoCom_SendHFlip(hFlip);
        }

        public static bool GetVFlip(out bool vFlip)
        {
            vFlip = false;
            return ZenlanoComSdk.ZenlanoCom_ReturnVFlipInf(ref vFlip);
        }

        public static bool SetVFlip(bool vFlip)
        {
            return ZenlanoComSdk.ZenlanoCom_SendVFlip(vFlip);
        }
    }
}
