// 替身（stand-in）：Sapera LT 的 SapAcqToBuf 传输（采集资源 → 缓冲）及其事件类型。
// Grab 启动采集线程，约 50 帧/秒写入缓冲的下一帧并发出 EndOfFrame 事件（EventCount 从 1 起每帧加 1）；Freeze 停止，Wait 等线程结束。
using System;
using System.Threading;

namespace DALSA.SaperaLT.SapClassBasic
{
    public class SapXferPair
    {
        public enum XferEventType { EndOfFrame }

        public XferEventType EventType { get; set; }
    }

    public class SapXferNotifyEventArgs : EventArgs
    {
        public bool Trash { get; internal set; }

        public SapXferPair.XferEventType EventType { get; internal set; }

        public int EventCount { get; internal set; }
    }

    public delegate void SapXferNotifyHandler(object sender, SapXferNotifyEventArgs args);

    public class SapAcqToBuf : IDisposable
    {
        readonly SapBuffer buffer;
        Thread thread;
        volatile bool running;
        bool created;

        public SapAcqToBuf(SapAcquisition acquisition, SapBuffer buffer)
        {
            // The acquisition argument is ignored in this stub, whereas the Sapera LT SapAcqToBuf
            // takes its frames from that acquisition resource.
            this.buffer = buffer;
        }

        public SapXferPair[] Pairs { get; } = { new SapXferPair() };

        public event SapXferNotifyHandler XferNotify;

        public object XferNotifyContext { get; set; }

        public bool Create() => created = buffer.Initialized;

        public bool Grab()
        {
            if (!created || running) return false;
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = "SapAcqToBuf" };
            thread.Start();
            return true;
        }

        public bool Freeze()
        {
            running = false;
            return true;
        }

        public bool Wait(int timeoutMs) => thread == null || thread == Thread.CurrentThread || thread.Join(timeoutMs);

        public bool Destroy()
        {
            Freeze();
            Wait(5000);
            created = false;
            return true;
        }

        public void Dispose() => Destroy();

        void Run()
        {
            for (int frame = 0; running; frame++)
            {
                buffer.Write(frame);
                // Trash is never set here, so every event reports a normal buffer; Sapera LT can
                // flag transfers that went to the trash buffer.
                XferNotify?.Invoke(this, new SapXferNotifyEventArgs { EventType = Pairs[0].EventType, EventCount = frame + 1 });
                Thread.Sleep(20);
            }
        }
    }
}
