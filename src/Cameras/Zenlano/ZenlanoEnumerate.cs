/*
 * Lists attached cameras by opening each enumerated device in turn, reading its serial number and
 * closing it again. Devices that fail to open or report no serial are skipped, and a repeated
 * serial is recorded only once. The stored index lets ZenlanoCamera reopen the same device later.
 */
using Cameras.Zenlano.Entitys;
using Cameras.Zenlano.Expands;
using System;
using System.Collections.Generic;

namespace Cameras.Zenlano
{
    /// <summary>
        /// 枚举泰禾光电相机
        /// </summary>
    public class ZenlanoEnumerate : Enumerate
    {
        public override List<ICameraInfo> GetCameras()
        {
            List<ICameraInfo> cameraInfos = new List<ICameraInfo>();

            var devices = cameraCmd.EnumDevices(); // 库内部会自动枚举并初始化，让每台相机都可以被正确打开

            for (int i = 0; i < devices.Length; i++)
            {
                // A device that cannot be opened is skipped before any close is attempted.
                if (!cameraCmd.OpenDevice(i))
                {
                    continue;
                }
                if (cameraCmd.GetCamSN(out string sn))
                {
                    if (!string.IsNullOrEmpty(sn))
                    {
                        
                        Console.WriteLine("GetCamSN=" + sn);
                        // The first index seen for a serial is kept. The connection method is GigE
                        // for a "NET" driver and is otherwise asked of the wrapper.
                        if (!cameraInfos.Exists(n => n.SensorSN == sn))
                            cameraInfos.Add(new ZenlanoCameraInfo()
                            {
                                DeviceIndex = i,
                                Device = devices[i],
                                SensorType = EnumSensorType.CamTH,
                                SensorSN = sn,
                                ConnectionMethod = devices[i].driverType == "NET" ? EnumConnectionMethod.GigE: cameraCmd.GetUsbConnectionMethod()
                            });
                    }
                }
                // Closes the device whether or not a serial was read, so the next index can be
                // opened.
                cameraCmd.CloseDevice();
            }

            return cameraInfos;
        }

        /// <summary>
        /// Created with no camera info and used only for enumeration.
        /// </summary>
        private ZenlanoCameraCmdExtern cameraCmd = new ZenlanoCameraCmdExtern(null);
    }
}
