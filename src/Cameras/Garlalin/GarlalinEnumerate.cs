/*
 * Lists the Garlalin GigE cameras the SDK reports. One native call fills a device list, then each
 * native device record is read from unmanaged memory and copied into a GarlalinCameraInfo. A
 * failed call gives an empty list rather than an exception.
 */
using Cameras.Garlalin.Entitys;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Cameras.Garlalin
{
    /// <summary>
    /// 枚举 Garlalin 网口相机
    /// </summary>
    public class GarlalinEnumerate : Enumerate
    {
        public override List<ICameraInfo> GetCameras()
        {
            List<ICameraInfo> cameras = new List<ICameraInfo>();
            INS_DeviceList deviceList = new INS_DeviceList();
            if (1 != DllModule.INS_EnumDevices(ref deviceList, INS_DeviceType.GigeDevice))
            {
                return cameras;
            }
            //device在list中的大小
            for (int i = 0; i < deviceList.DeviceNum; i++)
            {
                //单个device
                IntPtr deviceAdress = deviceList.pDevInfo + i * Marshal.SizeOf(typeof(INS_DeviceInfo));
                INS_DeviceInfo device = Marshal.PtrToStructure<INS_DeviceInfo>(deviceAdress);
                cameras.Add(new GarlalinCameraInfo()
                {
                    SensorName = device.DeviceName,
                    SensorSN = device.SerialNumber,
                    SensorType = EnumSensorType.CamR,
                    ConnectionMethod = EnumConnectionMethod.GigE,
                    GigE = new GarlalinGigEInfo()
                    {
                        Ip = device.IpAddress,
                        Mask = device.SubnetMask,
                        Gateway = device.Gateway,
                        SysIp = device.HostIp,
                        SysMask = device.HostMask,
                        SysGateway = device.HostGateway
                    }
                });
            }
            return cameras;
        }
    }
}
