/*
 * Declares the managed entry points into the native CamTH.dll camera library. Each extern method
 * maps one export by name, uses the standard-call convention and returns an int status. A camera
 * is reached through the nint handle that ZenlanoCam_Open produces, and every function with a
 * handle parameter expects that value until ZenlanoCam_Close is called. Many settings come as a
 * Send call that writes a value and a Return…Inf call that reads it back through an out parameter,
 * often with Min and Max queries for the range. Frame data can be taken by polling
 * ZenlanoCam_WaitForFrame or by registering a callback delegate.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Cameras.Zenlano.Expands;

/// <summary>
/// Zenlano CamTH.dll P/Invoke
/// </summary>
internal static class ZenlanoCamSdk
{
    /// <summary>
    /// The runtime's native loader resolves this file on the first call to any extern here, not
    /// when the class is loaded. If the file is not found, that first call throws
    /// DllNotFoundException, and an export that is not present throws EntryPointNotFoundException.
    /// </summary>
    private const string Dll = "CamTH.dll";
    /// <summary>
    /// This must match how the native exports were compiled. On 32-bit x86 a mismatch unbalances
    /// the stack, while on 64-bit Windows the setting is ignored because there is a single
    /// convention.
    /// </summary>
    private const CallingConvention Call = CallingConvention.StdCall;

    /// <summary>
    /// Status code 0. Every extern below returns an int code that can be compared with it, and
    /// ZenlanoCam_GetErrorString turns a code into text.
    /// </summary>
    public const int ZENLANO_OK = 0;
    /// <summary>
    /// An upper bound for enumeration. It can serve as both the length of the array given to
    /// ZenlanoCam_EnumCameras and its maxCount argument, so the two always agree.
    /// </summary>
    public const int TANHOCAM_MAX_DEVICES = 32;

    /// <summary>
    /// Mode values for the uint argument of ZenlanoCam_SendTriggerMode and the value read by
    /// ZenlanoCam_ReturnTriggerModeInf.
    /// </summary>
    public const uint ZENLANO_FREERUN_TRG_MODE = 0;
    public const uint ZENLANO_SINGLE_TRG_MODE = 1;
    public const uint ZENLANO_OUTPUT_TRG_MODE = 2;

    /// <summary>
    /// These codes are 1, 16 and 256 rather than the numbers in their names. For example, 2X2 is
    /// 16, not 2 or 4, so pass the constant itself instead of computing a value from the name.
    /// </summary>
    public const uint ZENLANO_BINNING_1X1 = 1;
    public const uint ZENLANO_BINNING_2X2 = 16;
    public const uint ZENLANO_BINNING_4X4 = 256;

    /// <summary>
    /// Writes ANSI text into a caller-owned StringBuilder. Give it a capacity first and pass that
    /// same capacity as size, for example new StringBuilder(128) with size 128, so the native write
    /// stays inside the buffer the marshaler allocates.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, CharSet = CharSet.Ansi, EntryPoint = "ZenlanoCam_GetVersion")]
    public static extern int ZenlanoCam_GetVersion(StringBuilder buf, nuint size);

    /// <summary>
    /// The caller allocates camList, and [Out] makes the marshaler copy the native-filled elements
    /// back into it after the call. maxCount should not exceed camList.Length, and only the first
    /// count elements carry results.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, CharSet = CharSet.Ansi, EntryPoint = "ZenlanoCam_EnumCameras")]
    public static extern int ZenlanoCam_EnumCameras([Out] ZenlanoCamDriver[] camList, int maxCount, out int count);


    /// <summary>
    /// driverId is marshaled as an ANSI string. handle receives an opaque native value that the
    /// per-camera functions below take as their first argument.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, CharSet = CharSet.Ansi, EntryPoint = "ZenlanoCam_Open")]
    public static extern int ZenlanoCam_Open(string driverId, out nint handle);

    /// <summary>
    /// Takes the handle from ZenlanoCam_Open. On the managed side that handle is a plain nint with
    /// no wrapper, so nothing here tracks whether it is still open after this call.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_Close")]
    public static extern int ZenlanoCam_Close(nint handle);


    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_DriverStart")]
    public static extern int ZenlanoCam_DriverStart(nint handle);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_DriverStop")]
    public static extern int ZenlanoCam_DriverStop(nint handle);


    /// <summary>
    /// No length is passed, so the array must already be at least as large as the block the native
    /// side writes. A byte array is pinned and handed over directly, so the native call writes
    /// straight into the managed array.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_Read2KBMemory")]
    public static extern int ZenlanoCam_Read2KBMemory(nint handle, [Out] byte[] memory);

    /// <summary>
    /// [In] hands the array contents to native code. As with the read, no length goes with it, so
    /// the array must hold the whole block.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_Write2KBMemory")]
    public static extern int ZenlanoCam_Write2KBMemory(nint handle, [In] byte[] memory);


    /// <summary>
    /// frameData receives a native pointer, not managed memory, so pixels must be copied out with
    /// Marshal.Copy or read through unsafe code. The native library decides how long that pointer
    /// stays valid. timeoutMs bounds the wait in milliseconds.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_WaitForFrame")]
    public static extern int ZenlanoCam_WaitForFrame(nint handle, out nint frameData, uint timeoutMs);


    /// <summary>
    /// Exposure is exchanged as a float here, while the AGC exposure limits and the GetFT_ exposure
    /// further down are uint. Convert explicitly when moving a value between the two.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnExposureInf")]
    public static extern int ZenlanoCam_ReturnExposureInf(nint handle, out float expTimeUs);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendExposure")]
    public static extern int ZenlanoCam_SendExposure(nint handle, float expTimeUs);

    /// <summary>
    /// The Min and Max queries give a range that a value can be clamped to before it is passed to
    /// ZenlanoCam_SendExposure.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnMinExposureInf")]
    public static extern int ZenlanoCam_ReturnMinExposureInf(nint handle, out float minExpTimeUs);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnMaxExposureInf")]
    public static extern int ZenlanoCam_ReturnMaxExposureInf(nint handle, out float maxExpTimeUs);


    /// <summary>
    /// Gain uses uint throughout, for the value as well as its Min and Max, so no conversion is
    /// needed between these calls.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnGainInf")]
    public static extern int ZenlanoCam_ReturnGainInf(nint handle, out uint gain);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendGain")]
    public static extern int ZenlanoCam_SendGain(nint handle, uint gain);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnMinGainInf")]
    public static extern int ZenlanoCam_ReturnMinGainInf(nint handle, out uint minGain);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnMaxGainInf")]
    public static extern int ZenlanoCam_ReturnMaxGainInf(nint handle, out uint maxGain);


    /// <summary>
    /// Frame rate can be set either as fps or as a period in milliseconds. For example, 20 fps
    /// corresponds to a 50 ms period (1000 / 20).
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendFps")]
    public static extern int ZenlanoCam_SendFps(nint handle, float fps);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendPeriod")]
    public static extern int ZenlanoCam_SendPeriod(nint handle, float periodMs);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnFps")]
    public static extern int ZenlanoCam_ReturnFps(nint handle, out float fps);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnMinFps")]
    public static extern int ZenlanoCam_ReturnMinFps(nint handle, out float minFps);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnMaxFps")]
    public static extern int ZenlanoCam_ReturnMaxFps(nint handle, out float maxFps);


    /// <summary>
    /// Width and height are read back by separate calls, while ZenlanoCam_ReturnRoiInf returns the
    /// whole rectangle in one call.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnWinWidthInf")]
    public static extern int ZenlanoCam_ReturnWinWidthInf(nint handle, out uint width);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnWinHeightInf")]
    public static extern int ZenlanoCam_ReturnWinHeightInf(nint handle, out uint height);

    /// <summary>
    /// The ROI is four uint values: the left and top offsets, then width and height.
    /// ZenlanoCam_SendHRoi and ZenlanoCam_SendVRoi each change only the horizontal or the vertical
    /// pair.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnRoiInf")]
    public static extern int ZenlanoCam_ReturnRoiInf(nint handle, out uint left, out uint top, out uint width, out uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendRoi")]
    public static extern int ZenlanoCam_SendRoi(nint handle, uint left, uint top, uint width, uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendHRoi")]
    public static extern int ZenlanoCam_SendHRoi(nint handle, uint left, uint width);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendVRoi")]
    public static extern int ZenlanoCam_SendVRoi(nint handle, uint top, uint height);


    /// <summary>
    /// A single uint for the Fid ROI state. The per-index values are set by the Fid0 to Fid7 calls
    /// that follow.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnFidRoiInf")]
    public static extern int ZenlanoCam_ReturnFidRoiInf(nint handle, out uint mode);

    /// <summary>
    /// There are eight near-identical exports, one per index 0 to 7. Each takes an enable flag plus
    /// a vertical top and height, and UnmanagedType.I1 sends the flag as one byte.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendFid0VRoi")]
    public static extern int ZenlanoCam_SendFid0VRoi(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable, uint top, uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendFid1VRoi")]
    public static extern int ZenlanoCam_SendFid1VRoi(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable, uint top, uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendFid2VRoi")]
    public static extern int ZenlanoCam_SendFid2VRoi(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable, uint top, uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendFid3VRoi")]
    public static extern int ZenlanoCam_SendFid3VRoi(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable, uint top, uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendFid4VRoi")]
    public static extern int ZenlanoCam_SendFid4VRoi(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable, uint top, uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendFid5VRoi")]
    public static extern int ZenlanoCam_SendFid5VRoi(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable, uint top, uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendFid6VRoi")]
    public static extern int ZenlanoCam_SendFid6VRoi(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable, uint top, uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendFid7VRoi")]
    public static extern int ZenlanoCam_SendFid7VRoi(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable, uint top, uint height);


    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnTriggerModeInf")]
    public static extern int ZenlanoCam_ReturnTriggerModeInf(nint handle, out uint mode);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendTriggerMode")]
    public static extern int ZenlanoCam_SendTriggerMode(nint handle, uint mode);

    /// <summary>
    /// The delay is an unsigned value with no paired read-back call among these declarations.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendTriggerDelay")]
    public static extern int ZenlanoCam_SendTriggerDelay(nint handle, uint delay);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SingleSensorExposure")]
    public static extern int ZenlanoCam_SingleSensorExposure(nint handle);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_StopSensorExposure")]
    public static extern int ZenlanoCam_StopSensorExposure(nint handle);


    /// <summary>
    /// Combined, horizontal-only and vertical-only binning each have a Send call and a Return…Inf
    /// call that use the same uint parameter type.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendBinningSize")]
    public static extern int ZenlanoCam_SendBinningSize(nint handle, uint binningSize);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnBinningSizeInf")]
    public static extern int ZenlanoCam_ReturnBinningSizeInf(nint handle, out uint binningSize);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendBinningHSize")]
    public static extern int ZenlanoCam_SendBinningHSize(nint handle, uint binningSize);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnBinningHSizeInf")]
    public static extern int ZenlanoCam_ReturnBinningHSizeInf(nint handle, out uint binningSize);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendBinningVSize")]
    public static extern int ZenlanoCam_SendBinningVSize(nint handle, uint binningSize);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnBinningVSizeInf")]
    public static extern int ZenlanoCam_ReturnBinningVSizeInf(nint handle, out uint binningSize);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendBinningMode")]
    public static extern int ZenlanoCam_SendBinningMode(nint handle, [MarshalAs(UnmanagedType.I1)] bool average);

    /// <summary>
    /// The Send call marshals average as one byte through UnmanagedType.I1. This reader declares
    /// out bool without MarshalAs, which the marshaler treats as a four-byte Win32 BOOL. The HFlip,
    /// VFlip, Nuc and Agc readers below follow the same split, while ZenlanoCam_ReturnGpioCtrlInf
    /// and ZenlanoCam_ReturnTecAutoCtrlInf use I1.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnBinningModeInf")]
    public static extern int ZenlanoCam_ReturnBinningModeInf(nint handle, out bool average);


    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendHFlip")]
    public static extern int ZenlanoCam_SendHFlip(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnHFlipInf")]
    public static extern int ZenlanoCam_ReturnHFlipInf(nint handle, out bool enable);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendVFlip")]
    public static extern int ZenlanoCam_SendVFlip(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnVFlipInf")]
    public static extern int ZenlanoCam_ReturnVFlipInf(nint handle, out bool enable);


    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendNuc")]
    public static extern int ZenlanoCam_SendNuc(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnNucInf")]
    public static extern int ZenlanoCam_ReturnNucInf(nint handle, out bool enable);


    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendAgc")]
    public static extern int ZenlanoCam_SendAgc(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnAgcInf")]
    public static extern int ZenlanoCam_ReturnAgcInf(nint handle, out bool enable);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnAgcTargetInf")]
    public static extern int ZenlanoCam_ReturnAgcTargetInf(nint handle, out uint target);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnAgcMaxExpInf")]
    public static extern int ZenlanoCam_ReturnAgcMaxExpInf(nint handle, out uint maxExpUs);

    /// <summary>
    /// The AGC target and maximum exposure are uint. Their allowed ranges come from the AGC target
    /// and exposure Min and Max queries near the end of the class.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendAgcTarget")]
    public static extern int ZenlanoCam_SendAgcTarget(nint handle, uint target);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendAgcMaxExp")]
    public static extern int ZenlanoCam_SendAgcMaxExp(nint handle, uint maxExpUs);


    /// <summary>
    /// Each identity query writes a single number: serial, type and software version as uint, and
    /// live temperature as a float.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetCamSN")]
    public static extern int ZenlanoCam_GetCamSN(nint handle, out uint sn);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetCamType")]
    public static extern int ZenlanoCam_GetCamType(nint handle, out uint cameraType);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetCamSWVer")]
    public static extern int ZenlanoCam_GetCamSWVer(nint handle, out uint swVer);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetCamRTTemp")]
    public static extern int ZenlanoCam_GetCamRTTemp(nint handle, out float temp);


    /// <summary>
    /// These readers return enable as a uint rather than a bool, so test it against zero instead of
    /// comparing it with true.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnFid0VRoiInf")]
    public static extern int ZenlanoCam_ReturnFid0VRoiInf(nint handle, out uint enable, out uint top, out uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnFid1VRoiInf")]
    public static extern int ZenlanoCam_ReturnFid1VRoiInf(nint handle, out uint enable, out uint top, out uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnFid2VRoiInf")]
    public static extern int ZenlanoCam_ReturnFid2VRoiInf(nint handle, out uint enable, out uint top, out uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnFid3VRoiInf")]
    public static extern int ZenlanoCam_ReturnFid3VRoiInf(nint handle, out uint enable, out uint top, out uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnFid4VRoiInf")]
    public static extern int ZenlanoCam_ReturnFid4VRoiInf(nint handle, out uint enable, out uint top, out uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnFid5VRoiInf")]
    public static extern int ZenlanoCam_ReturnFid5VRoiInf(nint handle, out uint enable, out uint top, out uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnFid6VRoiInf")]
    public static extern int ZenlanoCam_ReturnFid6VRoiInf(nint handle, out uint enable, out uint top, out uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnFid7VRoiInf")]
    public static extern int ZenlanoCam_ReturnFid7VRoiInf(nint handle, out uint enable, out uint top, out uint height);


    /// <summary>
    /// Each GetFT_ query writes one value. Exposure is a uint here, while
    /// ZenlanoCam_ReturnExposureInf gives a float.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetFT_Width")]
    public static extern int ZenlanoCam_GetFT_Width(nint handle, out uint width);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetFT_Height")]
    public static extern int ZenlanoCam_GetFT_Height(nint handle, out uint height);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetFT_FrameID")]
    public static extern int ZenlanoCam_GetFT_FrameID(nint handle, out uint frameId);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetFT_Temperature")]
    public static extern int ZenlanoCam_GetFT_Temperature(nint handle, out float temperature);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetFT_Exposure")]
    public static extern int ZenlanoCam_GetFT_Exposure(nint handle, out uint exposure);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetFT_Gain")]
    public static extern int ZenlanoCam_GetFT_Gain(nint handle, out uint gain);


    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendFan")]
    public static extern int ZenlanoCam_SendFan(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable);

    /// <summary>
    /// tempSet is a signed int, so setpoints below zero pass through unchanged, and
    /// ZenlanoCam_ReturnTecTempInf reads the value back as an int too.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendTecTemp")]
    public static extern int ZenlanoCam_SendTecTemp(nint handle, int tempSet);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendTecAutoCtrl")]
    public static extern int ZenlanoCam_SendTecAutoCtrl(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnUSBType")]
    public static extern int ZenlanoCam_ReturnUSBType(nint handle, out int usbType);


    /// <summary>
    /// As with ZenlanoCam_GetVersion, size should equal the StringBuilder capacity. errorCode can
    /// be any status returned by the other functions.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, CharSet = CharSet.Ansi, EntryPoint = "ZenlanoCam_GetErrorString")]
    public static extern int ZenlanoCam_GetErrorString(int errorCode, StringBuilder buf, nuint size);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SetFrameBufferCount")]
    public static extern int ZenlanoCam_SetFrameBufferCount(nint handle, uint frameBufferCount);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetFrameBufferCount")]
    public static extern int ZenlanoCam_GetFrameBufferCount(nint handle, out uint frameBufferCount);


    /// <summary>
    /// The delegate is turned into a native function pointer, and the garbage collector does not
    /// see that native code holds it. The caller must keep a reference to the delegate, for example
    /// in a field, until ZenlanoCam_UnregisterFrameCallback has returned. userData is an opaque
    /// nint, such as a GCHandle converted with GCHandle.ToIntPtr.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_RegisterFrameCallback")]
    public static extern int ZenlanoCam_RegisterFrameCallback(nint handle, ZenlanoCamFrameCallback callback, nint userData);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_UnregisterFrameCallback")]
    public static extern int ZenlanoCam_UnregisterFrameCallback(nint handle);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetFrameMode")]
    public static extern int ZenlanoCam_GetFrameMode(nint handle, out ZenlanoCamFrameMode frameMode);


    /// <summary>
    /// index selects the line, and the flag is marshaled as one byte in both the read and the
    /// write.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnGpioCtrlInf")]
    public static extern int ZenlanoCam_ReturnGpioCtrlInf(nint handle, uint index, [MarshalAs(UnmanagedType.I1)] out bool ioCtrl);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SendGpioCtrl")]
    public static extern int ZenlanoCam_SendGpioCtrl(nint handle, uint index, [MarshalAs(UnmanagedType.I1)] bool ioCtrl);


    /// <summary>
    /// These range queries give the bounds for ZenlanoCam_SendAgcTarget and
    /// ZenlanoCam_SendAgcMaxExp, all as uint.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnMaxAgcTargetInf")]
    public static extern int ZenlanoCam_ReturnMaxAgcTargetInf(nint handle, out uint maxTarget);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnMinAgcTargetInf")]
    public static extern int ZenlanoCam_ReturnMinAgcTargetInf(nint handle, out uint minTarget);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnMaxAgcExpInf")]
    public static extern int ZenlanoCam_ReturnMaxAgcExpInf(nint handle, out uint maxAgcExpUs);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnMinAgcExpInf")]
    public static extern int ZenlanoCam_ReturnMinAgcExpInf(nint handle, out uint minAgcExpUs);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnTecTempInf")]
    public static extern int ZenlanoCam_ReturnTecTempInf(nint handle, out int tempSet);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ReturnTecAutoCtrlInf")]
    public static extern int ZenlanoCam_ReturnTecAutoCtrlInf(nint handle, [MarshalAs(UnmanagedType.I1)] out bool enable);


    /// <summary>
    /// data is [In, Out], so its contents go to native code and any changes come back, while
    /// loadData is output only. dataSize and loadDataSize are passed apart from the arrays and
    /// should not exceed their lengths, for example a 64-byte data array with dataSize 64.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_ExecuteCmd")]
    public static extern int ZenlanoCam_ExecuteCmd(nint handle, uint command, [In, Out] byte[] data, uint dataSize, [Out] byte[] loadData, uint loadDataSize);

    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_SetCommandExeCheck")]
    public static extern int ZenlanoCam_SetCommandExeCheck(nint handle, [MarshalAs(UnmanagedType.I1)] bool enable);


    /// <summary>
    /// The same lifetime rule as for the frame callback applies: the delegate must stay referenced
    /// from managed code while it is registered. This registration takes no userData.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_RegisterDisconnectCallback")]
    public static extern int ZenlanoCam_RegisterDisconnectCallback(nint handle, ZenlanoCamDisconnectCallback callback);


    /// <summary>
    /// These model functions take no camera handle. model is an opaque native pointer, and
    /// ZenlanoCam_GetCameraModelByName marshals name as ANSI.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_GetCameraModel")]
    public static extern int ZenlanoCam_GetCameraModel(uint modelId, out nint model);

    [DllImport(Dll, CallingConvention = Call, CharSet = CharSet.Ansi, EntryPoint = "ZenlanoCam_GetCameraModelByName")]
    public static extern int ZenlanoCam_GetCameraModelByName(string name, out nint model);

    /// <summary>
    /// The caller allocates models with at least maxCount slots, and count tells how many pointers
    /// were written into it.
    /// </summary>
    [DllImport(Dll, CallingConvention = Call, EntryPoint = "ZenlanoCam_EnumCameraModels")]
    public static extern int ZenlanoCam_EnumCameraModels([Out] nint[] models, uint maxCount, out uint count);


}
