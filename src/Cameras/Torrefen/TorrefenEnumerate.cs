/*
 * Lists attached cameras through the SDK. For each device found, it opens the device briefly,
 * reads its stored info and wave-length blocks, and closes it again. It then builds a
 * TorrefenCameraInfo, copying the stored fields only when two flag bytes match fixed values.
 */
using Cameras.Structs;
using Cameras.Tools;
using Cameras.Torrefen.Expands;
using Singlechips.Cmd;
using System.Collections.Generic;

namespace Cameras.Torrefen
{
    public class TorrefenEnumerate : Enumerate
    {
        /// <summary>
        /// One wrapper with null info is reused for every device, which is opened and closed one
        /// after another.
        /// </summary>
        private TorrefenCameraExtern camera = new TorrefenCameraExtern(null);
        public override List<ICameraInfo> GetCameras()
        {
            List<ICameraInfo> lstCameras = new List<ICameraInfo>();
            // Returns an empty list when enumeration fails or finds no device.
            if (camera.GetEnumDevices(out var infos) && infos.Length != 0)
            {
                foreach (var device in infos)
                {
                    StructCameraInfo cameraInfo = new StructCameraInfo();
                    StructCameraWaveLength waveLength = new StructCameraWaveLength();
                    // If opening fails, both structs keep default values, so the flag check below
                    // fails and only the SDK-reported fields are set. The device is still listed.
                    if (camera.OpenDevice(device))
                    {
                        cameraInfo = camera.ReadMemoryByDeviceInfo();
                        waveLength = camera.ReadMemoryByWaveLength();
                        // Closing before the next loop pass frees the shared wrapper for the next
                        // device.
                        camera.CloseCamera();
                    }
                    // Every device found here is reported as a GigE CamV sensor.
                    var info = new TorrefenCameraInfo
                    {
                        ConnectionMethod = EnumConnectionMethod.GigE,
                        SensorName = device.name,
                        SensorSN = device.serial_num,
                        SensorType = EnumSensorType.CamV,
                        SensorUrl = device.url,
                        Information = device,
                    };

                    // Only when both flag bytes hold these exact values are the stored memory
                    // fields copied into the info.
                    if (cameraInfo.Flag1 == 0xAA && cameraInfo.Flag2 == 0x5A)
                    {
                        info.DeviceCode = cameraInfo.DeviceCode;
                        info.ModelName = CmdHelper.Bytes2String(cameraInfo.ModelName);
                        info.SerialNumber = CmdHelper.Bytes2String(cameraInfo.SerialNumber);
                        info.Coefficients = waveLength.Coefficients;
                        info.Binning = waveLength.Binning;
                        info.Bands = waveLength.Bands;
                        info.BandStart = waveLength.BandStart;
                        info.BandNumber = waveLength.BandNumber;
                        info.PixelSize = waveLength.PixelSize;
                        // Each property is a separate HasFlag test on the same Properties value,
                        // so any combination can be set.
                        info.EnableMotor = cameraInfo.Properties.HasFlag(EnumProperties.EnableMotor);
                        info.EnableDoubleTrackMotor = cameraInfo.Properties.HasFlag(EnumProperties.EnableDoubleTrackMotor);
                        info.EnableMcuShutter = cameraInfo.Properties.HasFlag(EnumProperties.EnableMcuShutter);
                        info.EnableSensorShutter = cameraInfo.Properties.HasFlag(EnumProperties.EnableSensorShutter);
                        info.RevereseBands = cameraInfo.Properties.HasFlag(EnumProperties.RevereseBands);
                        info.RevereseSamples = cameraInfo.Properties.HasFlag(EnumProperties.RevereseSamples);
                        info.IsNeutral = cameraInfo.Properties.HasFlag(EnumProperties.IsNeutral);
                        info.IsPrototype = cameraInfo.Properties.HasFlag(EnumProperties.IsPrototype);
                    }


                    // The device is added whether or not its stored memory matched.
                    lstCameras.Add(info);
                }
            }

            return lstCameras;
        }
    }
}
