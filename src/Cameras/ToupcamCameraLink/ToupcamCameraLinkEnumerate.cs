/*
 * Lists attached cameras by probing each serial port name with one shared command object. A port
 * counts when Init succeeds and a non-empty serial number is read, and it is then paired with a
 * CameraLink acquisition resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cameras.ZenlanoCameraLink.Expands;
using Cameras.ToupcamCameraLink.Entitys;
using Cameras.Tools;

namespace Cameras.ToupcamCameraLink
{
    public class ToupcamCameraLinkEnumerate : Enumerate
    {
        ToupcamCameraCmdExterm camera = new ToupcamCameraCmdExterm(null);

        public override List<ICameraInfo> GetCameras()
        {
            var cameras = new List<ICameraInfo>();
            var portNames = Tools.MultiPlatformSerialPort.GetPortNames();
            foreach (var portName in portNames)
            {
                // TrimStart strips any leading C, O or M characters, so "COM3" gives 3; a
                // non-numeric remainder makes Convert.ToInt32 throw.
                int portNum = Convert.ToInt32(portName.TrimStart(new char[] { 'C', 'O', 'M' }));
                if (camera.Init(portNum) && camera.GetSN(out var sn) && !string.IsNullOrEmpty(sn))
                {
                    // Every camera found gets the first resource whose name contains this text; if
                    // there is none, the port is skipped.
                    var resource = ZenlanoCameraLinkExtern.GetAvailableAcquisitionResources().Where(x => x.ResourceName.Contains("CameraLink Full Mono")).FirstOrDefault();
                    if (resource != null)
                    {
                        cameras.Add(new ToupcamCameraLinkInfo()
                        {
                            SensorSN = sn,
                            SensorType = EnumSensorType.CamTCL,
                            PortNum = portNum,
                            Resource = resource,
                            ConnectionMethod = EnumConnectionMethod.CameraLink,
                        });
                    }
                }
                //获取完信息需要关闭,不然一直处于连接状态
                camera.Dispose();
            }

            return cameras;
        }
    }
}
