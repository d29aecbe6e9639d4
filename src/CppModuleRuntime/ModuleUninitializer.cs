/*
 * A process-wide stack of EventHandler callbacks that runs them when the application domain
 * unloads or the process exits. The static constructor builds a single instance, whose constructor
 * hooks its own SingletonDomainUnload to both DomainUnload and ProcessExit. AddHandler pushes
 * callbacks under a shared lock, and the unload handler walks the stack under the same lock.
 * Because Stack enumerates from the top, handlers run in reverse order of registration, last added
 * first.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;

namespace CppModuleRuntime
{
	/// <exclude />
	internal class ModuleUninitializer : Stack
	{
		private static Object _lock;
		internal static ModuleUninitializer _ModuleUninitializer;

		[SecurityCritical]
		static unsafe ModuleUninitializer()
		{
			// The lock object is created before the instance so it exists before any AddHandler
			// call can use it.
			_lock = new Object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private unsafe ModuleUninitializer()
		{
			EventHandler autoRelease = null;
			autoRelease = new EventHandler(SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += autoRelease;
			AppDomain.CurrentDomain.ProcessExit += autoRelease;
		}

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				// Passing lockTaken lets the finally block release the monitor only if it was
				// actually acquired.
				Monitor.Enter(_lock, ref lockTaken);
				// Preparing the delegate at registration readies it to be invoked later inside the
				// constrained region during shutdown.
				RuntimeHelpers.PrepareDelegate(handler);
				this.Push(handler);
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(_lock);
			}
		}

		[System.Security.SecurityCritical]
		[System.Runtime.ConstrainedExecution.PrePrepareMethod]
		private void SingletonDomainUnload(Object source, EventArgs arguments)
		{
			IEnumerator enumerator = null;
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(_lock, ref lockTaken);
				enumerator = this.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						EventHandler delegateToken = (EventHandler)enumerator.Current;
						// An exception thrown by a handler leaves the loop and skips the remaining
						// handlers, while both finally blocks still dispose the enumerator and
						// release the lock.
						delegateToken(source, arguments);
					}
				}
				finally
				{
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
						disposable.Dispose();
				}
			}
			finally
			{
				if (lockTaken)
					System.Threading.Monitor.Exit(_lock);
			}
		}
	}

}
