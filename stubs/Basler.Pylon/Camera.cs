// 替身（stand-in）：Basler pylon .NET SDK 的相机、查找器与取流器，只含 BaslerCamera 与 BaslerEnumerate 调用的成员。
// 设备由 SimulatedDevice 模拟；自由运行时按 ResultingFrameRate 出帧，触发模式（软件源）下每次软触发出一帧。
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Basler.Pylon
{
    public interface ICameraInfo
    {
        string this[string key] { get; }
        bool ContainsKey(string key);
    }

    public static class CameraFinder
    {
        /// <summary>已连接的设备</summary>
        public static List<ICameraInfo> Enumerate()
        {
            return SimulatedDevice.Devices.Where(i => i.Connected).Cast<ICameraInfo>().ToList();
        }
    }

    public class Camera : IDisposable
    {
        readonly SimulatedDevice device;

        public Camera(ICameraInfo info)
        {
            device = (SimulatedDevice)info;
            Parameters = new ParameterCollection(this, device);
            StreamGrabber = new StreamGrabber(this, device);
        }

        public bool IsOpen { get; private set; }
        public event EventHandler<EventArgs> ConnectionLost;
        public StreamGrabber StreamGrabber { get; }
        public ParameterCollection Parameters { get; }

        public void Open()
        {
            lock (device.Sync)
            {
                if (!device.Connected) throw new InvalidOperationException("The device has been removed.");
                if (device.Owner != null && device.Owner != this) throw new InvalidOperationException("The device is opened by another camera object.");
                device.Owner = this;
                IsOpen = true;
            }
        }

        public void Close()
        {
            StreamGrabber.Stop();
            lock (device.Sync)
            {
                if (device.Owner == this) device.Owner = null;
                IsOpen = false;
            }
        }

        /// <summary>关闭相机并释放设备</summary>
        public void Dispose() => Close();

        public void ExecuteSoftwareTrigger()
        {
            if (!IsOpen || !device.Connected) throw new InvalidOperationException("The camera is not open.");
            if (device.Enums["TriggerMode"] == "On" && device.Enums["TriggerSource"] == "Software")
                StreamGrabber.Trigger();
        }

        internal void OnConnectionLost()
        {
            StreamGrabber.Stop();
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }
    }

    public class StreamGrabber
    {
        readonly Camera camera;
        readonly SimulatedDevice device;
        readonly SemaphoreSlim triggers = new SemaphoreSlim(0);
        readonly ManualResetEventSlim stopped = new ManualResetEventSlim(true);
        Thread thread;
        long id;

        internal StreamGrabber(Camera camera, SimulatedDevice device)
        {
            this.camera = camera;
            this.device = device;
        }

        public event EventHandler<ImageGrabbedEventArgs> ImageGrabbed;

        /// <summary>
        /// Start ignores both arguments and always runs its own background loop that raises
        /// ImageGrabbed, which is pylon's behaviour for GrabLoop.ProvidedByStreamGrabber; pylon
        /// also supports a user-provided loop, which this stub cannot run.
        /// </summary>
        public void Start(GrabStrategy strategy, GrabLoop grabLoop)
        {
            if (!camera.IsOpen) throw new InvalidOperationException("The camera is not open.");
            if (!stopped.IsSet) return;
            while (triggers.CurrentCount > 0) triggers.Wait(0);
            stopped.Reset();
            thread = new Thread(Loop) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            if (stopped.IsSet) return;
            stopped.Set();
            if (Thread.CurrentThread != thread) thread.Join();
        }

        internal void Trigger() => triggers.Release();

        void Loop()
        {
            while (!stopped.IsSet)
            {
                if (device.Enums["TriggerMode"] == "On")
                {
                    // 等待触发
                    if (!triggers.Wait(20)) continue;
                }
                else if (stopped.Wait(TimeSpan.FromSeconds(1 / device.ResultingFrameRate)))
                    break;
                if (stopped.IsSet) break;
                ImageGrabbed?.Invoke(this, new ImageGrabbedEventArgs(device.Grab(++id)));
            }
        }
    }

    public class ImageGrabbedEventArgs : EventArgs
    {
        public ImageGrabbedEventArgs(GrabResult grabResult) { GrabResult = grabResult; }
        public GrabResult GrabResult { get; }
    }

    public class GrabResult
    {
        public bool GrabSucceeded { get; init; }
        public PixelType PixelTypeValue { get; init; }
        public int Width { get; init; }
        public int Height { get; init; }
        public long Timestamp { get; init; }
        public object PixelData { get; init; }
        public long ID { get; init; }
    }
}
