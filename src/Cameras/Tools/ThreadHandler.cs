/*
 * Runs an action on a background thread, waits up to the timeout and returns whether it ended in
 * time; the finally block signals even when the action throws.
 */
using System;
using System.Threading;

namespace Cameras.Tools
{
    public class ThreadHandler
    {
        public static bool ExecuteWithTimeout(ThreadStart action, TimeSpan timeout)
        {
            Thread thread = null;
            ManualResetEvent done = new ManualResetEvent(false);
            thread = new Thread( () =>
            {
                try
                {
                    action.Invoke();
                }
                finally
                {
                    done.Set();
                }
            } );
            // A background thread does not keep the process alive if the action never returns.
            thread.IsBackground = true;
            thread.Start();
            bool finished = done.WaitOne(timeout);
            // 超时后线程仍会置位，只在完成时释放
            if (finished) done.Dispose();
            if (!finished)
            {
                try
                {
                    thread.Abort();
                }
                catch
                {
                }
            }
            return finished;
        }
    }
}
