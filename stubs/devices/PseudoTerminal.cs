// 替身（stand-in）：一根串口线。用 libc 的 posix_openpt 建一对伪终端，
// 项目代码把从端路径（PortName，如 /dev/pts/5）当串口名打开，设备替身读写主端。
using System;
using System.Runtime.InteropServices;

namespace Stubs.Devices
{
    public sealed class PseudoTerminal : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int fd; public short events; public short revents; }

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int poll(ref PollFd fds, uint nfds, int timeout);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);

        const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1;
        readonly int master, slave;
        volatile bool disposed;

        /// <summary>从端路径，交给项目代码当串口名</summary>
        public string PortName { get; }

        public PseudoTerminal()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new InvalidOperationException("posix_openpt failed: " + Marshal.GetLastWin32Error());
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            // 替身自己也开着从端：线路一开始就是原始模式（不回显、不转换），项目代码关口后主端也不会读到 EIO
            slave = open(PortName, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
        }

        /// <summary>等最多 timeoutMs 毫秒，读到的字节数；超时为 0</summary>
        public int Read(byte[] buffer, int timeoutMs)
        {
            if (disposed)
                return 0;
            PollFd p = new PollFd { fd = master, events = POLLIN };
            if (poll(ref p, 1, timeoutMs) <= 0 || (p.revents & POLLIN) == 0)
                return 0;
            long n = (long)read(master, buffer, (IntPtr)buffer.Length);
            return n > 0 ? (int)n : 0;
        }

        /// <summary>
        /// Bytes reach the other end at once: a pseudo-terminal stores a baud rate setting but,
        /// unlike a real serial line, does not pace data by it.
        /// </summary>
        public void Write(byte[] data)
        {
            if (!disposed)
                write(master, data, (IntPtr)data.Length);
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            close(slave);
            close(master);
        }
    }
}
