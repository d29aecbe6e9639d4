/*
 * Coordinates one pan-tilt unit at a time over either a serial port or UDP, and holds the
 * application configuration, the selected unit and its speeds. Init must run first: it loads the
 * configuration, creates both transport helpers and the one-second status timer, and installs one
 * shared handler for unsolicited frames. Every device command goes through SendCmdThreadSafe,
 * which lets only one command at a time onto the transport that IsUdpMode selects. Connect,
 * ConnectUdp and GetPanTiltList open a transport and probe the device with angle reads, then keep
 * the link (raising ConnectChange) or Close it. Angle feedback caught by the shared handler is
 * queued for PositionReset to watch.
 */
using PanTilt.Cmds;
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Logs;
using PanTilt.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PanTilt.Core
{

    /// <summary>
    /// 云台位参数管理类
    /// </summary>
    public class PanTiltManager : ManagedSingleton<PanTiltManager>
    {
        #region 属性

        /// <summary>
        /// 当前应用程序配置
        /// </summary>
        public AppConfigInfo AppConfig = new AppConfigInfo();

        /// <summary>
        /// 当前云台信息
        /// </summary>
        public PanTiltBaseInfo CurrentPanTiltInfo { get; set; } = new PanTiltBaseInfo();

        /// <summary>
        /// Replaced, not appended to, on each GetPanTiltList call, with 1-based numbers, one per
        /// configured unit.
        /// </summary>
        public List<int> PanTiltList = new List<int>();

        /// <summary>
        /// 串口相关
        /// </summary>
        private SerialPortHelper serialPort;   // 串口实例

        /// <summary>
        /// UDP相关
        /// </summary>
        private UdpHelper udp;  // UDP实例

        /// <summary>
        /// 状态验证
        /// </summary>
        private System.Timers.Timer StateVerifyTimer; // 定时器

        /// <summary>
        /// 串口打开标志位
        /// </summary>
        private bool IsPortOpen { get; set; } // 串口打开标志位

        /// <summary>
        /// 是否是UDP模式
        /// </summary>
        public bool IsUdpMode { get; private set; } = false;

        /// <summary>
        /// 连接成功标志
        /// </summary>
        public bool IsOpen
        {
            get
            {
                // Reports only the transport that IsUdpMode selects, so an open serial port is
                // ignored in UDP mode and the reverse. It gives false before Init has created the
                // helpers.
                return !IsUdpMode ? serialPort?.IsOpen == true : udp?.IsOpen == true;  // UDP使用相同的接口
            }
        }

        /// <summary>
        /// 连接状态发生变更
        /// </summary>
        public event EventHandler<bool> StatusChanged;

        /// <summary>
        /// 连接状态发生变更
        /// </summary>
        protected virtual void OnStatusChanged(bool isOpen)
        {
            // Raised both by the one-second timer while active and by Close, so subscribers
            // receive repeated values, not only changes.
            StatusChanged?.Invoke(this, isOpen);
        }

        #endregion

        #region 参数配置

        /// <summary>
        /// 刷新云台
        /// </summary>
        public void RefreshPanTilt(int index)
        {
            // An index at or beyond Count is ignored and leaves the current unit unchanged. A
            // negative index is not checked here and makes the list indexer throw.
            if (index >= AppConfig.PanTiltBaseInfos.Count) return;

            CurrentPanTiltInfo = AppConfig.PanTiltBaseInfos[index];

            // The feedback listeners installed in Init read CommonParamConstant.Add on every
            // received frame, so switching units here also changes which address unsolicited
            // frames are matched against.
            CommonParamConstant.SetAdd(CurrentPanTiltInfo.Add);
        }

        /// <summary>
        /// 更新预置位
        /// </summary>
        /// <param name="presetNumber">预置位编号</param>
        public void AddPreset(byte presetNumber)
        {
            // The preset is recorded on the current unit and the whole AppConfig is saved at once.
            CurrentPanTiltInfo.AddPreset(presetNumber);
            UpdateConfig();
        }

        /// <summary>
        /// 更新速度
        /// </summary>
        /// <param name="speed">速度</param>
        public void SetSpeed(double speed)
        {
            // The vertical speed is half the horizontal, rounded to two decimals; for example, 9
            // gives 4.5. A value that passes VSpeedVerify is used as is. A value that only
            // HSpeedVerify accepts has its half capped at 14, so a speed whose half rounds to 15
            // stores 14.
            if (SpeedHelper.VSpeedVerify(speed))
            {
                CurrentPanTiltInfo.HSpeedInfo.Speed = speed;
                CurrentPanTiltInfo.VSpeedInfo.Speed = Math.Round(speed / 2, 2);
            }
            else if (SpeedHelper.HSpeedVerify(speed))
            {
                CurrentPanTiltInfo.HSpeedInfo.Speed = speed;

                var inv = Math.Round(speed / 2, 2);
                CurrentPanTiltInfo.VSpeedInfo.Speed = (inv >= 14) ? 14.0 : inv;
            }
            else
            {
                // A rejected speed throws before anything is changed or saved.
                throw new Exception("速度超出有效范围");
            }

            UpdateConfig();
        }

        /// <summary>
        /// 保存配置回调
        /// </summary>
        private Action<AppConfigInfo> SaveConfigAction { get; set; }
        /// <summary>
        /// 读取配置回调
        /// </summary>
        private Func<AppConfigInfo> LoadConfigAction { get; set; }

        /// <summary>
        /// 更新配置
        /// </summary>
        public void UpdateConfig()
        {
            // A save callback given to Init takes precedence, and ConfigManager is then not used
            // at all.
            if (SaveConfigAction != null)
            {
                SaveConfigAction?.Invoke(AppConfig);
                return;
            }

            ConfigManager.SaveConfig(AppConfig);
        }

        /// <summary>
        /// 读取配置
        /// </summary>
        public void LoadConfig()
        {
            if (LoadConfigAction != null)
            {
                // The callback's result replaces AppConfig as it is, null included. Only the
                // ConfigManager path keeps the old configuration when loading fails.
                AppConfig = LoadConfigAction?.Invoke();
                return;
            }

            if (ConfigManager.LoadConfig(out AppConfigInfo appConfig))
            {
                AppConfig = appConfig;
            }
        }

        /// <summary>
        /// 获取云台列表
        /// </summary>
        public async Task<List<int>> GetPanTiltList()
        {
            // Scans every serial port the system reports, one after another, at the default 9600
            // baud. Each port that opens is probed at addresses 1 to 3 and is closed again in
            // finally, so the manager ends the scan disconnected. A port that fails to open is
            // skipped.
            List<string> PortNames = SerialPort.GetPortNames().ToList();
            foreach (var PortName in PortNames)
            {
                bool ret = await Open(PortName);
                if (ret)
                {
                    try
                    {
                        var DeviceResult = await CommunicateWithDevice();
                        if (DeviceResult.isSuccess)
                        {
                            var add = DeviceResult.DeviceID;
                            // Every branch ends in AppConfig.Add. An existing entry for the
                            // address gets its port name updated; otherwise a new entry records
                            // the address and the port.
                            if (AppConfig.Contains(add))
                            {
                                if (AppConfig.GetPanTilt(add, out PanTiltBaseInfo pt))
                                {
                                    pt.PortName = PortName;
                                    AppConfig.Add(pt);
                                }
                                else
                                {
                                    AppConfig.Add(new PanTiltBaseInfo()
                                    {
                                        Add = (byte)add,
                                        PortName = PortName
                                    });
                                }
                            }
                            else
                            {
                                AppConfig.Add(new PanTiltBaseInfo()
                                {
                                    Add = (byte)add,
                                    PortName = PortName
                                });
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed probe is only logged, and the scan moves on to the next port.
                        WriteLog("与设备通信失败：" + e.Message);
                    }
                    finally
                    {
                        this.Close();
                    }

                    continue;
                }
            }

            AppConfig.Generate();

            int Count = AppConfig.PanTiltBaseInfos.Count;

            // The returned list counts the configured units and does not hold the addresses found;
            // for example, three entries give [1, 2, 3].
            PanTiltList = Enumerable.Range(1, Count).ToList();

            return PanTiltList;
        }

        /// <summary>
        /// 获取云台配置参数
        /// </summary>
        /// <param name="index">序号,从1开始</param>
        /// <returns></returns>
        public PanTiltBaseInfo GetPanTilt(int index)
        {
            // The index is used directly as the list position. With two entries, 0 and 1 return
            // them and 2 returns null.
            if (AppConfig.PanTiltBaseInfos.Count > index)
                return AppConfig.PanTiltBaseInfos[index];

            return null;
        }

        #endregion

        #region 事件

        /// <summary>
        /// 连接名称
        /// </summary>
        public string ConnectName { get; internal set; }

        /// <summary>
        /// 是否已经连接
        /// </summary>
        public bool IsConnected { get; internal set; } = false;

        /// <summary>
        /// 日志记录委托
        /// </summary>
        private Action<string> WriteLogAction { get; set; } = null;

        /// <summary>
        /// 写日志
        /// </summary>
        private void WriteLog(string strMsg)
        {
            WriteLogAction?.Invoke(strMsg);
        }

        public event ConnectChangeEvent ConnectChange;

        public event ClickEvent Click;
        
        /// <summary>
        /// Raised by Connect, ConnectUdp and Close with the connection name and the new state.
        /// </summary>
        internal void OnConnectChange(string connectName, bool connected)
        {
            ConnectChange?.Invoke(connectName, connected);
        }

        internal void OnClick()
        {
            Click?.Invoke();
        }

        #endregion

        #region 方法

        /// <summary>
        /// Must be called before any connection or send method, since Open and SendCmdThreadSafe
        /// use the helpers created here. The configuration is loaded first, through the callback
        /// when one is given.
        /// </summary>
        public void Init(Action<string> writeLog, Action<AppConfigInfo> saveConfigAction, Func<AppConfigInfo> loadConfigAction)
        {
            SaveConfigAction = saveConfigAction;
            LoadConfigAction = loadConfigAction;

            LoadConfig();

            serialPort = new SerialPortHelper(writeLog);
            udp = new UdpHelper(writeLog); // UDP实例
            WriteLogAction = writeLog;
            // The timer raises Elapsed on a thread-pool thread every 1000 ms. TimerCallback does
            // nothing unless IsActive is set.
            StateVerifyTimer = new System.Timers.Timer(1000);
            StateVerifyTimer.Elapsed += TimerCallback;
            StateVerifyTimer.Start();

            ListenPresetPositionStatusReturnFeedback listenPresetPositionStatusReturnFeedback = new ListenPresetPositionStatusReturnFeedback();
            PresetPositionStatusReturnFeedbackInfo PresetPositionStatusReturnFeedbackInfo = null;

            ListenAngleReturnFeedback listenAngleReturnFeedback = new ListenAngleReturnFeedback();
            BaseAngleInfo BaseAngleInfo = null;

            // One handler serves both transports; the serial helper calls it with its own lock and
            // receive buffer while no reply is awaited. The listener addresses are refreshed from
            // CommonParamConstant.Add on each call so they follow RefreshPanTilt. Only a matched
            // angle frame is queued, for PositionReset.
            serialPort.PassiveCmd = (object olock, List<byte> buf) =>
            {
                listenAngleReturnFeedback.Add = CommonParamConstant.Add;
                listenPresetPositionStatusReturnFeedback.Add = CommonParamConstant.Add;
                if (listenAngleReturnFeedback.CheckAndHandle(olock, buf, out BaseAngleInfo))
                {
                    angleFeedbackQueue.Enqueue(BaseAngleInfo);
                }
                listenPresetPositionStatusReturnFeedback.CheckAndHandle(olock, buf, out PresetPositionStatusReturnFeedbackInfo);
            };
            udp.PassiveCmd = serialPort.PassiveCmd;
        }

        /// <summary>
        /// 状态校验
        /// </summary>
        private async void TimerCallback(object state, System.Timers.ElapsedEventArgs e)
        {
            // IsActive is set during Connect and ConnectUdp and cleared by Close, so status events
            // stop once disconnected.
            if (!IsActive) return;  // 空闲时不执行

            OnStatusChanged(IsOpen);
        }

        /// <summary>
        /// 与设备进行通信
        /// </summary>
        public async Task<(bool isSuccess, int DeviceID)> CommunicateWithDevice()
        {
            // Tries device addresses 1, 2 and 3 in order with a horizontal-angle read, pausing 500
            // ms after each failure. It returns the first address that answers, or (false, -1)
            // when none does.
            for (int i = 1; i <= 3; i++)
            {
                ReadHAngle cmd = new ReadHAngle(i);
                //注意调用这里的方法都要加锁
                var result = await SendCmdThreadSafe(cmd);
                if (result.Success)
                {
                    return (true, i);
                }
                else
                {
                    await Task.Delay(500);
                }
            }

            return (false, -1);
        }

        /// <summary>
        /// 是否处于活动状态
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <param name="connectName">串口名称</param>
        /// <returns></returns>
        public async Task<bool> Open(string connectName, bool heartbeat = false, int baudRate = 9600, int timeout = 1000)
        {
            // Opens only the serial helper, which returns false if the port is not open within
            // timeout milliseconds. IsUdpMode is left unchanged.
            return await serialPort.Open(connectName, baudRate, timeout);
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        public void Close()
        {
            // The previous state is captured first, so ConnectChange is raised only for a link
            // that was connected. StatusChanged is raised on every call.
            var wasConnected = IsConnected;
            serialPort?.Close();
            udp?.Close(); // 关闭UDP
            // Leaving UDP mode makes IsOpen and SendCmdThreadSafe use the serial helper again.
            IsUdpMode = false;
            OnStatusChanged(IsOpen);

            IsActive = false;
            if (wasConnected)
            {
                IsConnected = false;
                OnConnectChange(ConnectName, IsConnected);
            }
        }

        /// <summary>
        /// 连接设备
        /// </summary>
        /// <param name="baudRate"></param>
        /// <returns></returns>
        public async Task<bool> Connect(int baudRate = 9600)
        {
            WriteLog("进入连接 目标串口名称：" + CurrentPanTiltInfo.PortName);
            // When already connected, the method returns false without touching the port.
            var ret = !IsConnected;
            if (ret) ret = await Open(CurrentPanTiltInfo.PortName, false, baudRate);

            if (ret)
            {
                WriteLog($"连接成功");
                await Task.Delay(200);
                // IsActive and IsConnected are set before the probe. A failing probe then reaches
                // Close with a connection in place, and Close raises ConnectChange with false.
                IsActive = true;
                ConnectName = CurrentPanTiltInfo.PortName;
                IsConnected = true;

                var DeviceResult = await CommunicateWithDevice();
                ReadHAngle cmd = new ReadHAngle();
                // Whether the connection is kept depends on this final horizontal-angle read.
                var cmdRet = await SendCmdThreadSafe(cmd);
                if (!cmdRet.Success)
                {
                    serialPort.Close();
                }

                IsConnected = cmdRet.Success;
                if (!IsConnected) this.Close(); else OnConnectChange(ConnectName, cmdRet.Success); // 调用 OnConnectChange
                return IsConnected;
            }

            return false;
        }

        /// <summary>
        /// 打开UDP连接
        /// </summary>
        public async Task<bool> OpenUdp(string ip, int port, int timeout = 1000)
        {
            // IsUdpMode follows the outcome, so a failed open also sends IsOpen and
            // SendCmdThreadSafe back to the serial helper.
            IsUdpMode = await udp.Open(ip, port, timeout);
            return IsUdpMode;
        }

        /// <summary>
        /// 连接UDP设备
        /// </summary>
        public async Task<bool> ConnectUdp(string ip, int port, int timeout = 1000)
        {
            WriteLog($"进入UDP连接 目标：{ip}:{port}");
            // Mirrors Connect over UDP: it refuses while connected and names the link ip:port for
            // ConnectChange.
            var ret = !IsConnected;
            if (ret) ret = await OpenUdp(ip, port, timeout);

            if (ret)
            {
                WriteLog($"UDP连接成功");
                await Task.Delay(200);
                IsActive = true;
                ConnectName = $"{ip}:{port}";
                IsConnected = true;

                var DeviceResult = await CommunicateWithDevice();
                ReadHAngle cmd = new ReadHAngle();
                var cmdRet = await SendCmdThreadSafe(cmd);
                if (!cmdRet.Success)
                {
                    udp?.Close();
                }

                IsConnected = cmdRet.Success;
                if (!IsConnected) this.Close(); else OnConnectChange(ConnectName, cmdRet.Success);
                return IsConnected;
            }

            return false;
        }

        /// <summary>
        /// 线程安全地执行命令
        /// </summary>
        public async Task<Result<T>> SendCmdThreadSafe<T>(BaseCmd<T> cmd, int timeout = 2000)
        {

            // IsAvailable acts as a gate with a single holder. It is tested and cleared under
            // lockObject and polled every 50 ms until the timeout, which gives about 40 tries for
            // the default 2000 ms.
            bool acquired = false;  // 只有取得可用标识的调用才在结束时释放它
            try
            {
                using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout)))
                {
                    while (!cts.Token.IsCancellationRequested)
                    {
                        lock (lockObject)
                        {
                            if (IsAvailable)
                            {
                                IsAvailable = false;
                                acquired = true;
                                break;
                            }
                        }
                        await Task.Delay(50);
                    }
                    // On a timeout, acquired is usually still false, so the finally block leaves
                    // another caller's hold in place.
                    if (cts.Token.IsCancellationRequested)
                    {
                        WriteLog($"等待状态更新超时，当前超时时间:{timeout}");
                        return new Result<T>(false, default(T));
                    }
                }

                // With RepeatCount at 0, the serial helper writes each packet once and does not
                // resend it after a reply timeout.
                cmd.RepeatCount = 0;
                Result<T> result = IsUdpMode
                    ? await udp?.SendCmd(cmd)
                    : await serialPort?.SendCmd(cmd);
                // The gate stays held for a further 400 ms after the reply, so the next command
                // cannot start sooner than that.
                await Task.Delay(400);
                return result;
            }
            catch (Exception e)
            {
                WriteLog("SendCmdThreadSafe捕获异常：" + e.Message);
                return new Result<T>(false, default(T));
            }
            finally
            {
                // Only the caller that took the flag gives it back.
                if (acquired) IsAvailable = true;
            }
        }

        /// <summary>
        /// 云台朝指定方向运动（持续运动）
        /// </summary>
        /// <param name="enumDirection">方向</param>
        public async Task<bool> MoveInDirection(EnumDirection enumDirection)
        {
            // Takes its speeds from the current unit's stored settings; the overload below takes
            // them from the caller.
            MoveWithSpeed moveWithSpeed = new MoveWithSpeed()
            {
                Direction = enumDirection,
                H_Speed = CurrentPanTiltInfo.HSpeedInfo.Speed,
                V_Speed = CurrentPanTiltInfo.VSpeedInfo.Speed
            };

            SendMoveWithSpeed sendMoveWithSpeed = new SendMoveWithSpeed(moveWithSpeed);
            var result = await SendCmdThreadSafe(sendMoveWithSpeed);
            return result.Success;
        }

        /// <summary>
        /// 云台朝指定方向运动（持续运动）
        /// </summary>
        /// <param name="moveWithSpeed">运动参数</param>
        public async Task<bool> MoveInDirection(MoveWithSpeed moveWithSpeed)
        {
            SendMoveWithSpeed sendMoveWithSpeed = new SendMoveWithSpeed(moveWithSpeed);
            var result = await SendCmdThreadSafe(sendMoveWithSpeed);
            return result.Success;
        }

        /// <summary>
        /// 停止
        /// </summary>
        public async Task<bool> Stop()
        {
            // Goes through the same gate as any other command, so a stop waits behind a command
            // already in progress, for up to the 2000 ms timeout.
            SendStop sendStop = new SendStop();
            var result = await SendCmdThreadSafe(sendStop);
            return result.Success;
        }

        /// <summary>
        /// 预置位操作
        /// </summary>
        /// <param name="operation">操作类型</param>
        public async Task<bool> Preset(PresetOperation operation)
        {
            SendPresetOperation SendPresetOperation = new SendPresetOperation(operation);
            var result = await SendCmdThreadSafe(SendPresetOperation);
            return result.Success;
        }

        /// <summary>
        /// 重启云台
        /// </summary>
        public async Task<bool> Reboot()
        {
            SendReboot SendReboot = new SendReboot();
            var result = await SendCmdThreadSafe(SendReboot);
            return result.Success;
        }

        /// <summary>
        /// 回零
        /// </summary>
        public async Task<bool> PositionReset()
        {
            // Runs on the thread pool. It enables angle reporting, empties the queue so older
            // frames cannot match, and sends horizontal angle 0. It then waits up to 20 seconds
            // for a reported angle whose two bytes equal the encoding of 0, and only then sends
            // vertical 0.
            return await Task.Run(async () =>
            {
                await OpenAngleReturn(true);
                angleFeedbackQueue.Clear();
                bool hReset = await SetHAngle(0);
                var (byte1, byte2) = AngleHelper.ConvertUnsignedAngleToBytes(0);
                CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
                while (!cts.IsCancellationRequested)
                {
                    // Frames with other angle bytes, and objects of other types, are dequeued and
                    // dropped.
                    if (angleFeedbackQueue.TryDequeue(out object result))
                    {
                        if (result is BaseAngleInfo angleInfo)
                        {
                            if (angleInfo.H_AngleByte == byte1 && angleInfo.L_AngleByte == byte2)
                            {
                                cts.Cancel();
                                break;
                            }
                        }
                    }
                }
                bool vReset = await SetVAngle(0);

                // The result shows only whether both move commands were accepted. Reaching zero is
                // not part of it, and vertical 0 is sent even after the 20-second wait runs out.
                return hReset && vReset;
            });
        }

        /// <summary>
        /// 开启角度主动返回
        /// </summary>
        private async Task<bool> OpenAngleReturn(bool isEnable)
        {
            SendAngleReturnOn sendAngleReturnOn = new SendAngleReturnOn(isEnable);
            var result = await SendCmdThreadSafe(sendAngleReturnOn);
            return result.Success;
        }

        /// <summary>
        /// 设置水平角度
        /// </summary>
        /// <param name="HAngle">水平角度</param>
        private async Task<bool> SetHAngle(double HAngle)
        {
            // Uses the speed held in CommonParamConstant, not the current unit's configured speed.
            MoveToAngle moveToAngle = new MoveToAngle(EnumBaseAngleType.Horizontal, HAngle, CommonParamConstant.H_Speed);
            SendMoveToAngle SendMoveToAngle = new SendMoveToAngle(moveToAngle);
            var result = await SendCmdThreadSafe(SendMoveToAngle);
            return result.Success;
        }

        /// <summary>
        /// 设置垂直角度
        /// </summary>
        /// <param name="VAngle">垂直角度</param>
        private async Task<bool> SetVAngle(double VAngle)
        {
            MoveToAngle moveToAngle = new MoveToAngle(EnumBaseAngleType.Vertical, VAngle, CommonParamConstant.V_Speed);
            SendMoveToAngle SendMoveToAngle = new SendMoveToAngle(moveToAngle);
            var result = await SendCmdThreadSafe(SendMoveToAngle);
            return result.Success;
        }

        /// <summary>
        /// 设置预置位速度
        /// </summary>
        public async Task<bool> SetPresetSpeed(byte presetNumber, double speed)
        {
            // The same value is sent as both the horizontal and the vertical speed of the preset.
            PresetConfigInfo presetConfig = new PresetConfigInfo()
            {
                H_Speed = speed,
                V_Speed = speed,
                PositionNum = presetNumber
            };

            SendPresetSpeed SendPresetSpeed = new SendPresetSpeed(presetConfig);
            var result = await SendCmdThreadSafe(SendPresetSpeed);
            return result.Success;
        }

        /// <summary>
        /// 指定水平或垂直角度移动
        /// </summary>
        /// <param name="angleType">水平或垂直方向</param>
        /// <param name="angle">角度值 水平 0~359 垂直 0~90</param>
        /// <param name="speed">速度 水平0.1°~14° 垂直0.1°~7°</param>
        public async Task<bool> MoveToAngle(EnumBaseAngleType angleType, double angle, double speed)
        {
            try
            {
                MoveToAngle moveToAngle = new MoveToAngle(angleType, angle, speed);
                // An angle or speed outside the valid range is logged and refused without sending.
                if (!moveToAngle.Verify())
                {
                    WriteLog($"MoveToAngle 参数无效 angle:{angle} speed:{speed}");
                    return false;
                }
                SendMoveToAngle sendMoveToAngle = new SendMoveToAngle(moveToAngle);
                var result = await SendCmdThreadSafe(sendMoveToAngle);
                return result.Success;
            }
            catch (Exception e)
            {
                WriteLog($"MoveToAngle 异常:{e.Message}");
                return false;
            }
        }

        /// <summary>
        /// 查询水平角度
        /// </summary>
        public async Task<Result<double>> ReadHAngle()
        {
            try
            {
                // Sends the read with the command's default constructor, unlike the address probe,
                // which passes 1 to 3.
                ReadHAngle cmd = new ReadHAngle();
                return await SendCmdThreadSafe(cmd);
            }
            catch (Exception e)
            {
                WriteLog($"ReadHAngle 异常:{e.Message}");
                return new Result<double>(false, 0);
            }
        }

        /// <summary>
        /// 查询垂直角度
        /// </summary>
        public async Task<Result<double>> ReadVAngle()
        {
            try
            {
                ReadVAngle cmd = new ReadVAngle();
                return await SendCmdThreadSafe(cmd);
            }
            catch (Exception e)
            {
                WriteLog($"ReadVAngle 异常:{e.Message}");
                return new Result<double>(false, 0);
            }
        }

        /// <summary>
        /// 查询水平速度
        /// </summary>
        public async Task<Result<double>> ReadHSpeed()
        {
            try
            {
                ReadHSpeed cmd = new ReadHSpeed();
                return await SendCmdThreadSafe(cmd);
            }
            catch (Exception e)
            {
                WriteLog($"ReadHSpeed 异常:{e.Message}");
                return new Result<double>(false, 0);
            }
        }

        /// <summary>
        /// 查询垂直速度
        /// </summary>
        public async Task<Result<double>> ReadVSpeed()
        {
            // Answers from the stored vertical speed without contacting the device, so the result
            // is always a success.
            return await Task.FromResult(new Result<double>(true, CurrentPanTiltInfo.VSpeedInfo.Speed));
        }

        #endregion

        #region 私有属性

        /// <summary>
        /// 接收数据并发队列
        /// </summary>
        private ConcurrentQueue<object> angleFeedbackQueue = new ConcurrentQueue<object>();

        /// <summary>
        /// 线程锁对象
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// 可用标识
        /// </summary>
        private volatile bool IsAvailable = true;

        #endregion
    }
}
