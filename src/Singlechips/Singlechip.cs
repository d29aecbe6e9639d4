/*
 * Drives the device through one SerialPortHelper. Open opens the port and treats a successful
 * device-info read as the handshake; Close stops the heartbeat timer and closes the port; each
 * command method builds a command object and awaits SendCmd or SendCmdFast with it. Most write
 * methods return true only when the exchange succeeded and the device answered true, while read
 * methods hand back the Result unchanged. Unsolicited frames reach the PassiveCmd callback set in
 * the constructor, which raises Click and MeasureComplete. IsConnected, ConnectName and the
 * remembered heartbeat flag and baud rate are shared by Open, Close, the timer handler and
 * SendRestart, which closes and reopens the port itself.
 */
using Singlechips.Cmd;
using Singlechips.Cmd.Lasers;
using Singlechips.Cmd.Lens;
using Singlechips.Entities;
using Singlechips.Enums;
using Singlechips.Structs;
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace Singlechips
{
    public class Singlechip
    {
        #region 辅助功能。
        /// <summary>
        /// Created once in the constructor and reused for every Open and Close, so all commands and
        /// the timer share one port and one passive-frame callback.
        /// </summary>
        private readonly SerialPortHelper serialPort;

        /// <summary>
        /// Ticks every 2000 ms once started. Open starts it only when heartbeats were requested and
        /// the handshake succeeded, and Close stops it.
        /// </summary>
        readonly System.Timers.Timer timer;
        /// <summary>
        /// Counts automatic heartbeats only. It is raised before each send, so the first carries 1,
        /// and neither Open nor Close resets it.
        /// </summary>
        uint heartbeatIndex;
        /// <summary>
        /// Set by Open whenever the port itself opens, so SendRestart can reopen with the same
        /// heartbeat flag and baud rate. The timeout is not kept, so a restart reopens with the
        /// default 1000.
        /// </summary>
        bool heartbeat; int baudRate = 115200;

        /// <summary>
        /// 打开串口情况下，默认2秒发送一次心跳包
        /// </summary>
        /// <param name="state"></param>
        /// <param name="e"></param>
        private async void Timer_Elapsed(object state, System.Timers.ElapsedEventArgs e)
        {
            // A heartbeat goes out only while connected and after 2 seconds with no send, so
            // normal traffic suppresses heartbeats and gaps can approach 4 seconds. Example: with
            // the last send at 0.5 s, the tick at 2 s sees 1.5 s and skips, and the tick at 4 s
            // sees 3.5 s and sends.
            if (IsConnected && (DateTime.Now - serialPort.LastSendTime).TotalSeconds >= 2)
            {
                this.heartbeatIndex++;
                SendHeartbeat cmd = new SendHeartbeat(true, heartbeatIndex);
                var result = await this.serialPort.SendCmd<Singlechips.Enums.EnumHeartbeatStatus>(cmd);
            }
        }
        #endregion

        /// <summary>
        /// 设备信息
        /// </summary>
        public DeviceInfo Info { get; internal set; }
        /// <summary>
        /// 串口名
        /// </summary>
        public string ConnectName { get; internal set; }
        /// <summary>
        /// 是否打开串口
        /// </summary>
        public bool IsConnected { get; internal set; }

        #region 监听串口连接状态变化。
        /// <summary>
        /// 监听串口连接状态变化
        /// </summary>
        public event ConnectChangeEvent ConnectChange;
        /// <summary>
        /// 触发串口连接状态变化
        /// </summary>
        /// <param name="connectName"></param>
        /// <param name="connected"></param>
        internal void OnConnectChange(string connectName, bool connected)
        {
            // Raised synchronously on the calling thread, and does nothing when there are no
            // subscribers. Open raises it with true; Close and SendRestart raise it with false.
            this.ConnectChange?.Invoke(connectName, connected);
        }
        #endregion

        #region 监听设备按下一次鼠标左键事件。
        /// <summary>
        /// 监听设备按下一次鼠标左键事件
        /// </summary>
        public event ClickEvent Click;
        /// <summary>
        /// 触发按下鼠标事件
        /// </summary>
        internal void OnClick()
        {
            // Called from the PassiveCmd callback when ReadClick reports a press.
            this.Click?.Invoke();
        }
        #endregion

        #region 监听设备测量完成。
        /// <summary>
        /// 监听设备测量完成
        /// </summary>
        public event MeasureCompleteEvent MeasureComplete;
        /// <summary>
        /// 测量完成事件
        /// </summary>
        /// <param name="completeStatus"></param>
        internal void OnMeasureComplete(EnumGrabCompleteStatus completeStatus)
        {
            // Called from the PassiveCmd callback whenever ReadMeasureComplete matches, passing
            // the status it decoded.
            this.MeasureComplete?.Invoke(completeStatus);
        }
        #endregion

        /// <summary>
        /// Sets up everything that outlives a connection (the port helper, the timer and the
        /// passive-frame handler), so one instance can be opened and closed repeatedly.
        /// </summary>
        public Singlechip()
        {
            {
                // Info has no initializer, so this always creates a blank DeviceInfo and callers
                // can read Info before any Open without a null check.
                this.Info = this.Info ?? new DeviceInfo();
            }

            this.serialPort = new SerialPortHelper();

            timer = new System.Timers.Timer(2000);
            timer.Elapsed += Timer_Elapsed;

            // Both parsers are created once and captured by the closure below, so any state they
            // keep persists across incoming frames for the life of this instance.
            ReadClick readClick = new ReadClick();
            ReadMeasureComplete readMeasureComplete = new ReadMeasureComplete();

            // Each buffer is offered to both parsers in turn, not one or the other, so one buffer
            // can raise both events. Click fires only when the press flag is true, so a reported
            // release raises nothing.
            this.serialPort.PassiveCmd = new Action<object, System.Collections.Generic.List<byte>>((object olock, System.Collections.Generic.List<byte> buf) =>
            {
                if (readClick.CheckAndHandle(olock, buf, out bool down) && down)
                {
                    this.OnClick();
                }

                if (readMeasureComplete.CheckAndHandle(olock, buf, out EnumGrabCompleteStatus completeStatus))
                {
                    this.OnMeasureComplete(completeStatus);
                }
            });
        }

        /// <summary>
        /// 获取当前电脑可用的串口名
        /// </summary>
        /// <returns></returns>
        public string[] GetPortNames()
        {
            // Lists the port names the operating system reports. It does not depend on whether
            // this instance is connected.
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// 尝试连接设备。若连接后，无法读取到设备信息强制断开链接。
        /// </summary>
        /// <param name="connectName">打开的串口名</param>
        /// <param name="heartbeat">读写时候，是否发送心跳包，默认false</param>
        /// <param name="baudRate">串口波特率，默认115200</param>
        /// <param name="timeout">写入超时时间，默认1000</param>
        /// <returns></returns>
        public async Task<bool> Open(string connectName, bool heartbeat = false, int baudRate = 115200, int timeout = 1000)
        {
            // When already connected, opened starts false and the port is left alone. The method
            // then returns the current IsConnected, which is true, even if connectName differs.
            bool opened = !this.IsConnected;
            if (opened)
            {
                opened = await this.serialPort.Open(connectName, baudRate, timeout);
            }

            if (opened)
            {
                // These are stored as soon as the port opens, before the handshake, so a later
                // Close or SendRestart uses this name and these settings.
                this.ConnectName = connectName;
                this.heartbeat = heartbeat; this.baudRate = baudRate;

                ReadDeviceInfo cmd = new ReadDeviceInfo();
                // Reading device info doubles as the handshake: its Success alone decides whether
                // the connection counts as established.
                var result = await this.serialPort.SendCmd<StructDeviceInfo>(cmd);

                if (result.Success)
                {
                    this.Info = DeviceInfo.Parse(result.Value);
                }
                else
                {
                    // A failed read resets Info to a blank object, so data from an earlier device
                    // does not linger.
                    this.Info = new DeviceInfo();
                }

                // The non-short-circuit & gives the same result as && here. The timer starts only
                // after a successful handshake with heartbeats requested.
                if (result.Success & heartbeat)
                {
                    this.timer.Start();
                }

                this.IsConnected = result.Success;

                // After a failed handshake IsConnected is already false, so Close shuts the port
                // without raising ConnectChange. Only success raises the event, with true.
                if (!this.IsConnected) this.Close(); else this.OnConnectChange(connectName, result.Success);

            }
            return this.IsConnected;
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public void Close()
        {
            // The timer stops first, so no heartbeat is attempted while the port is closing.
            this.timer.Stop();

            // Captured before closing, so ConnectChange(false) fires only on a real change from
            // connected to closed. Calling Close when not connected still closes the helper but
            // raises nothing.
            bool wasConnected = this.IsConnected;
            this.serialPort.Close();

            if (wasConnected)
            {
                this.IsConnected = false;
                // ConnectName keeps the last name after closing, so the event reports which port
                // was dropped.
                this.OnConnectChange(this.ConnectName, this.IsConnected);
            }
        }

        #region 读写设备参数和下发抓拍方法
        /// <summary>
        /// 发送心跳包
        /// </summary>
        /// <param name="activate"></param>
        /// <returns></returns>
        public async Task<Result<EnumHeartbeatStatus>> SendHeartbeat(bool activate, uint index = 0)
        {
            // Manual heartbeat with a caller-chosen index, 0 by default. It neither reads nor
            // advances the timer's heartbeatIndex, and the device's status is returned as is.
            SendHeartbeat cmd = new SendHeartbeat(activate, index);
            return await this.serialPort.SendCmd<EnumHeartbeatStatus>(cmd);
        }

        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <returns></returns>
        public async Task<Result<StructDeviceInfo>> ReadDeviceInfo()
        {
            ReadDeviceInfo cmd = new ReadDeviceInfo();
            // Returns the raw StructDeviceInfo without updating Info; only Open refreshes Info.
            return await this.serialPort.SendCmd<StructDeviceInfo>(cmd);
        }

        /// <summary>
        /// 写入设备信息
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public async Task<bool> SendDeviceInfo(StructDeviceInfo deviceInfo)
        {
            SendDeviceInfo cmd = new SendDeviceInfo(deviceInfo);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            // The usual write pattern: true only when the exchange succeeded and the device
            // answered true, so a transport failure and a device refusal both give false.
            return result.Success && result.Value;
        }

        /// <summary>
        /// 发送复位命令
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendReset()
        {
            SendReset cmd = new SendReset();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            // Only the acknowledgement is reported. Unlike SendRestart, this does not touch the
            // connection state.
            return result.Success && result.Value;
        }

        /// <summary>
        /// 发送测量命令
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendMeasure()
        {
            SendMeasure cmd = new SendMeasure();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 发送预瞄模式位置
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendPreviewPosition()
        {
            SendPreviewPosition cmd = new SendPreviewPosition();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 发送测量位置
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendMeasurePosition()
        {
            SendMeasurePosition cmd = new SendMeasurePosition();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 发送透镜中心位置
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendLensCenterPosition()
        {
            SendLensCenterPosition cmd = new SendLensCenterPosition();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 发送停止
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendStop()
        {
            SendStop cmd = new SendStop();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 发送关机
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendShutdown()
        {
            SendShutdown cmd = new SendShutdown();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            // Only the acknowledgement is checked. IsConnected stays true and the port stays open
            // until Close is called.
            return result.Success && result.Value;
        }

        /// <summary>
        /// 发送抓拍配置
        /// </summary>
        /// <param name="grabParams"></param>
        /// <returns></returns>
        public async Task<bool> SendGrabParams(StructGrabParams grabParams)
        {
            SendGrabParams cmd = new SendGrabParams(grabParams);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 获取抓拍配置
        /// </summary>
        /// <returns></returns>
        public async Task<Result<StructGrabParams>> ReadGrabParams()
        {
            ReadGrabParams cmd = new ReadGrabParams();
            // Read methods return the whole Result, so callers can tell a failed exchange from a
            // returned default value.
            return await this.serialPort.SendCmd<StructGrabParams>(cmd);
        }

        /// <summary>
        /// 获取数据拓扑
        /// </summary>
        /// <returns></returns>
        public async Task<Result<EnumConnectionType>> ReadConnectionType()
        {
            ReadConnectionType cmd = new ReadConnectionType();
            return await this.serialPort.SendCmd<EnumConnectionType>(cmd);
        }

        /// <summary>
        /// 设置数据拓扑
        /// </summary>
        /// <param name="connectionType"></param>
        /// <returns></returns>
        public async Task<bool> SendConnectionType(EnumConnectionType connectionType)
        {
            SendConnectionType cmd = new SendConnectionType(connectionType);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 获取电池信息
        /// </summary>
        /// <returns></returns>
        public async Task<Result<Battery>> ReadBattery()
        {
            ReadBattery cmd = new ReadBattery();
            return await this.serialPort.SendCmd<Battery>(cmd);
        }

        /// <summary>
        /// 设置测量过程中电机模式
        /// </summary>
        /// <param name="workingMode"></param>
        /// <returns></returns>
        public async Task<bool> SendMotorMode(EnumMotorMode workingMode)
        {
            SendMotorMode cmd = new SendMotorMode(workingMode);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 读取测量过程中电机模式
        /// </summary>
        /// <returns></returns>
        public async Task<Result<EnumMotorMode>> ReadMotorMode()
        {
            ReadMotorMode cmd = new ReadMotorMode();
            return await this.serialPort.SendCmd<EnumMotorMode>(cmd);
        }

        /// <summary>
        /// 设置测量波长
        /// </summary>
        /// <param name="waveLength"></param>
        /// <returns></returns>
        public async Task<bool> SendWaveLength(StructWaveLength waveLength)
        {
            SendWaveLength cmd = new SendWaveLength(waveLength);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 获取测量波长
        /// </summary>
        /// <returns></returns>
        public async Task<Result<StructWaveLength>> ReadWaveLength()
        {
            ReadWaveLength cmd = new ReadWaveLength();
            return await this.serialPort.SendCmd<StructWaveLength>(cmd);
        }

        /// <summary>
        /// 设置校准版信息
        /// </summary>
        /// <param name="caliberInfo"></param>
        /// <returns></returns>
        public async Task<bool> SendCaliberInfoCmd(StructCaliberInfo caliberInfo)
        {
            SendCaliberInfoCmd cmd = new SendCaliberInfoCmd(caliberInfo);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 读取校准版信息
        /// </summary>
        /// <returns></returns>
        public async Task<Result<StructCaliberInfo>> ReadCaliberInfo()
        {
            ReadCaliberInfo cmd = new ReadCaliberInfo();
            return await this.serialPort.SendCmd<StructCaliberInfo>(cmd);
        }

        /// <summary>
        /// 设置是否开启补光灯
        /// </summary>
        /// <param name="openLamp"></param>
        /// <returns></returns>
        public async Task<bool> SendLamp(bool openLamp)
        {
            SendLamp cmd = new SendLamp(openLamp);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            // The reply is compared with the requested state, so true means the device reports the
            // state that was asked for. Asking for off succeeds only when the reply is false.
            return result.Success && result.Value == openLamp;
        }

        /// <summary>
        /// 设置光栏位置
        /// </summary>
        /// <param name="position">位置(范围:0~1200</param>
        /// <param name="speed">速度(0~0xfffe,0:电机全速)</param>
        /// <returns></returns>
        public async Task<bool> SendMotorPosition(float position, float speed = 0)
        {
            SendMotorPosition cmd = new SendMotorPosition(position, speed);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 获取光栏位置
        /// </summary>
        /// <returns></returns>
        public async Task<Result<float>> ReadMotorPosition()
        {
            ReadMotorPosition cmd = new ReadMotorPosition();
            // Returns the position as a float, the same type SendMotorPosition accepts.
            return await this.serialPort.SendCmd<float>(cmd);
        }

        /// <summary>
        /// 设置放电
        /// </summary>
        /// <param name="discharge"></param>
        /// <returns></returns>
        public async Task<bool> SendBattery(bool discharge)
        {
            SendBattery cmd = new SendBattery(discharge);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            // Same echo check as SendLamp: true only when the reply equals discharge.
            return result.Success && result.Value == discharge;
        }

        /// <summary>
        /// 重启
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendRestart()
        {
            SendRestart cmd = new SendRestart();
            // Without an acknowledged restart this returns false and leaves the connection alone.
            // With one, it closes and reopens the port itself.
            var result = await this.serialPort.SendCmd<bool>(cmd);

            if (result.Success && result.Value)
            {
                // Open is attempted only after this 3-second pause, and its handshake needs the
                // device to answer a device-info read.
                await Task.Delay(3000);

                // IsConnected is cleared by hand instead of calling Close, so no disconnect event
                // is raised. The heartbeat timer keeps ticking but sends nothing while IsConnected
                // is false.
                this.IsConnected = false;
                this.serialPort.Close();

                // Reopens with the remembered name, heartbeat flag and baud rate, but with the
                // default 1000 ms timeout. On success, Open raises ConnectChange(true).
                result.Success = await this.Open(this.ConnectName, this.heartbeat, this.baudRate);
                // A failed reopen raises ConnectChange(false) here, because the Close inside Open
                // sees IsConnected already false and stays silent.
                if (!result.Success) this.OnConnectChange(this.ConnectName, false);
            }

            // When a restart was acknowledged, the return value reflects the reconnect rather than
            // the device's reply alone.
            return result.Success;
        }

        /// <summary>
        /// 获取固定波长输入值
        /// </summary>
        /// <returns></returns>
        public async Task<Result<StructFixedWave>> ReadFixedWave()
        {
            ReadFixedWave cmd = new ReadFixedWave();
            return await this.serialPort.SendCmd<StructFixedWave>(cmd);
        }

        /// <summary>
        /// 设置固定波长输入值
        /// </summary>
        /// <param name="fixedWave"></param>
        /// <returns></returns>
        public async Task<bool> SendFixedWave(StructFixedWave fixedWave)
        {
            SendFixedWave cmd = new SendFixedWave(fixedWave);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 读取MS波长输入数据
        /// </summary>
        /// <returns></returns>
        public async Task<Result<StructMSWave>> ReadMSWave()
        {
            ReadMSWave cmd = new ReadMSWave();
            return await this.serialPort.SendCmd<StructMSWave>(cmd);
        }

        /// <summary>
        /// 设置MS波长输入数据
        /// </summary>
        /// <param name="mSWave"></param>
        /// <returns></returns>
        public async Task<bool> SendMSWave(StructMSWave mSWave)
        {
            SendMSWave cmd = new SendMSWave(mSWave);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 读取芯片ID
        /// </summary>
        /// <returns></returns>
        public async Task<Result<string>> ReadChipSN()
        {
            ReadChipSN cmd = new ReadChipSN();
            return await this.serialPort.SendCmd<string>(cmd);
        }

        /// <summary>
        /// 读取镜头DAF数据
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ReadLensParameters()
        {
            ReadLensParameters cmd = new ReadLensParameters();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            // Only an acknowledgement flag comes back here; no lens data is handed to the caller.
            return result.Success && result.Value;
        }

        /// <summary>
        /// 读取透镜参数
        /// </summary>
        /// <returns></returns>
        public async Task<Result<byte[]>> ReadLensFocusParameters()
        {
            ReadLensFocusParameters cmd = new ReadLensFocusParameters();
            // The raw reply bytes are returned, and decoding them is left to the caller.
            return await this.serialPort.SendCmd<byte[]>(cmd);
        }

        /// <summary>
        /// 读取P光圈
        /// </summary>
        /// <returns></returns>
        public async Task<Result<byte[]>> ReadLensApertureParameters()
        {
            ReadLensApertureParameters cmd = new ReadLensApertureParameters();
            return await this.serialPort.SendCmd<byte[]>(cmd);
        }

        /// <summary>
        /// P光圈放至最大
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendLensApertureMax()
        {
            SendLensApertureMax cmd = new SendLensApertureMax();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// P光圈步进增加
        /// </summary>
        /// <param name="value">1~21</param>
        /// <returns></returns>
        public async Task<bool> SendLensApertureIncrease(byte value)
        {
            SendLensApertureIncrease cmd = new SendLensApertureIncrease(value);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// P光圈步进减小
        /// </summary>
        /// <param name="value">1~21</param>
        /// <returns></returns>
        public async Task<bool> SendLensApertureReduction(byte value)
        {
            SendLensApertureReduction cmd = new SendLensApertureReduction(value);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }


        /// <summary>
        /// Z变倍透镜放至最小
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendLensFocusEmpty()
        {
            SendLensFocusEmpty cmd = new SendLensFocusEmpty();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 读取Z变焦变焦透镜位置
        /// </summary>
        /// <returns></returns>
        public async Task<Result<short>> ReadLensFocus()
        {
            ReadLensFocus cmd = new ReadLensFocus();
            // Reads the lens position as a 16-bit signed value, the same type the focus step
            // methods take.
            return await this.serialPort.SendCmd<short>(cmd);
        }

        /// <summary>
        /// Z变焦透镜放至最小
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendLensFocusMin()
        {
            SendLensFocusMin cmd = new SendLensFocusMin();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// Z变焦透镜放至最大
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendLensFocusMax()
        {
            SendLensFocusMax cmd = new SendLensFocusMax();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// Z变焦透镜步进增加
        /// </summary>
        /// <param name="value">1~1000</param>
        /// <returns></returns>
        public async Task<bool> SendLensFocusIncrease(short value)
        {
            SendLensFocusIncrease cmd = new SendLensFocusIncrease(value);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// Z变焦透镜步进减小
        /// </summary>
        /// <param name="value">1~1000</param>
        /// <returns></returns>
        public async Task<bool> SendLensFocusReduction(short value)
        {
            SendLensFocusReduction cmd = new SendLensFocusReduction(value);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 步进电机复位
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendLensReset()
        {
            SendLensReset cmd = new SendLensReset();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 测距
        /// </summary>
        /// <returns></returns>
        public async Task<Result<float>> ReadLaserDistance()
        {
            ReadLaserDistance cmd = new ReadLaserDistance();
            // The distance comes back as a float inside the Result, and a failed exchange shows in
            // Success.
            return await this.serialPort.SendCmd<float>(cmd);
        }

        /// <summary>
        /// 激光器设置精度
        /// </summary>
        /// <param name="type">精度类型</param>
        /// <returns></returns>
        public async Task<bool> SendLaserAccuracy(EnumLaserAccuracy type)
        {
            SendLaserAccuracy cmd = new SendLaserAccuracy(type);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 激光器设置量程
        /// </summary>
        /// <param name="range">量程</param>
        /// <returns></returns>
        public async Task<bool> SendLaserRange(byte range)
        {
            SendLaserRange cmd = new SendLaserRange(range);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 激光器使能
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendLaserOpen()
        {
            SendLaserOpen cmd = new SendLaserOpen();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 激光器关掉
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendLaserClose()
        {
            SendLaserClose cmd = new SendLaserClose();
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 自动对焦
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendLaserAutofocus()
        {
            SendLaserAutofocus cmd = new SendLaserAutofocus();
            var result = await this.serialPort.SendCmd<AutofocusResult>(cmd);
            // The reply also carries the laser distance and lens position, but only the Result
            // flag reaches the caller. Value is read only after Success is true.
            return result.Success && result.Value.Result;
        }

        /// <summary>
        /// 激光器设置焦距
        /// </summary>
        /// <param name="lensLenght">焦距</param>
        /// <returns></returns>
        public async Task<bool> SendLaserCoefficient(StructLensLenght lensLenght)
        {
            SendLaserCoefficient cmd = new SendLaserCoefficient(lensLenght);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 激光器读取焦距
        /// </summary>
        /// <returns></returns>
        public async Task<Result<StructLensLenght>> ReadLaserCoefficient()
        {
            ReadLaserCoefficient cmd = new ReadLaserCoefficient();
            return await this.serialPort.SendCmd<StructLensLenght>(cmd);
        }

        /// <summary>
        /// 黑标校准-挡板开关
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendBlackCalibrationShutter(bool isOpen)
        {
            SendBlackCalibrationShutter cmd = new SendBlackCalibrationShutter(isOpen);
            var result = await this.serialPort.SendCmd<bool>(cmd);
            // Same echo check as SendLamp: the reply must match isOpen.
            return result.Success && result.Value == isOpen;
        }


        /// <summary>
        /// 拾取数据
        /// </summary>
        /// <param name="isSci"></param>
        /// <returns></returns>
        public async Task<bool> SendPick(bool isSci)
        {
            SendPick cmd = new SendPick(isSci);
            // isSci is passed to the command unchanged, and the reply is reduced to the usual
            // success-and-true flag.
            var result = await this.serialPort?.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 白标测量
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendWhiteCalibrationMeasure()
        {
            SendWhiteCalibrationMeasure cmd = new SendWhiteCalibrationMeasure();
            var result = await this.serialPort?.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 发送内置白板矫正
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendInternalWhiteCalibration()
        {
            SendInternalWhiteCalibration cmd = new SendInternalWhiteCalibration();
            var result = await this.serialPort?.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 黑标测量
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendBlackCalibrationMeasure()
        {
            SendBlackCalibrationMeasure cmd = new SendBlackCalibrationMeasure();
            var result = await this.serialPort?.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 校准测量
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendCalibrationMeasure()
        {
            SendCalibrationMeasure cmd = new SendCalibrationMeasure();
            var result = await this.serialPort?.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 发送FLASH数据
        /// </summary>
        /// <param name="sectorIndex"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<bool> SendSectorData(int sectorIndex, byte[] data)
        {
            // sectorIndex and data go to the command as given and are sent with a single SendCmd
            // call.
            SendSectorDataCmd cmd = new SendSectorDataCmd(sectorIndex, data);
            var result = await this.serialPort?.SendCmd<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// Same command and result handling as SendSectorData, but sent through SendCmdFast.
        /// </summary>
        public async Task<bool> SendSectorDataFast(int sectorIndex, byte[] data)
        {
            SendSectorDataCmd cmd = new SendSectorDataCmd(sectorIndex, data);

            var result = await this.serialPort?.SendCmdFast<bool>(cmd);
            return result.Success && result.Value;
        }

        /// <summary>
        /// 读取FLASH数据
        /// </summary>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public async Task<Result<byte[]>> ReadSectorData(int sectorIndex, int start, int length)
        {
            // Requests length bytes from offset start in sector sectorIndex, as passed to the
            // command, and returns the reply bytes raw.
            ReadSectorDataCmd cmd = new ReadSectorDataCmd(sectorIndex, start, length);
            return await this.serialPort?.SendCmd<byte[]>(cmd);
        }

        /// <summary>
        /// Same request as ReadSectorData, sent through SendCmdFast.
        /// </summary>
        public async Task<Result<byte[]>> ReadSectorDataFast(int sectorIndex, int start, int length)
        {
            ReadSectorDataCmd cmd = new ReadSectorDataCmd(sectorIndex, start, length);
            return await this.serialPort.SendCmdFast<byte[]>(cmd);
        }

        public async Task<bool> SendInteralWhiteBoardPosition(ushort position)
        {
            // Builds the command inline, and the result follows the usual success-and-true
            // pattern.
            var result = await this.serialPort.SendCmd<bool>(new SendInternalWhiteBoardPosition(position));
            return result.Success && result.Value;
        }
        #endregion
    }
}
