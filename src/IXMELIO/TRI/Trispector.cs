/*
 * Wraps a native camera object held through a raw pointer, optionally paired with a managed worker
 * thread that grabs images. The constructor creates the native object and a GrabberThread whose
 * grab callback is GrabOne. connectCamera can start a thread running the worker's run method
 * before connecting. Start, stop and disconnect send request codes to the worker and spin with
 * Thread.Sleep(0) until it reports the matching state, and only then make the native call. Dispose
 * asks the worker to quit, joins the thread, disposes the worker and frees the native object. Most
 * calls end with GC.KeepAlive(this), so the object stays reachable until the native call that uses
 * its pointer has returned.
 */
using System;
using System.Threading;

namespace IXMELIO.TRI
{
	public class Trispector : IDisposable
	{
		private unsafe SickCam.Trispector* mp_tri;
		/// <summary>
		/// Set by connectCamera. When false, no worker thread is started, the worker handshakes are
		/// skipped, and the sleep-time accessors return UNKNOWN or 0.
		/// </summary>
		private bool m_enable_CPP_Grab_thread;
		private System.Threading.Thread m_Thread;
		private GrabberThread mp_gt;
		/// <summary>
		/// locker_GetData serializes stopCamera and locker_Start serializes startCamera.
		/// </summary>
		private object locker_GetData = new object();
		private object locker_Start = new object();

		public unsafe Trispector(string ip_mac, bool isIP)
		{
			mp_tri = Module1.NewTrispector(ip_mac, isIP);
			mp_gt = new GrabberThread(GrabOne);
		}

		private unsafe CSImgT GrabOne()
		{
			ushort[] range; int width, height; long id;
			// Returns null unless the native status is All_OK, in which case the out values are
			// discarded.
			return Module1.GetTrispectorImage(mp_tri, out range, out width, out height, out id) == SickCam.CAM_STATUS.All_OK
				? new CSImgT(id, width, height, range) : null;
		}

		private unsafe void ReleaseNative()
		{
			if (mp_tri != null) {
				// The field is nulled before the delete, so a repeated call finds null and deletes
				// nothing.
				SickCam.Trispector* ptr = mp_tri;
				mp_tri = null;
				if (ptr != null) Module1.DeleteTrispector(ptr, 1u);
			}
		}

		public unsafe CAM_STATUS isReady()
		{
			CAM_STATUS result = (CAM_STATUS)Module1.IsTrispectorReady(mp_tri);
			GC.KeepAlive(this);
			return result;
		}


		public unsafe CAM_STATUS connectCamera(bool enable_CPP_Grab_thread)
		{
			this.m_enable_CPP_Grab_thread = enable_CPP_Grab_thread;
			if (m_enable_CPP_Grab_thread) {
				// A neutral request is queued before the thread starts, so run begins without a
				// pending stop or quit.
				mp_gt.sendRequest(RequireCode.REQ_Nothing);
				m_Thread = new System.Threading.Thread(
					new System.Threading.ThreadStart(mp_gt.run)
				);
				m_Thread.Start();
			}
			CAM_STATUS result = (CAM_STATUS)Module1.ConnectTrispector(mp_tri);
			GC.KeepAlive(this);
			return result;
		}

		public unsafe CAM_STATUS startCamera()
		{
			CAM_STATUS result;
			lock (locker_Start)
			{
				if (this.m_enable_CPP_Grab_thread) 
				{
					mp_gt.sendRequest(RequireCode.REQ_Nothing);

					// The native start is issued only after the worker reports that it is running.
					while (mp_gt.isRun() == false) 
					{
						Thread.Sleep(0);
					}

				}
				result = (CAM_STATUS)Module1.StartTrispector(mp_tri);
			}
			GC.KeepAlive(this);
			return result;
		}

		public unsafe CAM_STATUS stopCamera()
		{
			CAM_STATUS result;
			lock (locker_GetData)
			{
				// The worker handshake happens only while the stream is on; otherwise the native
				// stop is called directly.
				if (this.m_enable_CPP_Grab_thread 
					&& (Module1.GetTrispectorStatus(mp_tri) == SickCam.CAM_STATUS.StreamOn) )
				{
					mp_gt.sendRequest(RequireCode.REQ_STOP_CAMERA);
					while (mp_gt.isFinishGrab() == false) 
					{
						Thread.Sleep(0);
					}
				}
				result = (CAM_STATUS)Module1.StopTrispector(mp_tri);
			}
			GC.KeepAlive(this);
			return result;
		}

		public unsafe CAM_STATUS disconnectCamera()
		{
			if (this.m_enable_CPP_Grab_thread) {
				mp_gt.sendRequest(RequireCode.REQ_QUIT_RUN);
				// Waits until the worker leaves its run loop before disconnecting natively.
				while (mp_gt.isRun()) {
					Thread.Sleep(0);
				}
			}
			CAM_STATUS result = (CAM_STATUS)Module1.DisconnectTrispector(mp_tri);
			GC.KeepAlive(this);
			return result;
		}

		public CAM_STATUS setGrabSleepTime(uint sleepTime)
		{
			if (this.m_enable_CPP_Grab_thread) {
				mp_gt.setSleepTime(sleepTime);
				GC.KeepAlive(this);
				return CAM_STATUS.All_OK;
			}
			return CAM_STATUS.UNKNOWN;
		}
		public uint getGrabSleepTime()
		{
			if (this.m_enable_CPP_Grab_thread) {
				uint result = (uint)mp_gt.getSleepTime();
				GC.KeepAlive(this);
				return result;
			}
			GC.KeepAlive(this);
			return 0;
		}

		public unsafe double getScaleY()
		{
			double result = Module1.GetTrispectorScaleY(mp_tri);
			GC.KeepAlive(this);
			return result;
		}

		public unsafe int getTimeOut()
		{
			uint result = Module1.GetTrispectorTimeOut(mp_tri);
			GC.KeepAlive(this);
			// The unsigned value is cast to int, so 4294967295 becomes -1.
			return (int)result;
		}

		public unsafe int getBufferCount()
		{
			uint result = Module1.GetTrispectorBufferCount(mp_tri);
			GC.KeepAlive(this);
			return (int)result;
		}

		public unsafe CAM_STATUS getStatus()
		{
			SickCam.CAM_STATUS result = Module1.GetTrispectorStatus(mp_tri);
			GC.KeepAlive(this);
			return (CAM_STATUS)result;
		}

		public unsafe int getImgID()
		{
			int result = (int)Module1.GetTrispectorImageId(mp_tri);
			GC.KeepAlive(this);
			return result;
		}

		public bool isGrabbed()
		{
			bool result = mp_gt.isGrabbed();
			GC.KeepAlive(this);
			return result;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				mp_gt.sendRequest(RequireCode.REQ_QUIT_RUN);
				// The null check covers the case where connectCamera never started a thread.
				m_Thread?.Join();
				mp_gt.Dispose();
				// The native object is freed only after the thread has been joined, so GrabOne,
				// which reads mp_tri, is no longer running.
				ReleaseNative();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
