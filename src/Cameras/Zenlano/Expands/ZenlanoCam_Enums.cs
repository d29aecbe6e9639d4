/*
 * Declares plain data types for the Zenlano camera code: a binning-mode enum with fixed values, a
 * public device record of three strings, and an internal camera-model record with its
 * interface-type enum.
 */
using System;

namespace Cameras.Zenlano.Expands
{
    public enum ZenlanoCam_BinningMode
    {
        binningAvg = 0,
        binningSum = 1
    }

    public struct ZenlanoCam_Device
    {
        public String driverName;
        public String driverId;
        public String driverType;
    }

    internal struct ZenlanoCameraModel
    {
        public UInt32 ModelId;
        /// <summary>
        /// Name is a raw pointer rather than a string, so reading the text needs an explicit
        /// conversion.
        /// </summary>
        public IntPtr Name;
        public UInt32 MaxWidth;
        public UInt32 MaxHeight;
        public Byte PixelDepth;
        public UInt32 InterfaceMask;
        public UInt32 Flags;
        public ZenlanoInterfaceType InterfaceType;
        public UInt32 SerialNumber;
        public UInt32 SoftwareVersion;
    }

    internal enum ZenlanoInterfaceType
    {
        Unknown,
        Usb,
        Net
    }
}
