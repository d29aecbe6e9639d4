/*
 * Wraps a native camera object behind managed calls that each return a CAM_STATUS or a plain
 * value. When connectCamera enables it, a GrabberThread loop also runs on its own thread and grabs
 * images. The lifecycle methods connectCamera, startCamera, stopCamera and disconnectCamera each
 * send the grabber a request code and spin-wait on its flags before calling the matching native
 * function. This keeps the grab loop in step with the camera state. Parameter getters read values
 * straight from the native object. Dispose ends and joins the grab thread before freeing the
 * native objects.
 */
using System;
using BrateLio;
using std;
using Microsoft.Win32.SafeHandles;

#pragma warning disable 1591

namespace IXMELIO
{
  public unsafe partial class Ranger3 : IDisposable
  {
    private BrateLio.Ranger3* mp_R3;
    private CategoryMap* mp_cate;
    private CategoryParamStringMap* mp_map_Cata_ParamStr;
    private ParamPointerMap* mp_map_allPramPtr;

    /// <summary>
    /// Set by each connectCamera call; when false, the lifecycle methods skip every grab-thread
    /// step and the sleep-time accessors report UNKNOWN or 0.
    /// </summary>
    bool m_enable_CPP_Grab_thread = false;
    

    System.Threading.Thread m_Thread;
    GrabberThread mp_gt;

  #region private_object_locker_for_not_well_designed_function_in_C++ 
    /// <summary>
    /// stopCamera holds locker_GetData and startCamera holds locker_Start, so each of these calls
    /// runs one at a time against any other code taking the same lock.
    /// </summary>
    private readonly object locker_GetData = new object();
    private readonly object locker_Start = new object();
    #endregion private_object_locker_for_not_well_designed_function_in_C++ 

    /// <summary>
    /// Each pointer is nulled right after deletion, so a second call skips what is already freed.
    /// </summary>
    private void ReleaseNativeResources()
    {
      if (mp_R3 != null)
      {
        Module1.DeleteRanger(mp_R3, 1u);
        mp_R3 = null;
      }
      if (mp_cate != null)
      {
        Module1.DeleteCategoryMap(mp_cate, 1u);
        mp_cate = null;
      }
      if (mp_map_Cata_ParamStr != null)
      {
        Module1.DeleteCategoryParamStringMap(mp_map_Cata_ParamStr, 1u);
        mp_map_Cata_ParamStr = null;
      }
      if (mp_map_allPramPtr != null)
      {
        Module1.DeleteParamPointerMap(mp_map_allPramPtr, 1u);
        mp_map_allPramPtr = null;
      }
    }

    public CAM_STATUS isReady()
    {
      CAM_STATUS retVal = (CAM_STATUS)Module1.IsRangerReady(mp_R3);
      // GC.KeepAlive keeps this instance reachable until the native call has returned; every
      // native call below follows the same pattern.
      GC.KeepAlive(this);
      return retVal;
    }

    public CAM_STATUS connectCamera(bool enable_CPP_Grab_thread)
    {
      // The grab thread starts before the native connect, with REQ_Nothing set so run enters its
      // grab branch on its first pass.
      this.m_enable_CPP_Grab_thread = enable_CPP_Grab_thread;
      if (m_enable_CPP_Grab_thread)
      {
        mp_gt.sendRequest(RequireCode.REQ_Nothing);
        m_Thread = new System.Threading.Thread(mp_gt.run);
        m_Thread.Start();
      }


      CAM_STATUS retVal = (CAM_STATUS)Module1.ConnectRanger(mp_R3);
      GC.KeepAlive(this);
      return retVal;
    }

    public CAM_STATUS startCamera()
    {
        CAM_STATUS retVal;
        lock (locker_Start)
        {
            if (m_enable_CPP_Grab_thread)
            {
                // Replaces any pending stop request so the loop grabs again, then spins until run
                // has set its running flag before the native start.
                mp_gt.sendRequest(RequireCode.REQ_Nothing);
                while (!mp_gt.isRun()){
                    Module1.Sleep(0u);
                }
            }
            retVal = (CAM_STATUS)Module1.StartRanger(mp_R3);
        }
        GC.KeepAlive(this);
        return retVal;
    }

    public CAM_STATUS stopCamera()
    {
      CAM_STATUS retVal;
      lock (locker_GetData)
      {
        if (m_enable_CPP_Grab_thread)
        {
          // Only while continuously grabbing: REQ_STOP_CAMERA makes run clear its images and stop
          // calling the grab delegate, and the spin waits until the grabber reports no grab in
          // progress.
          if(Module1.GetRangerStatus(mp_R3) == (BrateLio.CAM_STATUS)CAM_STATUS.ALWAYS_GRAB)
          {
            mp_gt.sendRequest(RequireCode.REQ_STOP_CAMERA);
            while (!mp_gt.isFinishGrab()){
              Module1.Sleep(0u);
            }
          }
        }
        retVal = (CAM_STATUS)Module1.StopRanger(mp_R3);
        GC.KeepAlive(this);
      }
      return retVal;
    }

    public CAM_STATUS disconnectCamera()
    {
      if (m_enable_CPP_Grab_thread)
      {
        // REQ_QUIT_RUN makes run clear its images and leave its loop; isRun turns false only after
        // that, so this waits for the loop to end before the native disconnect.
        mp_gt.sendRequest(RequireCode.REQ_QUIT_RUN);
        while (mp_gt.isRun()){
          Module1.Sleep(0u);
        }
      }
      CAM_STATUS retVal = (CAM_STATUS)Module1.DisconnectRanger(mp_R3);
      GC.KeepAlive(this);
      return retVal;
    }

    public CAM_STATUS setGrabSleepTime(uint sleepTime)
    {
        CAM_STATUS retVal;
        // Without the grab thread nothing is stored and UNKNOWN is returned.
        if (m_enable_CPP_Grab_thread){
        mp_gt.setSleepTime(sleepTime);
            GC.KeepAlive(this);
            retVal = CAM_STATUS.All_OK;
        }
        else{
            retVal = CAM_STATUS.UNKNOWN;
        }
        return retVal;
    }

    public uint getGrabSleepTime()
    {
        uint retVal;
        if (m_enable_CPP_Grab_thread){
            // getSleepTime casts the stored uint to int and this casts it back, so a value such as
            // 3000000000 round-trips unchanged.
            int r =mp_gt.getSleepTime();
            GC.KeepAlive(this);
            retVal = (uint)r;
        }
        else{
            GC.KeepAlive(this);
            retVal = 0u;
        }
        return retVal;
    }

    public double getRectSpread()
    {
      double value = Module1.GetRangerRectSpread(mp_R3);
      GC.KeepAlive(this);
      return value;
    }

    public double getScaleY()
    {
      double value = Module1.GetRangerScaleY(mp_R3);
      GC.KeepAlive(this);
      return value;
    }

    public float getMissingData()
    {
      float value = Module1.GetRangerMissingData(mp_R3);
      GC.KeepAlive(this);
      return value;
    }

    public int getTimeOut()
    {
      int retVal = (int)Module1.GetRangerTimeOut(mp_R3);
      GC.KeepAlive(this);
      return retVal;
    }

    public bool getDoRectify()
    {
      bool retVal = Module1.GetRangerDoRectify(mp_R3);
      GC.KeepAlive(this);
      return retVal;
    }

    public int getBufferCount()
    {
      int retVal = (int)Module1.GetRangerBufferCount(mp_R3);
      GC.KeepAlive(this);
      return retVal;
    }

    public CAM_STATUS setCalibration_No()
    {
      CAM_STATUS retVal = (CAM_STATUS)Module1.SetRangerCalibrationOff(mp_R3);
      GC.KeepAlive(this);
      return retVal;
    }

    /// <summary>
    /// Forwards to exportConfiguretionFile; the path is passed through unchanged.
    /// </summary>
    public CAM_STATUS saveParameterToCSV(string do_not_use_any_more_replaced_by_exportConfiguretionFile)
    {
        return exportConfiguretionFile(do_not_use_any_more_replaced_by_exportConfiguretionFile);
    }

    /// <summary>
    /// Forwards to importConfiguretionFile; the path is passed through unchanged.
    /// </summary>
    public CAM_STATUS loadParameterFrCSV(String do_not_use_any_more_replaced_by_importConfiguretionFile)
    {
        return importConfiguretionFile(do_not_use_any_more_replaced_by_importConfiguretionFile);
    }

    public bool updateParamtersInfo()
    {
      // Refreshes both the parameter info maps and the pointer map; the result is true only when
      // both calls return All_OK.
      BrateLio.CAM_STATUS infoStatus = Module1.GetRangerParameterInfo(mp_R3, mp_cate, mp_map_Cata_ParamStr, true);
      BrateLio.CAM_STATUS ptrStatus = Module1.GetRangerParameterPointers(mp_R3, mp_map_allPramPtr, false);
      GC.KeepAlive(this);
      return infoStatus == ptrStatus && infoStatus == BrateLio.CAM_STATUS.All_OK;
    }

    public CAM_STATUS getStatus()
    {
        CAM_STATUS retVal = (CAM_STATUS)Module1.GetRangerStatus(mp_R3);
        GC.KeepAlive(this);
        return retVal;
    }

    public int getImgID()
    {
        int retVal = (int)Module1.GetRangerImageId(mp_R3);
        GC.KeepAlive(this);
        return retVal;
    }

    public Boolean isGrabbed()
    {
        // Reads the grabber's flag even when the grab thread is disabled; it turns true when an
        // image is stored and false when the list is cleared.
        Boolean retVal = mp_gt.isGrabbed();
        GC.KeepAlive(this);
        return retVal;
    }



    public CAM_STATUS deleteFileFromCamera(){
        CAM_STATUS retVal = (CAM_STATUS)Module1.DeleteRangerFileFromCamera(mp_R3);
        GC.KeepAlive(this);
        return retVal;
    }

    /// <summary>
    /// Only the disposing path does work: it asks run to quit, joins the thread if connectCamera
    /// started one, disposes the grabber and only then frees the native objects.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        mp_gt.sendRequest(RequireCode.REQ_QUIT_RUN);
        m_Thread?.Join();
        mp_gt.Dispose();
        ReleaseNativeResources();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
