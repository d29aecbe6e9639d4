/*
 * Native interop shapes: two cdecl callback delegates, one taking a handle, frame pointer and user
 * data and one taking only a handle, and a sequential ANSI struct describing one enumerated
 * driver.
 */
using System;
using System.Runtime.InteropServices;

namespace Cameras.Zenlano.Expands
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ZenlanoCamFrameCallback(IntPtr handle, IntPtr frameData, IntPtr userData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ZenlanoCamDisconnectCallback(IntPtr handle);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ZenlanoCamDriver
    {
        /// <summary>
        /// Each string field is an inline fixed 256-character buffer, so the managed layout lines
        /// up field by field with the native record.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DriverName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DriverId;

        public ZenlanoInterfaceType InterfaceType;
        public uint CameraType;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string CameraName;

        public uint SerialNumber;
        public uint CamLogicVer;
    }
}
