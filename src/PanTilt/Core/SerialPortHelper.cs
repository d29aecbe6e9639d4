/*
 * Runs a serial link for the pan-tilt protocol. Open creates and opens the port on a worker thread
 * within a timeout, and each received chunk is appended under olock to one shared buffer. SendCmd
 * sends a command's packets one by one. For each packet it polls the buffer until the command
 * recognises its expected number of reply frames or the timeout passes. While waitReply is true
 * the buffer belongs to the running command; otherwise the receive handler passes it to PassiveCmd
 * for unsolicited frames.
 */
using PanTilt.Cmds;
using PanTilt.Entities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PanTilt.Core
{
    /// <summary>
    /// 串口帮助类
    /// </summary>
    class SerialPortHelper
    {
        /// <summary>
        /// 日志记录委托
        /// </summary>
        private Action<string> WriteLogAction = null;

        /// <summary>
        /// 串口实例
        /// </summary>
        private SerialPort serialPort = null;

        /// <summary>
        /// Backing field of waitReply. It is set through the property so that starting a wait also
        /// clears the buffer.
        /// </summary>
        private bool _waitReply = false;

        /// <summary>
        /// 波特率
        /// </summary>
        public int BaudRate { get; set; } = 9600;

        /// <summary>
        /// 奇偶校验
        /// </summary>
        public Parity Parity { get; set; } = Parity.None;

        /// <summary>
        /// 数据位
        /// </summary>
        public int DataBits { get; set; } = 8;

        // 保存上一帧的数据用于拼包操作，串口关闭的时候清除该数据
        List<byte> receiveDatas = new List<byte>();

        /// <summary>
        /// Guards receiveDatas between the receive thread and the parsers. It is also handed to
        /// CheckAndHandle and PassiveCmd so they can take the same lock.
        /// </summary>
        private readonly object olock = new object();

        /// <summary>
        /// Measures the gap since the last received chunk. Before the first chunk it is not running
        /// and reads 0.
        /// </summary>
        readonly Stopwatch stopwatch_DataReceived = new Stopwatch();

        #region 构造函数

        internal SerialPortHelper(Action<string> writeLog)
        {
            WriteLogAction = writeLog;
        }

        #endregion

        #region 记录日志

        public void WriteLog(string msg)
        {
            WriteLogAction?.Invoke(msg);
        }

        #endregion

        #region 属性

        /// <summary>
        /// 串口打开标志位
        /// </summary>
        public bool IsOpen => serialPort?.IsOpen ?? false;

        /// <summary>
        /// 最近一次发送时间
        /// </summary>
        public DateTime LastSendTime { get; set; }

        /// <summary>
        /// 当前指令是否有回复
        /// </summary>
        private bool waitReply
        {
            get
            {
                return _waitReply;
            }
            set
            {
                // Starting a wait drops anything already buffered, so only replies to the new
                // command are parsed, and it stamps LastSendTime. Ending a wait leaves the buffer
                // alone.
                if (value)
                {
                    lock (olock) receiveDatas.Clear();
                    LastSendTime = DateTime.Now;
                }

                _waitReply = value;
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <param name="portName">端口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="timeout">超时时间</param>
        internal async Task<bool> Open(string portName, int baudRate, int timeout = 1000)
        {
            // The worker is raced against timeout. The token stops the worker only if it has not
            // yet started, so the worker also checks it after Open and closes the port when the
            // caller has already given up.
            var cts = new CancellationTokenSource();
            var task = Task.Run(() =>
            {
                try
                {
                    // Bytes left from an earlier session are dropped before the new port is
                    // created.
                    receiveDatas.Clear();
                    BaudRate = baudRate;
                    serialPort = new SerialPort(portName, BaudRate, Parity, DataBits)
                    {
                        ReadTimeout = 500,
                        WriteTimeout = 500
                    };

                    serialPort.Open();
                    if (cts.IsCancellationRequested) { Close(); return false; }   // 已超时：调用方已报告失败，不留下打开的串口

                    // The receive handler is attached only after an open that succeeded and is
                    // still wanted.
                    serialPort.DataReceived += SerialPort_DataReceived;
                    return true;
                }
                catch
                {
                    // Any open failure, such as a missing or busy port, gives false instead of an
                    // exception.
                    return false;
                }
            }, cts.Token);

            if (await Task.WhenAny(task, Task.Delay(timeout)) == task)
            {
                return task.Result;
            }
            else
            {
                // On a timeout the caller gets false at once. A worker that finishes opening later
                // closes the port itself.
                cts.Cancel(); // 如果超时，则尝试取消任务
                Close();      // 关闭串口
                return false; // 返回失败
            }
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        internal void Close()
        {
            try
            {
                if (serialPort != null)
                {
                    serialPort?.Close();
                    serialPort?.Dispose();
                    // Clearing the flag lets the next synchronous command start. Setting it to
                    // false does not clear the buffer.
                    waitReply = false;
                }
            }
            catch (Exception e)
            {
                // Errors while closing are rethrown wrapped, so Close can throw to its callers.
                throw new Exception("Failed to close the serial port", e);
            }
        }

        /// <summary>
        /// 发送指令
        /// </summary>
        /// <typeparam name="T">发送指令的封装类型</typeparam>
        /// <param name="cmd">发送指令的基类</param>
        /// <returns>发送结果</returns>
        internal async Task<Result<T>> SendCmd<T>(BaseCmd<T> cmd)
        {
            // A synchronous command is refused at once while another is still waiting for its
            // reply. Asynchronous commands skip this check and never set the flag.
            if (!cmd.Async && waitReply) return await Task.Run(() => new Result<T>() { Success = false });

            if (serialPort?.IsOpen != true) // 判空是要用 ?.的 
            {
                // A port that is closed or was never opened is released, and the send fails
                // without writing.
                Close();
                return await Task.Run(() => new Result<T>() { Success = false });//进入异步保证异步方法的调用。
            }

            if (!cmd.Async) waitReply = true;

            Task<Result<T>> task = Task.Run(() =>
            {
                int sendPackagesIndex = 0;//增加循环控制变量，防止没有发送完数据就已经总计收包的数量
                List<byte[]> sendPackages = cmd.Send();
                T result = default;
                // The loop advances only when SendAndWaitForResponse increments the index, and it
                // also stops if the port closes.
                while (serialPort?.IsOpen == true && sendPackagesIndex < sendPackages.Count)
                {
                    if (!SendAndWaitForResponse(cmd, cmd.Timeout, cmd.RepeatCount, sendPackages, ref sendPackagesIndex, out result))
                    {
                        if (!cmd.Async) waitReply = false;
                        return new Result<T>() { Success = false, Value = result };//跳出循环
                    }
                }
                // SendStop clears the flag even when it is sent as an asynchronous command.
                if (!cmd.Async || cmd is SendStop) waitReply = false;

                // Value holds whatever the last packet's reply produced.
                return new Result<T>() { Success = sendPackagesIndex == sendPackages.Count, Value = result };   // 串口中途关闭则未发完
            });
            return await task;
        }

        /// <summary>
        /// 发送数据并等待回复
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="timeout"></param>
        /// <param name="repeatCount"></param>
        private bool SendAndWaitForResponse<T>(BaseCmd<T> cmd, int timeout, int repeatCount, List<byte[]> sendPackages, ref int sendPackagesIndex, out T result)
        {
            WriteLog("进入发送逻辑");
            if (serialPort == null || !serialPort.IsOpen)
            {
                WriteLog("串口异常 无法发送");
                Close();
                result = default;
                return false;
            }

            {
                // 发一帧的内容
                try
                {
                    byte[] bytes = sendPackages[sendPackagesIndex];
                    serialPort.Write(bytes, 0, bytes.Length);
                    WriteLog("发送：" + BitConverter.ToString(bytes));
                }
                catch (TimeoutException t)
                {
                    WriteLog("超时异常:" + t.Message);
                    result = default;
                    return false;
                }
                catch (Exception e)
                {
                    WriteLog("串口发送异常:" + e.Message);
                    result = default;
                    return false;
                }

                // The reply timeout counts from after the write, not from when SendCmd was called.
                DateTime starttime = DateTime.Now;//用来计算超时的
                int receiveFramesCount = 0;//识别接收帧结束 从而识别发送到一下条指令
                // 没有超时，尝试不断转化接收缓冲区数据并匹配接收类型
                try
                {
                    // Polls every 10 ms, and each successful CheckAndHandle counts one reply
                    // frame. The packet is done once ReceivePackageCount frames have matched; for
                    // example, with 2 expected frames the second match advances the index.
                    do
                    {
                        //每次等待10毫秒给对方反应时间
                        Thread.Sleep(10);
                        //匹配收到的帧是不是对应想要的响应帧
                        if (cmd.CheckAndHandle(olock, receiveDatas, out result))
                        {
                            receiveFramesCount++;
                            //如果收到的结果并且超过了接收帧的数量，那么说明这一帧对面回复完了
                            if (receiveFramesCount >= cmd.ReceivePackageCount)
                            {
                                //跳出循环
                                sendPackagesIndex++;
                                return true;
                            }
                        }
                    }
                    while (serialPort?.IsOpen == true && (DateTime.Now - starttime).TotalMilliseconds < timeout);
                }
                catch
                {
                    // An exception while parsing ends this packet as a failure, with no retry.
                    result = default;
                    return false;
                }

                // 超时检测
                if (repeatCount > 1)
                    return SendAndWaitForResponse(cmd, timeout, --repeatCount, sendPackages, ref sendPackagesIndex, out result);
                else
                    return false;
            }
        }

        /// <summary>
        /// Receives the lock and the shared buffer whenever data arrives while no reply is awaited.
        /// </summary>
        internal Action<object, List<byte>> PassiveCmd;
        /// <summary>
        /// 串口接收数据事件响应
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // SerialPort raises this event on its own worker thread, so the buffer is only changed
            // under olock.
            SerialPort serialPort = (SerialPort)sender;
            int bytesToRead = serialPort.IsOpen ? serialPort.BytesToRead : 0;
            if (bytesToRead > 0)
            {
                byte[] buf = new byte[bytesToRead];
                // Read may return fewer bytes than BytesToRead reported, so the array is shrunk to
                // the number actually read.
                Array.Resize(ref buf, serialPort.Read(buf, 0, bytesToRead));   // 只保留实际读到的字节

                lock (olock)
                {
                    // More than 3 seconds of silence means the buffered bytes belong to an earlier
                    // exchange, so they are discarded before the new chunk is appended.
                    if (stopwatch_DataReceived.ElapsedMilliseconds > 3000)
                        receiveDatas.Clear();
                    stopwatch_DataReceived.Restart();
                    WriteLog("接收：" + BitConverter.ToString(buf));
                    receiveDatas.AddRange(buf);
                }
                //该轴的查询命令都匹配不上，自动转发 比如说预置位 限位报警 等等
                if (!waitReply)
                {
                    // The buffer itself is passed outside the lock, together with olock, so the
                    // handler can lock it while parsing.
                    PassiveCmd?.Invoke(olock, receiveDatas);
                }

            }
        }

        #endregion
    }
}
