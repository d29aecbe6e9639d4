/*
 * Runs an image-grab loop on a thread that the caller starts, storing each non-null image from the
 * grab delegate in a list. Control comes through a single request field: REQ_Nothing grabs,
 * REQ_STOP_CAMERA clears the images and idles, and REQ_QUIT_RUN clears them and ends the loop. The
 * volatile flags m_IsRun, m_IsFinishGrab and m_IsGrabbed let the controlling thread spin-wait on
 * the loop state. locker_data guards the list and locker_sleepTime guards the pause between
 * passes.
 */
using System;
using BrateLio;
using IXMELIO.TRI;
using std;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using cliext;

#pragma warning disable 1591
#pragma warning disable 649

namespace IXMELIO
{
  internal class GrabberThread : IDisposable
  {
    private readonly ImageDataList m_ImageData = new ImageDataList();

    private readonly object locker_data = new object();
    private readonly object locker_req = new object();
    private readonly object locker_sleepTime = new object();

    private volatile RequireCode m_req;
    private uint m_sleepTime;
    private volatile bool m_IsGrabbed;
    private volatile bool m_IsRun;
    private volatile bool m_IsFinishGrab;

    private readonly Func<CSImgT> m_grab;

    public GrabberThread(Func<CSImgT> grab)
    {
      m_grab = grab;
      m_req = RequireCode.REQ_Nothing;
      // Default pause passed to Module1.Sleep after each loop pass.
      m_sleepTime = 50u;
      m_IsFinishGrab = true;
    }

    public void run()
    {
      m_IsRun = true;
      // Requests are checked both before and after each grab, so a stop or quit is acted on before
      // the next sleep.
      while (true)
      {
        if (_doRequest()) break;
        if (m_req == RequireCode.REQ_Nothing)
        {
          // False only while the grab delegate runs; stopCamera waits for it to be true again.
          m_IsFinishGrab = false;
          CSImgT img = m_grab();
          if (img != null)
          {
            lock (locker_data)
            {
              m_ImageData.Add(img);
              m_IsGrabbed = true;
            }
          }
          m_IsFinishGrab = true;
        }
        if (_doRequest()) break;
        Module1.Sleep((uint)getSleepTime());
      }
      // Clears once more on exit so no image stays in the list, and m_IsRun drops only after that.
      _clear_and_break();
      m_IsRun = false;
    }

    private void ReleaseImageData()
    {
      _clear_and_break();
    }

    public void setSleepTime(uint sleepTime)
    {
      lock (locker_sleepTime)
      {
        m_sleepTime = sleepTime;
      }
    }

    public int getSleepTime()
    {
      int retVal = -1;
      lock (locker_sleepTime)
      {
        retVal = (int)m_sleepTime;
      }
      return retVal;
    }

    public bool sendRequest(RequireCode req)
    {
      bool retVal = false;
      lock (locker_req)
      {
        // A later request overwrites any earlier one that the loop has not acted on yet; there is
        // no queue.
        m_req = req;
        retVal = true;
      }

      return retVal;
    }


    public bool isFinishGrab()
    {
      return m_IsFinishGrab;
    }

    public bool isRun()
    {
      return m_IsRun;
    }
    public bool isGrabbed()
    {
      return m_IsGrabbed;
    }

    protected bool _doRequest()
    {
      switch(m_req)
      {
        case RequireCode.REQ_QUIT_RUN:
          {
            // Returns true, which ends run, when the list is empty after clearing.
            return _clear_and_break();
          }
        case RequireCode.REQ_STOP_CAMERA:
          {
            _clear_and_break();
            break;
          }
        default:
          break;
      }
      return false;
    }


    protected bool _clear_and_break()
    {
      bool cleared;
      lock (locker_data)
      {
          m_IsGrabbed = false;
        foreach (CSImgT s in m_ImageData)
        {
          if (s!=null)
          {
            s.Dispose();
          }
        }
        m_ImageData.clear();
        System.GC.Collect();
        System.GC.WaitForFullGCComplete();
        cleared = m_ImageData.empty();
        
      }
      GC.KeepAlive(this);
      return cleared;
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The list itself is disposed even if clearing the images throws.
        try
        {
          ReleaseImageData();
        }
        finally
        {
          ((IDisposable)m_ImageData).Dispose();
        }
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

  }
}
