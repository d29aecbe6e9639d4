using Cameras.Structs;
using Cameras.Tools;
using Cameras.Torrefen.Expands;
using Singlechips.Cmd;
using System.Collections.Generic;

namespace Cameras.Torrefen
{
    public class TorrefenEnumerate : Enumerate
    {
        private TorrefenCameraExtern camera = new TorrefenCameraExtern(null);
        public override List<ICameraInfo> GetCameras()
        {
            List<ICameraInfo> lstCameras = new List<ICameraInfo>();
            if (camera.GetEnumDevices(out var infos) && infos.Length != 0)
            {
                foreach (var parameter in infos)
                {
                    StructCameraInfo temp = new StructCameraInfo();
                    StructCameraWaveLength temp1 = new StructCameraWaveLength();
                    if (camera.OpenDevice(parameter))
                    {
                        temp = camera.ReadMemoryByDeviceInfo();
                        temp1 = camera.ReadMemoryByWaveLength();
                        camera.CloseCamera();
                    }
                    var temp2 = new TorrefenCameraInfo
                    {
                        ConnectionMethod = EnumConnectionMethod.GigE,
                        SensorName = parameter.name,
                        SensorSN = parameter.serial_num,
                        SensorType = EnumSensorType.CamV,
                        SensorUrl = parameter.url,
                        Information = parameter,
                    };

                    if (temp.Flag1 == 0xAA && temp.Flag2 == 0x5A)
                    {
                        temp2.DeviceCode = temp.DeviceCode;
                        temp2.ModelName = CmdHelper.Bytes2String(temp.ModelName);
                        temp2.SerialNumber = CmdHelper.Bytes2String(temp.SerialNumber);
                        temp2.Coefficients = temp1.Coefficients;
                        temp2.Binning = temp1.Binning;
                        temp2.Bands = temp1.Bands;
                        temp2.BandStart = temp1.BandStart;
                        temp2.BandNumber = temp1.BandNumber;
                        temp2.PixelSize = temp1.PixelSize;
                        temp2.EnableMotor = temp.Properties.HasFlag(EnumProperties.EnableMotor);
                        temp2.EnableDoubleTrackMotor = temp.Properties.HasFlag(EnumProperties.EnableDoubleTrackMotor);
                        temp2.EnableMcuShutter = temp.Properties.HasFlag(EnumProperties.EnableMcuShutter);
                        temp2.EnableSensorShutter = temp.Properties.HasFlag(EnumProperties.EnableSensorShutter);
                        temp2.RevereseBands = temp.Properties.HasFlag(EnumProperties.RevereseBands);
                        temp2.RevereseSamples = temp.Properties.HasFlag(EnumProperties.RevereseSamples);
                        temp2.IsNeutral = temp.Properties.HasFlag(EnumProperties.IsNeutral);
                        temp2.IsPrototype = temp.Properties.HasFlag(EnumProperties.IsPrototype);
                    }


                    lstCameras.Add(temp2);
                }
            }

            return lstCameras;
        }
    }
}
