/*
 * Owns one serial port and runs request/response exchanges with the device over it in two modes.
 * SendCmd writes each package of a command, then waits on a monitor until the DataReceived handler
 * has appended bytes to the shared receiveDatas buffer and pulsed; the command then checks and
 * decodes that buffer. SendCmdFast instead detaches the handler and polls the port directly
 * through SendAndWaitRead. The waitReply flag decides where incoming bytes go: to the waiting
 * sender when set, otherwise to the PassiveCmd callback.
 */
using Singlechips.Cmd;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Singlechips
{
    internal class SerialPortHelper
    {
        private SerialPort serialPort;
        private bool _waitReply;
        /// <summary>
        /// Setting this to true empties the buffer under the data lock and stamps LastSendTime, so
        /// leftover bytes from earlier traffic are not matched as the reply. Setting it to false
        /// leaves the buffer as it is.
        /// </summary>
        private bool waitReply
        {
            get => _waitReply;
            set
            {
                if (value)
                {
                    lock (_olockDatas)
                    {
                        receiveDatas.Clear();
                    }
                    LastSendTime = DateTime.Now;
                }
                _waitReply = value;
            }
        }

        /// <summary>
        /// Filled by the DataReceived handler and cleared under _olockDatas. That same lock object
        /// is handed to commands and PassiveCmd so they can lock around the list too.
        /// </summary>
        private List<byte> receiveDatas = new List<byte>();

        private readonly object _olockDatas = new object();//数据锁lock对象
        private readonly object _olockReceiveds = new object();//命令响应锁lock对象
        /// <summary>
        /// Times the gap between DataReceived events. If more than 3000 ms pass, the buffer is
        /// emptied before new bytes are added, so a reply is not joined onto stale fragments.
        /// </summary>
        private readonly Stopwatch stopwatch_DataReceived = new Stopwatch();

        /// <summary>
        /// 指示串口是否已打开
        /// </summary>
        public bool IsOpen => serialPort?.IsOpen ?? false;

        /// <summary>
        /// 获取最后一次发送数据的时间
        /// </summary>
        public DateTime LastSendTime { get; set; }

        /// <summary>
        /// 被动指令
        /// </summary>
        internal Action<object, List<byte>> PassiveCmd;

        public int BaudRate { get; set; } = 115200;

        internal SerialPortHelper() { }

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="baudRate"></param>
        /// <returns></returns>
        internal async Task<bool> Open(string portName, int baudRate,int timeout = 1000)
        {
            if (string.IsNullOrWhiteSpace(portName))
                throw new ArgumentException("端口名称不能为空", nameof(portName));

            if (baudRate <= 0)
                throw new ArgumentException("波特率必须大于0", nameof(baudRate));

            // 关闭之前的实例
            Close();

            // The 50 ms write timeout makes a stalled Write in SendAndWaitForResponse throw
            // quickly, which is then reported as a failed send.
            var newSerialPort = new SerialPort(portName, baudRate)
            {
                ReadTimeout = 50,
                WriteTimeout = 50,
            };

            // Open runs on a worker task so that a hanging call can be bounded by timeout. On
            // timeout the port object is disposed and false is returned without awaiting that
            // task.
            var openTask = Task.Run(() => newSerialPort.Open());

            // 带超时的异步等待
            if (await Task.WhenAny(openTask, Task.Delay(timeout)) != openTask)
            {
                Debug.WriteLine($"打开串口 {portName} 超时 ({timeout}ms)");
                // 清理未完成的串口操作
                newSerialPort.Dispose();
                return false;
            }

            // 检查操作结果
            if (openTask.IsFaulted)
            {
                Debug.WriteLine($"打开串口 {portName} 失败: {openTask.Exception?.GetBaseException().Message}");
                newSerialPort.Dispose();
                return false;
            }
            

            // Handlers are attached only after a successful open, and the buffer is emptied so
            // that no bytes from a previous port carry over.
            lock (_olockDatas)
            {
                receiveDatas?.Clear();
                newSerialPort.DataReceived += SerialPort_DataReceived;
                newSerialPort.ErrorReceived += SerialPort_ErrorReceived;

                serialPort = newSerialPort;
            }

            Debug.WriteLine($"成功打开串口 {portName} @ {baudRate} bps");
            return true;
        }

        private void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            Debug.WriteLine(e.ToString());
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        internal void Close()
        {
            try
            {
                // Resetting waitReply lets a later non-async SendCmd proceed instead of being
                // refused. Any failure while closing is rethrown wrapped.
                if (serialPort != null)
                {
                    serialPort?.Close();
                    serialPort?.Dispose();

                    waitReply = false;
                    serialPort = null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to close the serial port", ex);
            }
        }

        /// <summary>
        /// 向设备发送命令
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cmd"></param>
        /// <returns></returns>
        internal async Task<Result<T>> SendCmd<T>(BaseCmd<T> cmd)
        {
            // Only one non-async command can wait at a time; a second one fails at once with a
            // default value instead of queuing.
            if (!cmd.Async && waitReply)
                return await Task.Run(() => new Result<T>(false, default));

            if (serialPort?.IsOpen != true)
            {
                Close();
                return await Task.Run(() => new Result<T>(false, default));
            }

            if (!cmd.Async)
                waitReply = true;

            // Each successful SendAndWaitForResponse advances sendPackagesIndex by one. If the
            // port closes partway, the loop ends early and the final comparison reports failure:
            // for example, 2 of 3 packages sent gives Success false with the last decoded value.
            var task = Task.Run(() =>
            {
                var sendPackagesIndex = 0;
                var packages = cmd.Send();
                T result = default(T);

                while (serialPort?.IsOpen == true && sendPackagesIndex < packages.Count)
                {
                    if (!SendAndWaitForResponse(cmd, cmd.Timeout, cmd.RepeatCount, packages, ref sendPackagesIndex, out result))
                    {
                        if (!cmd.Async)
                            waitReply = false;

                        return new Result<T>(false, result);
                    }
                }

                // A SendStop command clears the flag even when it is async, which sends later
                // incoming bytes back to PassiveCmd.
                if (!cmd.Async || cmd is SendStop)
                    waitReply = false;

                return new Result<T>(sendPackagesIndex == packages.Count, result);
            });

            return await task;
        }

        /// <summary>
        /// With the handler detached, incoming bytes stay in the port for SendAndWaitRead to read
        /// directly, and the finally block reattaches the handler afterwards. Any exception ends in
        /// Success false, including cancellation thrown by SendAndWaitRead or an empty package list
        /// reaching packages[0].
        /// </summary>
        internal Task<Result<T>> SendCmdFast<T>(BaseCmd<T> cmd, CancellationToken cancellationToken = default)
        {
            return Task.Run(() =>
            {
                try
                {
                    // 只屏蔽波形接收，不影响其他响应
                    serialPort.DataReceived -= SerialPort_DataReceived;

                    List<byte[]> packages = cmd.Send();

                    // 批量发送并实时检查
                    int totalPackages = packages.Count;
                    int sentPackages = 0;
                    T result = default(T);

                    do
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return new Result<T>(false, default);
                        }
                        var package = packages[sentPackages];
                        LastSendTime = DateTime.Now;
                        var response = SendAndWaitRead(package, cmd.ReceiveLength, cmd.Timeout, cmd.RepeatCount, cancellationToken);
                        // Each package must pass Check before Handle runs. The first failing
                        // package stops the batch, and only the last package's Handle result is
                        // returned.
                        if (!cmd.Check(response))
                        {
                            return new Result<T>(false, default);
                        }
                        result = cmd.Handle(response);
                        sentPackages++;
                    }
                    while (sentPackages < totalPackages);
                    return new Result<T>(true, result);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                    return new Result<T>(false, default);
                }
                finally
                {
                    // 批量完成后清理
                    if (serialPort != null)
                        serialPort.DataReceived += SerialPort_DataReceived;
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Writes one package, then waits in slices of up to 1000 ms and checks the buffer after
        /// every wake-up or slice timeout. Because of that slice cap, a pulse that fires before
        /// Wait is entered still has its bytes checked within a second.
        /// </summary>
        private bool SendAndWaitForResponse<T>(BaseCmd<T> cmd, int timeout, int repeatCount, List<byte[]> sendPackages, ref int sendPackagesIndex, out T result)
        {
            if (serialPort == null || !serialPort.IsOpen)
            {
                Close();
                result = default;
                return false;
            }
            try
            {
                var buf = sendPackages[sendPackagesIndex];
                serialPort.Write(buf, 0, buf.Length);
                Debug.WriteLine($"Name  " + cmd.GetType().Name + " ========================================== " + Environment.NewLine
                    + $"Send       buf:{BitConverter.ToString(buf).Replace("-", " ")}");
            }
            catch (TimeoutException)
            {
                result = default;
                return false;
            }
            catch
            {
                result = default;
                return false;
            }

            var dateStart = DateTime.Now;
            var receivedCount = 0;

            try
            {
                do
                {
                    lock (_olockReceiveds)
                    {
                        Monitor.Wait(_olockReceiveds, 1000);
                    }
                    //判断响应值与处理
                    if (cmd.CheckAndHandle(_olockDatas, receiveDatas, out result))
                    {
                        // A command that expects several reply packets needs ReceivePackageCount
                        // passing checks before the index advances; a count of 2 needs two passing
                        // CheckAndHandle calls within the timeout.
                        receivedCount++;
                        if (receivedCount >= cmd.ReceivePackageCount)
                        {
                            sendPackagesIndex++;
                            return true;
                        }
                    }
                }
                while ((serialPort?.IsOpen ?? false) && (DateTime.Now - dateStart).TotalMilliseconds < timeout);
            }
            catch
            {
                result = default;
                return false;
            }

            // When the full timeout passes without enough replies, the same package is written
            // again with one fewer try, so repeatCount 3 allows up to three writes. A failed write
            // returns false at once, with no retry.
            if (repeatCount > 1)
                return SendAndWaitForResponse(cmd, timeout, --repeatCount, sendPackages, ref sendPackagesIndex, out result);

            return false;
        }

        /// <summary>
        /// Writes buf and polls BytesToRead until exactly length bytes are collected, reading no
        /// more than is still needed. Each try gets timeout ms; when it expires, the partial data
        /// is discarded and the next try writes buf again, so after repeatCount failed tries an
        /// empty list is returned. For example, with length 8, a read of 5 bytes followed by a read
        /// of 3 fills it.
        /// </summary>
        private List<byte> SendAndWaitRead(byte[] buf, int length, int timeout, int repeatCount, CancellationToken cancellationToken = default)
        {
            List<byte> data = new List<byte>();
            int bytesRead = 0;
            DateTime start = DateTime.UtcNow;

            for (int repeat = 0; repeat < repeatCount && bytesRead < length; repeat++)
            {
                serialPort.Write(buf, 0, buf.Length);

                while (bytesRead < length)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(); // 中断读取操作
                    }

                    // 检查超时
                    if ((DateTime.UtcNow - start).TotalMilliseconds > timeout)
                    {
                        data.Clear();
                        bytesRead = 0;
                        start = DateTime.UtcNow; // 重置超时计时
                        break;
                    }

                    var available = serialPort.BytesToRead;
                    if (available > 0)
                    {
                        int needBytes = length - bytesRead;
                        int readSize = Math.Min(available, needBytes);
                        byte[] buffer = new byte[readSize];
                        serialPort.Read(buffer, 0, readSize);
                        Debug.WriteLine($"Response   buf:{BitConverter.ToString(buffer).Replace("-", " ")}");
                        data.AddRange(buffer);
                        bytesRead += buffer.Length;
                    }
                    else
                    {
                        Thread.Sleep(1); // 短暂等待新数据
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// 串口接收事件，同时也是用于判断象素点响应值的委托
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads everything available at once. PassiveCmd is given the live list and the lock
            // object rather than a copy, so locking is left to the callback.
            var sp = (SerialPort)sender;
            var available = sp.IsOpen ? sp.BytesToRead : 0;

            if (available > 0)
            {
                var buf = new byte[available];
                try
                {
                    sp.Read(buf, 0, available);
                }
                catch
                {
                    return;// 这些字节已被快速收发（SendCmdFast）直接读走，或串口正被关闭
                }

                lock (_olockDatas)
                {
                    if (stopwatch_DataReceived.ElapsedMilliseconds > 3000)
                        receiveDatas.Clear();
                    stopwatch_DataReceived.Restart();

                    receiveDatas.AddRange(buf);
                }

                Debug.WriteLine($"Response   buf:{BitConverter.ToString(buf).Replace("-", " ")}");

                // While a non-async command waits, the bytes are left for SendAndWaitForResponse
                // and the waiting thread is woken instead.
                if (!waitReply)
                {
                    PassiveCmd?.Invoke(_olockDatas, receiveDatas);
                }
                else
                {
                    lock (_olockReceiveds)
                    {
                        Monitor.Pulse(_olockReceiveds);
                    }
                }
            }
        }
    }
}
