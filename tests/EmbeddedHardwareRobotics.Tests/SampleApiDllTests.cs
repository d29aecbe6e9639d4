/*
 * Runs the Ranger3 and Trispector camera wrappers through connect, start, grab, stop and
 * disconnect, and checks the CAM_STATUS each step returns. Cycle holds the shared sequence and
 * takes each camera's methods as delegates, so both camera types walk through the same steps.
 * Every asynchronous check goes through the WaitFor polling helper. Further facts cover disposal
 * while grabbing, a CSV parameter round trip and starting before connecting.
 */
using System;
using System.IO;
using System.Threading;
using IXMELIO;
using IXMELIO.TRI;
using Xunit;

namespace EmbeddedHardwareRobotics.Tests
{
    /// <summary>
    /// IXMELIO 的 Ranger3 / TriSpector 包装类经 SICK SDK 替身（stubs/sdk/Sick）
    /// </summary>
    public class SampleApiDllTests
    {
        /// <summary>
        /// Polls up to 100 times at 20 ms intervals, about two seconds, and stops early once the
        /// condition holds; the final Assert reads the condition again, so a timeout fails the
        /// test.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(20);
            Assert.True(done());
        }

        // connect with the grab thread → start → images arrive and the ID counts → stop → disconnect
        static void Cycle(Func<bool, CAM_STATUS> connect, Func<CAM_STATUS> start, Func<CAM_STATUS> status, Func<bool> grabbed,
            Func<int> imgID, Func<CAM_STATUS> stop, Func<CAM_STATUS> disconnect)
        {
            Assert.Equal(CAM_STATUS.All_OK, connect(true));
            Assert.Equal(CAM_STATUS.All_OK, start());
            Assert.Equal(CAM_STATUS.ALWAYS_GRAB, status());
            WaitFor(grabbed);
            // The ID is read only after the first image is grabbed, and the next wait needs a
            // larger value, which shows the grab thread keeps delivering images after the first.
            int id = imgID();
            WaitFor(() => imgID() > id);
            Assert.Equal(CAM_STATUS.All_OK, stop());
            Assert.Equal(CAM_STATUS.CAM_IS_STOPPED, status());
            Assert.Equal(CAM_STATUS.All_OK, disconnect());
            // Disconnecting must also clear the grabbed flag, not just stop the camera.
            Assert.False(grabbed());
        }

        [Fact]
        public void Ranger3_ConnectStart_GrabsAndCountsImages_StopDisconnect()
        {
            using Ranger3 c = new Ranger3("127.0.0.1", true);
            Assert.Equal(CAM_STATUS.All_OK, c.isReady());
            Cycle(c.connectCamera, c.startCamera, c.getStatus, c.isGrabbed, c.getImgID, c.stopCamera, c.disconnectCamera);
        }

        [Fact]
        public void Trispector_ConnectStart_GrabsAndCountsImages_StopDisconnect()
        {
            using Trispector c = new Trispector("00:06:77:0a:0b:0c", false);
            Assert.Equal(CAM_STATUS.All_OK, c.isReady());
            Cycle(c.connectCamera, c.startCamera, c.getStatus, c.isGrabbed, c.getImgID, c.stopCamera, c.disconnectCamera);
        }

        // 采集线程在运行时释放：线程须先结束并释放缓存的图像
        [Fact]
        public void Dispose_WhileTheGrabThreadRuns_EndsItAndReleasesTheImages()
        {
            // No using here: Dispose is called by hand while both grab threads run, so the asserts
            // afterwards check that disposal itself ended them.
            Ranger3 r = new Ranger3("127.0.0.1", true);
            Trispector t = new Trispector("00:06:77:0a:0b:0c", false);
            r.connectCamera(true);
            t.connectCamera(true);
            r.startCamera();
            t.startCamera();
            WaitFor(r.isGrabbed);
            WaitFor(t.isGrabbed);
            r.Dispose();
            t.Dispose();
            Assert.False(r.isGrabbed());
            Assert.False(t.isGrabbed());
        }

        [Fact]
        public void Ranger3_SaveParameterToCSV_ThenLoadParameterFrCSV_AppliesTheFile()
        {
            // A Guid file name in the temp folder keeps parallel runs from sharing the file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            using Ranger3 camera = new Ranger3("127.0.0.1", true);
            camera.connectCamera(false);
            Assert.Equal(CAM_STATUS.All_OK, camera.saveParameterToCSV(path));
            // Replaces the saved BufferCount value with 7, so loading can only report 7 if it
            // actually applied the file.
            File.WriteAllText(path, File.ReadAllText(path).Replace("BufferCount," + camera.getBufferCount(), "BufferCount,7"));
            Assert.Equal(CAM_STATUS.All_OK, camera.loadParameterFrCSV(path));
            Assert.Equal(7, camera.getBufferCount());
            File.Delete(path);
            Assert.Equal(CAM_STATUS.ERROR_CSV_PATH, camera.loadParameterFrCSV(path));
        }

        [Fact]
        public void StartCamera_BeforeConnectCamera_ReturnsTheError()
        {
            using Ranger3 camera = new Ranger3("127.0.0.1", true);
            Assert.Equal(CAM_STATUS.ERROR_CAM_IS_DISCONNECTED, camera.startCamera());
            Assert.Equal(CAM_STATUS.CAM_IS_DISCONNECTED, camera.getStatus());
        }
    }
}
