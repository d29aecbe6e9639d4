/*
 * Wraps a native ranger handle opened from an IP or MAC address, along with its category and
 * parameter maps, and gives GrabOne to a GrabberThread as its frame source.
 */
using System;

namespace IXMELIO
{
  public unsafe partial class Ranger3
  {
    public Ranger3(string ip_mac, bool isIP)
    {
      mp_R3 = Module1.NewRanger(ip_mac, isIP);
      mp_cate = Module1.NewCategoryMap();
      mp_map_Cata_ParamStr = Module1.NewCategoryParamStringMap();
      mp_map_allPramPtr = Module1.NewParamPointerMap();
      mp_gt = new GrabberThread(GrabOne);
    }

    private CSImgT GrabOne()
    {
      ushort[] range; int width, height; long id;
      // Any status other than All_OK yields null instead of an image.
      return Module1.GetRangerImage(mp_R3, out range, out width, out height, out id) == BrateLio.CAM_STATUS.All_OK
        ? new CSImgT(id, width, height, range) : null;
    }

    public CAM_STATUS exportConfiguretionFile(string path)
    {
      CAM_STATUS retVal = (CAM_STATUS)Module1.ExportRangerConfiguration(mp_R3, path);
      // Keeps this object from being collected while the native call still uses its raw handle;
      // the returned status is cast to this enum by value.
      GC.KeepAlive(this);
      return retVal;
    }

    public CAM_STATUS importConfiguretionFile(string path)
    {
      CAM_STATUS retVal = (CAM_STATUS)Module1.ImportRangerConfiguration(mp_R3, path);
      GC.KeepAlive(this);
      return retVal;
    }
  }
}
