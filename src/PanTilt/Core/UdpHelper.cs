    /*
     * Runs a UDP link to the device. Open connects and starts a background receive thread that
     * appends every datagram to one shared byte buffer guarded by olock. SendCmd drives a command:
     * it asks the command for its packages, sends each one, and polls the buffer through
     * BaseCmd.CheckAndHandle until enough matching replies arrive or the timeout and retries run
     * out. While a synchronous command is in flight, the waitReply flag keeps the receive thread
     * from passing data to PassiveCmd; the rest of the time each datagram is offered to that
     * handler. Open must succeed before SendCmd, and Close ends the receive loop by making IsOpen
     * false.
     */
    using PanTilt.Cmds;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    namespace PanTilt.Core
    {
        /// <summary>
        /// UDP操作工具类。
        /// </summary>
        internal class UdpHelper
        {
            #region 变量

            /// <summary>
            /// Shared by the receive thread, the polling sender and PassiveCmd; appends and
            /// CheckAndHandle's search-and-remove both happen under olock.
            /// </summary>
            private List<byte> receiveDatas = new List<byte>();

            private readonly object olock = new object();   // unity对线程处理有限制，改用lock

            /// <summary>
            /// Measures the time since the last datagram; it does not run until the first datagram
            /// arrives, so that first arrival never clears the buffer.
            /// </summary>
            private readonly Stopwatch stopwatch_DataReceived = new Stopwatch();    // 接收数据timer

            private Action<string> WriteLogAction;

            #endregion 变量

            #region 构造函数

            internal UdpHelper(Action<string> writeLog)
            {
                this.WriteLogAction = writeLog;
            }

            #endregion 构造函数

            #region 方法

            /// <summary>
            /// Does nothing when no log action was supplied.
            /// </summary>
            public void WriteLog(string msg)
            {
                this.WriteLogAction?.Invoke(msg);
            }

            /// <summary>
            /// For a UdpClient, Connect only sets the default remote endpoint, so Connected becomes
            /// true without any reply from the device.
            /// </summary>
            public bool IsOpen => this.udpClient != null && this.udpClient.Client != null && this.udpClient.Client.Connected;

            public DateTime LastSendTime { get; set; }

            #endregion 方法

            #region 连接和关闭

            /// <summary>
            /// 打开连接。会开一个接收线程。
            /// </summary>
            internal async Task<bool> Open(string ip, int port, int timeout = 1000)
            {
                // The token is checked inside the task after Connect, so a connect that finishes
                // after the timeout closes itself instead of leaving a live client and thread
                // behind.
                var cts = new CancellationTokenSource();
                var task = Task.Run(() =>
                {
                    try
                    {
                        receiveDatas.Clear();
                        udpClient = new UdpClient();
                        // When idle, Receive throws a SocketException every 500 ms, which lets
                        // ReceiveLoop re-check IsOpen.
                        udpClient.Client.ReceiveTimeout = 500;
                        udpClient.Connect(ip, port);
                        if (cts.IsCancellationRequested) { Close(); return false; }   // 已超时：调用方已报告失败，不留下连接
                        receiveThread = new Thread(ReceiveLoop) { IsBackground = true };
                        receiveThread.Start();
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }, cts.Token);

                // Races the connect task against a delay of timeout milliseconds; with the default
                // 1000, a Connect still running after one second gives false.
                if (await Task.WhenAny(task, Task.Delay(timeout)) == task)
                {
                    return task.Result;
                }
                else
                {
                    // 超时则取消任务
                    cts.Cancel();
                    // Close may run both here and inside the late task; it skips the client
                    // teardown when udpClient is already null.
                    Close();
                    return false;
                }
            }

            /// <summary>
            /// 关闭（不在使用）UDP连接。
            /// </summary>
            internal void Close()
            {
                try
                {
                    if (udpClient != null)
                    {
                        udpClient.Close();
                        udpClient.Dispose();
                        udpClient = null;
                        // Clearing the flag lets the next synchronous SendCmd proceed and lets
                        // received data reach PassiveCmd again.
                        waitReply = false; // 不再等待响应
                    }
                    // The thread is not joined; it exits by itself once IsOpen turns false or the
                    // disposed socket throws.
                    receiveThread = null;
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to close the udp client", ex);
                }
            }

            #endregion 连接和关闭

            private UdpClient udpClient;
            private Thread receiveThread;

            /// <summary>
            /// 循环接收数据。
            /// </summary>
            private void ReceiveLoop()
            {
                IPEndPoint ipep = new IPEndPoint(IPAddress.Any, 0);
                while (IsOpen)
                {
                    try
                    {
                        // 阻塞接收消息
                        byte[] buf = udpClient.Receive(ref ipep);
                        if (buf != null && buf.Length > 0)
                        {
                            lock (this.olock)
                            {
                                // A gap of more than 3000 ms since the previous datagram discards
                                // leftover bytes before the new ones are appended.
                                if (this.stopwatch_DataReceived.ElapsedMilliseconds > 3000) this.receiveDatas.Clear();
                                this.stopwatch_DataReceived.Restart();
                                WriteLog("接收：" + BitConverter.ToString(buf));
                                this.receiveDatas.AddRange(buf);
                            }

                            // 被动响应
                            if (!this.waitReply)
                            {
                                // Called outside the lock with the lock object and the live
                                // buffer, so the handler has to lock by itself, as CheckAndHandle
                                // does.
                                this.PassiveCmd?.Invoke(this.olock, this.receiveDatas);
                            }
                        }
                    }
                    catch (SocketException)
                    {
                        // A receive timeout on a socket that is still open just loops again.
                        if (!IsOpen) return;    // 说明关闭了
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        this.WriteLog("UDP接收异常:" + ex.Message);
                    }
                }
            }

            #region SendCmd

            private bool _waitReply = false; // 发送为同步时，会开启waitReply;发送为异步时不会;当接受到响应时，或发送超时，再次将值设为false;

            private bool waitReply
            {
                get { return this._waitReply; }
                set
                {
                    // Raising the flag clears the buffer first, so replies are searched only in
                    // data that arrives after this send begins, and it stamps LastSendTime.
                    if (value)
                    {
                        lock (this.olock) receiveDatas.Clear();    // 清理上次接收
                        this.LastSendTime = DateTime.Now;
                    }
                    this._waitReply = value;
                }
            }

            internal async Task<Entities.Result<T>> SendCmd<T>(BaseCmd<T> cmd)
            {
                // Only one synchronous command at a time: a second one returns failure at once
                // instead of waiting, while asynchronous commands skip this gate.
                if (!cmd.Async && waitReply) return await Task.Run(() => new Entities.Result<T>(false, default(T)));   // 等待回复
                if (!IsOpen)
                {
                    Close();
                    return await Task.Run(() => new Entities.Result<T>(false, default(T)));
                }
                // 将同步waitReply置为true
                if (!cmd.Async) waitReply = true;

                Task<Entities.Result<T>> task = Task.Run(() =>
                {
                    int sendPackagesIndex = 0;
                    // Send is called inside the task, so it sets SendBuf before any reply can be
                    // handled.
                    var sendPackages = cmd.Send();  // 将命令拆包

                    T result = default;

                    // SendAndWaitForResponse advances sendPackagesIndex only when a package's
                    // replies have arrived, so the index doubles as the count of completed
                    // packages.
                    while (IsOpen && sendPackagesIndex < sendPackages.Count)
                    {
                        if (!(SendAndWaitForResponse(cmd, cmd.Timeout, cmd.RepeatCount, sendPackages, ref sendPackagesIndex, out result)))
                        {
                            if (!cmd.Async) waitReply = false; // 同步处理时，对waitReply 进行设置
                            // A failed package ends the exchange at once; any result decoded
                            // before the failure is still returned alongside false.
                            return new Entities.Result<T>(false, result);   //SendAndWaitForResponse返回false,作为发送失败，前面判断回复结果，如回复有误，仍可返回响应
                        }
                    }
                    if (!(cmd.Async)) waitReply = false;
                    // If the link closed mid-way, the loop stops early with the index below the
                    // count, which gives a failed result.
                    return new Entities.Result<T>(sendPackagesIndex == sendPackages.Count, result);   // 连接中途关闭则未发完
                });
                return await task;
            }

            /// <summary>
            /// Sends one package, then waits for ReceivePackageCount matching replies; on timeout
            /// it resends by recursion until repeatCount runs out.
            /// </summary>
            private bool SendAndWaitForResponse<T>(BaseCmd<T> cmd, int timeout, int repeatCount, List<byte[]> sendPackages, ref int sendPackagesIndex, out T result)
            {
                WriteLog("进入发送逻辑");
                if (!IsOpen)
                {
                    WriteLog("UDP异常 无法发送");
                    Close();
                    result = default;
                    return false;
                }
                try
                {
                    byte[] sendData = sendPackages[sendPackagesIndex];
                    udpClient.Send(sendData, sendData.Length);
                    WriteLog("发送：" + BitConverter.ToString(sendData));
                }
                catch (Exception ex)
                {
                    WriteLog("UDP发送异常:" + ex.Message);
                    result = default;
                    return false;
                }

                var now = DateTime.Now;
                var receivePackageIndex = 0;
                try
                {
                    do
                    {
                        // Polls every 10 ms, so Timeout 500 gives about 50 checks per attempt.
                        Thread.Sleep(10);
                        if (cmd.CheckAndHandle(olock, this.receiveDatas, out result))
                        {
                            receivePackageIndex++;
                            // continue in a do-while jumps to the loop test, so further replies
                            // are awaited within the same deadline.
                            if (receivePackageIndex < cmd.ReceivePackageCount) continue; //仍需接收
                            sendPackagesIndex++;
                            return true;
                        }
                    }
                    while (IsOpen && (DateTime.Now - now).TotalMilliseconds < timeout);
                }
                catch
                {
                    result = default;
                    return false;
                }
                // Each retry resends the same package with a fresh deadline; RepeatCount 3 and
                // Timeout 500 allow up to three sends, about 1.5 s in all.
                if (repeatCount > 1)
                {
                    return SendAndWaitForResponse(cmd, timeout, --repeatCount, sendPackages, ref sendPackagesIndex, out result);
                }
                return false;
            }


            /// <summary>
            /// Receives the lock object and the shared buffer, the same pair BaseCmd.CheckAndHandle
            /// takes as its first two parameters.
            /// </summary>
            internal Action<object, List<byte>> PassiveCmd;

            #endregion SendCmd
        }
    }
