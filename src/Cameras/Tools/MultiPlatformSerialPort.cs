/*
 * Off Windows, each COM number is only a position in the ordinally sorted device list, so it
 * shifts when a device earlier in that order appears or disappears.
 */
using System;
using System.IO.Ports;
using System.Linq;

namespace Cameras.Tools
{
    /// <summary>
    /// 跨平台串口
    /// </summary>
    public static class MultiPlatformSerialPort
    {
        /// <summary>
        /// 获取本机串口名称，各系统都为 COM&lt;n&gt;：Windows 为系统的名称，其他系统把串口设备（/dev/ttyS0 …）按名称顺序编为 COM1、COM2 …
        /// </summary>
        /// <returns></returns>
        public static string[] GetPortNames()
        {
            var names = SerialPort.GetPortNames();
            if (OperatingSystem.IsWindows()) return names;
            return names.OrderBy(i => i, StringComparer.Ordinal).Select((name, index) => "COM" + (index + 1)).ToArray();
        }
    }
}
