using System;
using cliext;

namespace IXMELIO.TRI
{
	internal partial class GrabberThread : IDisposable
	{
	private unsafe SickCam.Trispector* mp_tri;
	private readonly ImageDataList m_ImageData;
	private RequireCode m_req;
	private uint m_sleepTime;
	private bool m_IsGrabbed;
	private bool m_IsRun;
	private bool m_IsFinishGrab;
	private object locker_data;
	private object locker_req;
	private object locker_sleepTime;

	private void ReleaseImages()
	{
		_clear_and_break();
	}

	public void setSleepTime(uint sleepTime)
	{
		lock (locker_sleepTime)
		{
			this.m_sleepTime = sleepTime;
		}
	}

	public int getSleepTime()
	{
		lock (locker_sleepTime)
		{
			GC.KeepAlive(this);
			return (int)m_sleepTime;
		}
	}

	public bool sendRequest(RequireCode req)
	{
		lock (locker_req)
		{
			this.m_req = req;

			return true;
		}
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
		bool isGrabbed;
		lock (locker_data)
		{
			isGrabbed = (m_ImageData.empty()) ? false : true;
		}
		GC.KeepAlive(this);
		return isGrabbed;
	}

	protected bool _doRequest()
	{
		switch (this.m_req)
		{
			case RequireCode.REQ_QUIT_RUN: // reqest if finish while loop
			{
				return _clear_and_break();
			}
			case RequireCode.REQ_STOP_CAMERA:
			{
				_clear_and_break();
				break;
			}
			default: break;
		}
		return false;
	}

	protected bool _clear_and_break()
	{
		bool isCleared;
		lock (locker_data)
		{
			this.m_IsGrabbed = false;
			foreach (CSImgT ptr in this.m_ImageData)
			{
				if (ptr == null) continue;
				ptr.Dispose();
			}
			this.m_ImageData.clear();
			GC.Collect();
			GC.WaitForFullGCComplete();

			isCleared = this.m_ImageData.empty();
		}
		GC.KeepAlive(this);
		return isCleared;
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				ReleaseImages();
			}
			finally
			{
				m_ImageData.Dispose();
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
