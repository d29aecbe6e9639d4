/*
 * Finds cameras by probing each serial device the driver lists. A port that opens, starts and
 * returns a non-empty serial number is paired with the first frame-grabber resource whose name
 * contains "CameraLink Full Mono" and added as a ZenlanoCameraLinkInfo. Each started port is
 * stopped, and each opened port is closed before the next is probed. The driver is uninitialized
 * before returning, so the list holds only descriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALSA.SaperaLT.SapClassBasic;
using Cameras.ZenlanoCameraLink.Expands;
using Cameras.ZenlanoCameraLink.Entitys;

namespace Cameras.ZenlanoCameraLink
{
    public class ZenlanoCameraLinkEnumerate : Enumerate
    {
        public override List<ICameraInfo> GetCameras()
        {
            List<ICameraInfo> cameras = new List<ICameraInfo>();
            // The result of Init is not checked, and enumeration goes on either way.
            ZenlanoCameraCmdExtern.Init();
            var coms = ZenlanoCameraCmdExtern.EnumCOMS();
            // With no devices, the driver is released at once and an empty list is returned.
            if (coms.Length == 0)
            {
                ZenlanoCameraCmdExtern.UnInit();
                return cameras;
            }
            foreach (var com in coms)
            {
                // A port that fails or times out on open is skipped without a CloseCOM.
                if (!ZenlanoCameraCmdExtern.OpenCOM(com)) continue;
                if (ZenlanoCameraCmdExtern.StartCOM())
                {
                    if (ZenlanoCameraCmdExtern.GetCamSN(out var sn) && !string.IsNullOrEmpty(sn))
                    {
                        // The resource list is queried again for each port that has a serial
                        // number. Each camera gets the first matching resource, so several cameras
                        // share the same one.
                        var resource = ZenlanoCameraLinkExtern.GetAvailableAcquisitionResources().Where(x => x.ResourceName.Contains("CameraLink Full Mono")).FirstOrDefault();
                        if (resource != null)
                        {
                            cameras.Add(new ZenlanoCameraLinkInfo()
                            {
                                Device = com,
                                SensorType = EnumSensorType.CamTHCL,
                                SensorSN = sn,
                                Resource = resource,
                                ConnectionMethod = EnumConnectionMethod.CameraLink,
                            });
                        }
                    }
                    ZenlanoCameraCmdExtern.StopCOM();
                }
                // CloseCOM runs for every port that opened, even when StartCOM failed.
                ZenlanoCameraCmdExtern.CloseCOM();
            }
            ZenlanoCameraCmdExtern.UnInit();
            return cameras;
        }
    }
}
