/*
 * Drives one stepper-motor controller over a serial Modbus link. Most properties send one command
 * through Modbus.SendCmd on a shared serial stream and wrap any failure in a new Exception. Open
 * opens the port, resets the running state and writes the cached subdivision, and only then marks
 * the motor connected. Rest, MoveAbs, MoveRel and MoveAlways run on the thread pool and claim an
 * _executing flag, so a call made while another is running is skipped. Each switches the run mode,
 * sends target and state commands, and most then poll CurrentRunSpeed until the motor stops.
 * Millimetres are converted to pulses from the step angle, the subdivision and the screw pitch.
 */
using StepMotors.Cmd;
using StepMotors.Enums;
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace StepMotors
{
    /// <summary>
    /// Every property except IsConnected queries or writes the controller on each access instead of
    /// returning a stored value, so reading one costs a serial round trip and can throw.
    /// </summary>
    public class StepMotor
    {
        /// <summary>
        /// Built once in the constructor over _serialPort and used by every command; Close disposes
        /// it and nothing here recreates it.
        /// </summary>
        private readonly SerialStream _stream;
        private readonly byte _slaveAddress;
        /// <summary>
        /// Treated by the millimetre conversions as travel in millimetres per motor turn.
        /// </summary>
        private readonly float _screwsPitch;
        /// <summary>
        /// Full-step angle in degrees; 360 divided by it and truncated is SingleTurnStep, e.g. 1.8
        /// gives 200 steps per turn.
        /// </summary>
        private readonly float _stepAngle;
        /// <summary>
        /// Local microstep factor used by the pulse conversions. It starts as the constructor
        /// argument and is written to the controller in Open. Only a successful Subdivision set
        /// replaces it, always with 1, 2, 4, 8 or 16; the getter does not refresh it. With 1.8
        /// degree steps, factor 8 and a 5 mm pitch, one turn is 200 * 8 = 1600 pulses and
        /// OneMillimeterPulses is 1600 / 5 = 320.
        /// </summary>
        private int _subdivision;
        private const int RunModeSwitchDelayMilliseconds = 100;
        /// <summary>
        /// Poll interval used while a start or end callback is still pending; otherwise polling
        /// runs every 500 ms.
        /// </summary>
        private const int WaitWithCallbacksPollingMilliseconds = 100;
        /// <summary>
        /// Back-to-back failed speed reads after which either wait loop throws; any successful read
        /// resets the count.
        /// </summary>
        private const int MaxConsecutiveCurrentRunSpeedReadFailures = 5;

        /// <summary>
        /// Fixed link settings of 115200 baud, 8 data bits, no parity and one stop bit, with a 2000
        /// ms read timeout and a 500 ms write timeout; only PortName is set later, in Open.
        /// </summary>
        private readonly SerialPort _serialPort = new SerialPort()
        {
            BaudRate = 115200,
            Parity = Parity.None,
            StopBits = StopBits.One,
            DataBits = 8,
            ReadTimeout = 2000,
            WriteTimeout = 500
        };

        /// <summary>
        /// Set only at the end of a fully successful Open and cleared by Close.
        /// </summary>
        private bool _connected = false;
        /// <summary>
        /// Busy flag for Rest, MoveAbs, MoveRel and MoveAlways, each of which claims it with
        /// Interlocked.Exchange and clears it in finally. Stop and the property accessors ignore
        /// it, so they still work during a move.
        /// </summary>
        private bool _executing = false;
        /// <summary>
        /// 电机运动一圈所需要的步数，单拍
        /// </summary>
        private int SingleTurnStep => (int)(360 / _stepAngle);

        /// <summary>
        /// 电机运动一圈所需要的脉冲数
        /// </summary>
        private int SingleTurnPulses => SingleTurnStep * _subdivision;

        /// <summary>
        /// 移动一毫米所需要发出的脉冲数
        /// </summary>
        private int OneMillimeterPulses => (int)(SingleTurnPulses / _screwsPitch);

        /// <summary>
        /// 电机可以工作的最大速度
        /// </summary>
        public int MaxSpeed
        {
            get
            {
                try
                {
                    return Modbus.SendCmd<int>(this._stream, new GetMaxSpeedCmd(_slaveAddress));
                }
                catch (Exception ex)
                {
                    // Failures here and in the other Modbus-backed accessors become a plain
                    // Exception with the original as InnerException, so callers cannot catch a
                    // narrower type.
                    throw new Exception("获取最大速度失败", ex);
                }
            }
            set
            {
                try
                {
                    Modbus.SendCmd<string>(this._stream, new SetMaxSpeedCmd(_slaveAddress, value));
                }
                catch (Exception ex)
                {
                    throw new Exception("设置最大速度失败: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// 电机需要运行到上位机指定的目标速度
        /// </summary>
        public int TargetSpeed
        {
            get
            {
                try
                {
                    return Modbus.SendCmd<int>(this._stream, new GetTargetSpeedCmd(_slaveAddress));
                }
                catch (Exception ex)
                {
                    throw new Exception("获取目标速度失败", ex);
                }
            }
            set
            {
                try
                {
                    Modbus.SendCmd<string>(this._stream, new SetTargetSpeedCmd(_slaveAddress, value));
                }
                catch (Exception ex)
                {
                    throw new Exception("设置目标速度失败: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// One-line state snapshot for the log messages. Reading the SerialPort can throw
        /// ObjectDisposedException; the snapshot then reports the port as disposed instead of
        /// failing the log call.
        /// </summary>
        private string DebugInfo
        {
            get
            {
                try
                {
                    return $"slave={_slaveAddress}, port={_serialPort.PortName}, isOpen={_serialPort.IsOpen}, connected={_connected}, executing={_executing}";
                }
                catch (ObjectDisposedException)
                {
                    return $"slave={_slaveAddress}, port=disposed, isOpen=false, connected={_connected}, executing={_executing}";
                }
            }
        }

        /// <summary>
        /// 返回连接状态
        /// </summary>
        public bool IsConnected
        {
            // Needs both the flag from Open and an open port, so it turns false as soon as the
            // port stops reporting open, even if Close has not run.
            get => _connected && _serialPort.IsOpen;
        }

        /// <summary>
        /// 步进电机每移动一步对应的脉冲数
        /// </summary>

        public int Subdivision
        {
            get
            {
                try
                {
                    // The controller returns a code, not the factor: codes 0 to 4 become 1, 2, 4,
                    // 8 and 16 (1 shifted left by the code), and any other code reads as 8.
                    int code = Modbus.SendCmd<int>(this._stream, new GetSubdivisionCmd(_slaveAddress));

                    switch (code)
                    {
                        case 0:
                            return 1;    //1位细分数
                        case 1:
                            return 2;    //2位细分数
                        case 2:
                            return 4;    //4位细分数
                        case 3:
                            return 8;    //8位细分数
                        case 4:
                            return 16;    //16位细分数
                        default:
                            return 8;  //默认8位细分数
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("获取细分失败", ex);
                }
            }
            set
            {
                try
                {
                    // Reverse of the getter's mapping; any unsupported value, such as 3 or 32, is
                    // sent as code 3, i.e. factor 8.
                    int v = 0;
                    switch (value)
                    {
                        case 1:
                            v = 0;    //1位细分数
                            break;

                        case 2:
                            v = 1;    //2位细分数
                            break;

                        case 4:
                            v = 2;    //4位细分数
                            break;

                        case 8:
                            v = 3;    //8位细分数
                            break;

                        case 16:
                            v = 4;    //16位细分数
                            break;

                        default:
                            v = 3;    //默认8位细分数
                            break;
                    }

                    Modbus.SendCmd<string>(this._stream, new SetSubdivisionCmd(_slaveAddress, (short)v));
                    // Rebuilt from the code actually sent, so it matches the controller: value 16
                    // gives v = 4 and 1 << 4 = 16, value 3 gives 8. If SendCmd throws, this line
                    // is skipped and the old factor stays.
                    _subdivision = 1 << v;
                }
                catch (Exception ex)
                {
                    throw new Exception("设置细分失败", ex);
                }
            }
        }

        /// <summary>
        /// 电机可以运行的速度
        /// </summary>
        public int MinSpeed
        {
            get
            {
                try
                {
                    return Modbus.SendCmd<int>(this._stream, new GetMinSpeedCmd(_slaveAddress));
                }
                catch (Exception ex)
                {
                    throw new Exception("获取最小速度失败", ex);
                }
            }
            set
            {
                try
                {
                    Modbus.SendCmd<string>(_stream, new SetMinSpeedCmd(_slaveAddress, value));
                }
                catch (Exception ex)
                {
                    throw new Exception("设置最小速度失败", ex);
                }
            }
        }

        /// <summary>
        /// 寻找原点速度，及空载速度。此速度不能超过最大设定速度
        /// </summary>
        public int FindOriginSpeed
        {
            get
            {
                try
                {
                    return Modbus.SendCmd<int>(this._stream, new GetFindOriginSpeedCmd(_slaveAddress));
                }
                catch (Exception ex)
                {
                    throw new Exception("获取寻找原点速度失败", ex);
                }
            }
            set
            {
                try
                {
                    Modbus.SendCmd<string>(this._stream, new SetFindOriginSpeed(_slaveAddress, value));
                    // MaxSpeed is set to the same value next; if that write fails, the origin
                    // speed has already been stored and the error still reads as an origin-speed
                    // failure.
                    this.MaxSpeed = value;
                }
                catch (Exception ex)
                {
                    throw new Exception("设置寻找原点速度失败", ex);
                }
            }
        }

        /// <summary>
        /// 电机接近原点的速度
        /// </summary>
        public int ApproachingOriginSpeed
        {
            get
            {
                try
                {
                    return Modbus.SendCmd<int>(this._stream, new GetApproachingOriginSpeedCmd(_slaveAddress));
                }
                catch (Exception ex)
                {
                    throw new Exception("获取接近原点速度失败", ex);
                }
            }
            set
            {
                try
                {
                    Modbus.SendCmd<string>(this._stream, new SetApproachingOriginSpeedCmd(_slaveAddress, value));
                }
                catch (Exception ex)
                {
                    throw new Exception("设置接近原点速度失败", ex);
                }
            }
        }

        /// <summary>
        /// 加速度
        /// </summary>
        public int Acceleration
        {
            get
            {
                try
                {
                    return Modbus.SendCmd<int>(this._stream, new GetAccelerationCmd(_slaveAddress));
                }
                catch (Exception ex)
                {
                    throw new Exception("获取加速度失败", ex);
                }
            }
            set
            {
                try
                {
                    Modbus.SendCmd<string>(this._stream, new SetAccelerationCmd(_slaveAddress, value));
                }
                catch (Exception ex)
                {
                    throw new Exception("设置加速度失败", ex);
                }
            }
        }

        /// <summary>
        /// 减速度
        /// </summary>
        public int Deceleration
        {
            get
            {
                try
                {
                    return Modbus.SendCmd<int>(this._stream, new GetDecelerationCmd(_slaveAddress));
                }
                catch (Exception ex)
                {
                    throw new Exception("获取减速度失败", ex);
                }
            }
            set
            {
                try
                {
                    Modbus.SendCmd<string>(this._stream, new SetDecelerationCmd(_slaveAddress, value));
                }
                catch (Exception ex)
                {
                    throw new Exception("设置减速度失败", ex);
                }
            }
        }

        /// <summary>
        /// 电机当前转速
        /// 此速度是电机实时速度，和系统运动加减速有关；但不一定等于加减速曲线所设置的速度
        /// 以下情况导致此速度与加减速曲线不一致：
        /// 1.启动时，Pmod本身会有传输延时 
        /// 2.启动时，载台的惯量
        /// 3.状态机经过减速阶段（即以减速速度结束定位）
        /// </summary>
        public int CurrentRunSpeed
        {
            get
            {
                try
                {
                    // Logged only with polling trace on, since both wait loops read this every
                    // poll.
                    int speed = Modbus.SendCmd<int>(this._stream, new GetCurrentRunSpeedCmd(_slaveAddress));
                    DebugLogger.WriteVerbose(nameof(StepMotor), $"CurrentRunSpeed=>{speed}, {DebugInfo}", DebugLogger.EnablePollingTrace);
                    return speed;
                }
                catch (Exception ex)
                {
                    throw new Exception("获取当前电机运动速度失败", ex);
                }
            }
        }

        /// <summary>
        /// 电机运转速度; 为了兼容老的写法，设定这样一个属性
        /// </summary>
        public int RunSpeed
        {
            // Reads return the controller's target speed. Writes set the target speed and then the
            // maximum speed to the same value, so if the second write fails, only the target has
            // changed.
            get => this.TargetSpeed;
            set
            {
                TargetSpeed = value;
                MaxSpeed = value;
            }
        }

        /// <summary>
        /// 电机的运动位置，精确度为“脉冲数量”
        /// </summary>
        public int Position
        {
            get
            {
                try
                {
                    return Modbus.SendCmd<int>(this._stream, new GetMotorPositionCmd(_slaveAddress));
                }
                catch (Exception ex)
                {
                    throw new Exception("获取电机当前位置失败", ex);
                }
            }
        }

        /// <summary>
        /// 电机的运动方向。false表示正方向，true表示反方向
        /// 
        /// 位置模式下，CW=当前位置大于目标位置时=ture ；CCW=当前位置小于目标位置时=false
        /// 速度模式下，CW=目标运行速度<0时，ture ；CCW=false
        /// </summary>
        public bool Direction
        {
            get
            {
                try
                {
                    return Modbus.SendCmd<bool>(this._stream, new GetDirectionCmd(_slaveAddress));
                }
                catch (Exception ex)
                {
                    throw new Exception("获取电机运动方向失败", ex);
                }
            }
            set
            {
                try
                {
                    Modbus.SendCmd<string>(this._stream, new SetDirectionCmd(_slaveAddress, value));
                }
                catch (Exception ex)
                {
                    throw new Exception("设置电机运动方向", ex);
                }
            }
        }

        /// <summary>
        /// Stores the mechanical parameters and wraps the port; nothing is sent until Open, where
        /// the subdivision is normalised through the Subdivision setter.
        /// </summary>
        public StepMotor(byte slaveAddress, float screwsPitch, float stepAngle = 1.8F, int subdivision = 8)
        {
            _slaveAddress = slaveAddress;
            _screwsPitch = screwsPitch;
            _stepAngle = stepAngle;
            _subdivision = subdivision;
            _stream = new SerialStream(_serialPort);
            DebugLogger.Write(nameof(StepMotor), $"Create StepMotor, slave={_slaveAddress}, screwsPitch={_screwsPitch}, stepAngle={_stepAngle}, subdivision={_subdivision}");
        }

        /// <summary>
        /// 打开电机
        /// </summary>
        /// <param name="portName"></param>
        /// <returns>true表示成功；false表示失败</returns>
        public Task<bool> Open(string portName)
        {
            // Runs on the thread pool and reports failure as false instead of throwing. The port
            // must be open before any command. The running state is reset first, and the
            // slave-address read must succeed before the subdivision is written.
            return Task.Run(() =>
            {
                try
                {
                    DebugLogger.Write(nameof(StepMotor), $"Open begin, port={portName}, {DebugInfo}");
                    _serialPort.PortName = portName;
                    _serialPort.Open();
                    DebugLogger.Write(nameof(StepMotor), $"SerialPort opened, {DebugInfo}");

                    // 设置运行状态时，需要清除接近、电机回零标志
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.重置));

                    var motorId = Modbus.SendCmd<int>(_stream, new GetSlaveAddressCmd(_slaveAddress));

                    //设置细分
                    this.Subdivision = this._subdivision;

                    _connected = true;
                    DebugLogger.Write(nameof(StepMotor), $"Open success, {DebugInfo}");
                    return _connected;
                }
                catch (Exception ex)
                {
                    DebugLogger.Error(nameof(StepMotor), ex, $"Open failed, port={portName}, {DebugInfo}");
                    // Any failure after opening closes the port again, so a later Open can set
                    // PortName and retry; _connected stays false.
                    _serialPort.Close();
                    return false;
                }
            });
        }

        /// <summary>
        /// 关闭电机
        /// </summary>
        /// <returns>true表示成功；false表示失败</returns>
        public Task Close()
        {
            // The port is closed and disposed only if it was open, while the stream is always
            // disposed. _connected is cleared in finally, so IsConnected is false even when a
            // dispose call throws; that exception surfaces through the returned task.
            return Task.Run(() =>
            {
                try
                {
                    DebugLogger.Write(nameof(StepMotor), $"Close begin, {DebugInfo}");
                    if (_serialPort.IsOpen)
                    {
                        _serialPort.Close();
                        _serialPort.Dispose();
                    }
                    _stream.Dispose();
                    DebugLogger.Write(nameof(StepMotor), $"Close serial resources disposed, {DebugInfo}");
                }
                finally
                {
                    _connected = false;
                    DebugLogger.Write(nameof(StepMotor), $"Close end, {DebugInfo}");
                }
            });
        }

        /// <summary>
        /// 重置电机
        /// </summary>
        public Task Rest()
        {
            // Homing sequence. It stops the motor, resets, writes the origin regression type and
            // mode, and resets again. It then steps the state through 启动定位, 启动寻找原点 and 启动寻找原点 |
            // 电机回零, waits for zero speed and ends with a reset.
            return Task.Run(async () =>
            {
                // Exchange sets the flag and returns its old value atomically, so of two
                // concurrent callers only one proceeds; the other's task completes normally
                // without doing anything.
                if (Interlocked.Exchange(ref _executing, true))
                {
                    DebugLogger.Write(nameof(StepMotor), $"Rest skipped because another action is executing, {DebugInfo}");
                    return;
                }

                try
                {
                    _executing = true;
                    DebugLogger.Write(nameof(StepMotor), $"Rest begin, {DebugInfo}");
                    // Stop does not check _executing, so it can run while this method holds the
                    // flag.
                    await this.Stop();
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.重置));
                    Modbus.SendCmd<string>(_stream, new SetOriginRegressionTypeCmd(_slaveAddress));
                    Modbus.SendCmd<string>(_stream, new SetOriginRegressionModeCmd(_slaveAddress));
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.重置));
                    // Combined states are bitwise ORs of EnumRunningState values, sent as a short.
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.启动定位));
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.启动寻找原点));
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.启动寻找原点 | (short)EnumRunningState.电机回零));

                    await WaitMotorStop();

                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.重置));
                    DebugLogger.Write(nameof(StepMotor), $"Rest success, {DebugInfo}");
                }
                catch (Exception ex)
                {
                    DebugLogger.Error(nameof(StepMotor), ex, $"Rest failed, {DebugInfo}");
                    throw new Exception("电机复位失败", ex);
                }
                finally
                {
                    // Cleared on every path, failures included, so a failed action does not block
                    // later ones.
                    _executing = false;
                    DebugLogger.Write(nameof(StepMotor), $"Rest end, {DebugInfo}");
                }
            });
        }

        /// <summary>
        /// 移动电机到到绝对位置
        /// </summary>
        /// <param name="position">绝对位置</param>
        /// <param name="start">开始均速时的回调方法</param>
        /// <param name="end">结束均速时的回调方法</param>
        /// <param name="stop">停止时的回调方法</param>
        public Task MoveAbs(float position, Action start = null, Action end = null, Action stop = null)
        {
            // Absolute move in millimetres. The target pulses, current position and configured
            // speed are read first to size a start timeout. The controller is then switched to
            // position mode, given the target and started with the same three state writes Rest
            // uses.
            return Task.Run(async () =>
            {
                if (Interlocked.Exchange(ref _executing, true))
                {
                    DebugLogger.Write(nameof(StepMotor), $"MoveAbs skipped because another action is executing, position={position}, {DebugInfo}");
                    return;
                }

                try
                {
                    _executing = true;
                    DebugLogger.Write(nameof(StepMotor), $"MoveAbs begin, position={position}, callbacks={start != null || end != null || stop != null}, {DebugInfo}");
                    // Truncates toward zero, whereas Millimeter2Pulses rounds: 12.5 mm at 320
                    // pulses per mm is 4000, and 0.004 mm is 1.28, giving 1.
                    int pulses = (int)(position * this.OneMillimeterPulses);
                    int currentPulses = Position;
                    // The controller's target speed, which the callback wait compares the live
                    // speed against.
                    int runSpeed = RunSpeed;
                    // Expected travel time plus a 3000 ms margin; it limits how long zero-speed
                    // readings are accepted before motion is seen.
                    int moveStartTimeoutMilliseconds = CalculateMoveTimeoutMilliseconds(currentPulses, pulses, runSpeed);
                    DebugLogger.Write(nameof(StepMotor), $"MoveAbs plan, position={position}, targetPulses={pulses}, currentPulses={currentPulses}, runSpeed={runSpeed}, moveStartTimeout={moveStartTimeoutMilliseconds}ms, {DebugInfo}");

                    // 设置运动模式.上位机通过发送启动定位命令启动电机，驱动器会以一个恒定运转速度运行
                    PrepareRunMode(EnumRunMode.PositionMode);
                    Modbus.SendCmd<string>(this._stream, new SetTargetPositionCmd(_slaveAddress, pulses));
                    Modbus.SendCmd<string>(this._stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.启动定位));
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.启动寻找原点));
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.启动寻找原点 | (short)EnumRunningState.电机回零));
                    // Passing any of start, end or stop selects WaitMotorStopWith2TargetSpeed;
                    // with none, the plain WaitMotorStop runs and no start timeout applies.
                    DebugLogger.Write(nameof(StepMotor), $"MoveAbs command sent, position={position}, {DebugInfo}");

                    //等待步进电机停止
                    if ( start != null || end != null || stop != null)
                        await WaitMotorStopWith2TargetSpeed(runSpeed, pulses, moveStartTimeoutMilliseconds, start, end, stop);
                    else
                        await WaitMotorStop();

                    DebugLogger.Write(nameof(StepMotor), $"MoveAbs success, position={position}, targetPulses={pulses}, {DebugInfo}");
                }
                catch (Exception ex)
                {
                    DebugLogger.Error(nameof(StepMotor), ex, $"MoveAbs failed, position={position}, {DebugInfo}");
                    throw new Exception("移动电机失败", ex);
                }
                finally
                {
                    _executing = false;
                    DebugLogger.Write(nameof(StepMotor), $"MoveAbs end, position={position}, {DebugInfo}");
                }
            });
        }

        /// <summary>
        /// 移动电机到相对位置（当前位置）
        /// </summary>
        /// <param name="position">绝对位置</param>
        public Task MoveRel(float position)
        {
            // Converts the distance like MoveAbs and differs from it in adding 启动相对模式 to the last
            // two state writes, in reading no position first and in always using WaitMotorStop, so
            // there are no callbacks or start timeout.
            return Task.Run(async () =>
            {
                if (Interlocked.Exchange(ref _executing, true))
                {
                    DebugLogger.Write(nameof(StepMotor), $"MoveRel skipped because another action is executing, position={position}, {DebugInfo}");
                    return;
                }

                try
                {
                    _executing = true;
                    DebugLogger.Write(nameof(StepMotor), $"MoveRel begin, position={position}, {DebugInfo}");
                    int pulses = (int)(position * this.OneMillimeterPulses);
                    DebugLogger.Write(nameof(StepMotor), $"MoveRel plan, position={position}, targetPulses={pulses}, {DebugInfo}");

                    // 设置运动模式.上位机通过发送启动定位命令启动电机，驱动器会以一个恒定运转速度运行
                    PrepareRunMode(EnumRunMode.PositionMode);
                    Modbus.SendCmd<string>(this._stream, new SetTargetPositionCmd(_slaveAddress, pulses));

                    Modbus.SendCmd<string>(this._stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.启动定位));
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.启动寻找原点 | (short)EnumRunningState.启动相对模式));
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.启动寻找原点 | (short)EnumRunningState.电机回零 | (short)EnumRunningState.启动相对模式));
                    DebugLogger.Write(nameof(StepMotor), $"MoveRel command sent, position={position}, {DebugInfo}");

                    //等待步进电机停止
                    await WaitMotorStop();
                    DebugLogger.Write(nameof(StepMotor), $"MoveRel success, position={position}, targetPulses={pulses}, {DebugInfo}");
                }
                catch (Exception ex)
                {
                    DebugLogger.Error(nameof(StepMotor), ex, $"MoveRel failed, position={position}, {DebugInfo}");
                    throw new Exception("移动电机失败", ex);
                }
                finally
                {
                    _executing = false;
                    DebugLogger.Write(nameof(StepMotor), $"MoveRel end, position={position}, {DebugInfo}");
                }
            });
        }

        /// <summary>
        /// 电机持续运动
        /// </summary>
        public Task MoveAlways()
        {
            // Starts speed-mode running and finishes once the commands are sent. Nothing here
            // waits for or ends the motion, and _executing is released right away, so another
            // action can claim it while the motor still turns.
            return Task.Run(() =>
            {
                if (Interlocked.Exchange(ref _executing, true))
                {
                    DebugLogger.Write(nameof(StepMotor), $"MoveAlways skipped because another action is executing, {DebugInfo}");
                    return;
                }
                try
                {
                    _executing = true;
                    DebugLogger.Write(nameof(StepMotor), $"MoveAlways begin, {DebugInfo}");
                    PrepareRunMode(EnumRunMode.SpeedMode);
                    // A second reset follows the one in PrepareRunMode before the state is stepped
                    // through 启动定位 and 启动寻找原点.
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.重置));
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.启动定位));
                    Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.启动寻找原点));
                    DebugLogger.Write(nameof(StepMotor), $"MoveAlways success, {DebugInfo}");
                }
                catch (Exception ex)
                {
                    DebugLogger.Error(nameof(StepMotor), ex, $"MoveAlways failed, {DebugInfo}");
                    throw new Exception("移动电机失败", ex);
                }
                finally
                {
                    _executing = false;
                    DebugLogger.Write(nameof(StepMotor), $"MoveAlways end, {DebugInfo}");
                }
            });
        }

        /// <summary>
        /// 紧急停止
        /// </summary>
        /// <returns></returns>
        public Task Stop()
        {
            // Sets the operation stop mode to true and then sends the stop command; it neither
            // checks nor changes _executing.
            return Task.Run(() =>
            {
                try
                {
                    DebugLogger.Write(nameof(StepMotor), $"Stop begin, {DebugInfo}");
                    //设置急停模式
                    Modbus.SendCmd<string>(_stream, new SetOperationStopModeCmd(_slaveAddress, true));

                    //启动急停
                    Modbus.SendCmd<string>(_stream, new StopCmd(_slaveAddress));
                    DebugLogger.Write(nameof(StepMotor), $"Stop success, {DebugInfo}");
                }
                catch (Exception ex)
                {
                    DebugLogger.Error(nameof(StepMotor), ex, $"Stop failed, {DebugInfo}");
                    throw new Exception("电机急停失败", ex);
                }
            });
        }

        /// <summary>
        /// 毫米转步数
        /// </summary>
        /// <param name="millimeter"></param>
        /// <returns></returns>
        public int Millimeter2Step(float millimeter)
        {
            // Works in full steps, ignoring subdivision: 10 mm at a 5 mm pitch is 10 / 5 * 200 =
            // 400 steps. Math.Round's default rounds ties to even.
            return (int)Math.Round((millimeter / _screwsPitch * SingleTurnStep), 0);
        }

        /// <summary>
        /// 步数 转 毫米
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        public float Step2Millimeter(int step)
        {
            return step / (float)SingleTurnStep * _screwsPitch;
        }

        public float Pulses2Millimeter(int pulses)
        {
            // Uses the truncated OneMillimeterPulses, e.g. 4000 / 320 = 12.5 mm.
            return pulses / (float)OneMillimeterPulses;
        }

        public int Millimeter2Pulses(float millimeter)
        {
            // Rounds to the nearest pulse, ties to even, e.g. 12.5 * 320 = 4000.
            return (int)Math.Round((millimeter * OneMillimeterPulses), 0);
        }

        /// <summary>
        /// Resets the state, blocks the pool thread for RunModeSwitchDelayMilliseconds, then writes
        /// the run mode; MoveAbs, MoveRel and MoveAlways call it before any target or start
        /// command.
        /// </summary>
        private void PrepareRunMode(EnumRunMode runMode)
        {
            DebugLogger.Write(nameof(StepMotor), $"PrepareRunMode begin, runMode={runMode}, delay={RunModeSwitchDelayMilliseconds}ms, {DebugInfo}");
            Modbus.SendCmd<string>(_stream, new SetMotorRunningStateCmd(_slaveAddress, (short)EnumRunningState.重置));
            Thread.Sleep(RunModeSwitchDelayMilliseconds);
            DebugLogger.Write(nameof(StepMotor), $"PrepareRunMode switching, runMode={runMode}, {DebugInfo}");
            Modbus.SendCmd<string>(_stream, new SetRunModeCmd(_slaveAddress, runMode));
            DebugLogger.Write(nameof(StepMotor), $"PrepareRunMode success, runMode={runMode}, {DebugInfo}");
        }

        /// <summary>
        /// Sleeps 500 ms before each read of CurrentRunSpeed and finishes once a read gives zero or
        /// less. The fifth failed read in a row throws, and that error is wrapped again as a wait
        /// failure. If the first read already gives zero, for example before the motor has started,
        /// the wait ends after one poll.
        /// </summary>
        private Task WaitMotorStop()
        {
            return Task.Run(() =>
            {
                try
                {
                    DebugLogger.Write(nameof(StepMotor), $"WaitMotorStop begin, {DebugInfo}");
                    int runSpeed;
                    int consecutiveFailures = 0;
                    int polls = 0;
                    do
                    {
                        Thread.Sleep(500);
                        polls++;
                        if (!TryGetCurrentRunSpeed(out runSpeed))
                        {
                            consecutiveFailures++;
                            DebugLogger.Write(nameof(StepMotor), $"WaitMotorStop read speed failed, loop={polls}, failedCount={consecutiveFailures}, {DebugInfo}");
                            if (consecutiveFailures >= MaxConsecutiveCurrentRunSpeedReadFailures)
                            {
                                throw new Exception("连续读取当前运行速度失败");
                            }

                            Thread.Sleep(100);
                            // A failed read waits another 100 ms and fakes a speed of 1. Continue
                            // jumps to the while test, so the loop goes on instead of treating the
                            // failure as a stop.
                            runSpeed = 1;
                            continue;
                        }

                        // Only consecutive failures count: fail, fail, success, fail leaves the
                        // counter at 1.
                        consecutiveFailures = 0;
                        DebugLogger.Write(nameof(StepMotor), $"WaitMotorStop polling, loop={polls}, runSpeed={runSpeed}, {DebugInfo}");
                    } while (runSpeed > 0);

                    DebugLogger.Write(nameof(StepMotor), $"WaitMotorStop success, loops={polls}, {DebugInfo}");
                }
                catch (Exception ex)
                {
                    DebugLogger.Error(nameof(StepMotor), ex, $"WaitMotorStop failed, {DebugInfo}");
                    throw new Exception("等待电机停止失败", ex);
                }
            });
        }

        /// <summary>
        /// Waits for an absolute move to end while reporting its speed profile. The start callback
        /// fires the first time the live speed is within 5 of the target speed. The end callback
        /// fires the first later time it differs by 5 or more, and stop fires when the loop ends.
        /// The loop ends on a zero or lower reading once motion was seen. If no speed was ever
        /// seen, it ends when the position is within 5 pulses of the target or the start timeout
        /// has passed.
        /// </summary>
        private Task WaitMotorStopWith2TargetSpeed(int speed, int pulses, int moveStartTimeoutMilliseconds, Action startUniformSpeedAction, Action endUniformSpeedAction, Action stopAction)
        {
            return Task.Run(() =>
            {
                try
                {
                    DebugLogger.Write(nameof(StepMotor), $"WaitMotorStopWith2TargetSpeed begin, speed={speed}, pulses={pulses}, moveStartTimeout={moveStartTimeoutMilliseconds}ms, hasStart={startUniformSpeedAction != null}, hasEnd={endUniformSpeedAction != null}, hasStop={stopAction != null}, {DebugInfo}");
                    int runSpeed;
                    int consecutiveFailures = 0;
                    int polls = 0;
                    // Polls every 100 ms when a start or end callback exists, 500 ms when only
                    // stop is given, and slows to 500 ms once both phases are seen.
                    int pollingIntervalMilliseconds = startUniformSpeedAction == null && endUniformSpeedAction == null ? 500 : WaitWithCallbacksPollingMilliseconds;
                    // Keeps a zero reading taken before the motor starts from ending the wait.
                    bool isMoved = false;
                    bool hasReachedStartUniformSpeed = false;
                    bool hasReachedEndUniformSpeed = false;
                    int lastPrintedRunSpeed = int.MinValue;
                    // The start timeout is measured from here, after MoveAbs has sent the move
                    // commands.
                    DateTime moveStartedAt = DateTime.Now;
                    do
                    {
                        polls++;
                        if (pollingIntervalMilliseconds > 0)
                        {
                            Thread.Sleep(pollingIntervalMilliseconds);
                        }

                        if (!TryGetCurrentRunSpeed(out runSpeed))
                        {
                            consecutiveFailures++;
                            DebugLogger.Write(nameof(StepMotor), $"WaitMotorStopWith2TargetSpeed read speed failed, loop={polls}, failedCount={consecutiveFailures}, {DebugInfo}");
                            if (consecutiveFailures >= MaxConsecutiveCurrentRunSpeedReadFailures)
                            {
                                throw new Exception("连续读取当前运行速度失败");
                            }

                            Thread.Sleep(100);
                            // Continue skips the phase checks, so a failed read never sets isMoved
                            // or fires a callback.
                            runSpeed = 1;
                            continue;
                        }

                        consecutiveFailures = 0;
                        // Besides trace mode, a line is logged on the first poll, every tenth
                        // poll, at zero speed, and when the speed moved 20 or more from the last
                        // printed value.
                        if (DebugLogger.EnablePollingTrace
                            || polls == 1
                            || polls % 10 == 0
                            || runSpeed == 0
                            || lastPrintedRunSpeed == int.MinValue
                            || Math.Abs(runSpeed - lastPrintedRunSpeed) >= 20)
                        {
                            DebugLogger.Write(nameof(StepMotor), $"WaitMotorStopWith2TargetSpeed polling, loop={polls}, runSpeed={runSpeed}, isMoved={isMoved}, startUniform={hasReachedStartUniformSpeed}, endUniform={hasReachedEndUniformSpeed}, sleep={pollingIntervalMilliseconds}, {DebugInfo}");
                            lastPrintedRunSpeed = runSpeed;
                        }
                        if (runSpeed > 0)
                        {
                            isMoved = true;

                            // With target 2000, reads of 1200, 1996, 2003 and 1990 give: nothing,
                            // start (off by 4), nothing (off by 3) and end (off by 10). A reading
                            // exactly 5 off meets both tests, but only one branch runs per poll.
                            if (!hasReachedStartUniformSpeed && Math.Abs(speed - runSpeed) <= 5)
                            {
                                hasReachedStartUniformSpeed = true;
                                DebugLogger.Write(nameof(StepMotor), $"WaitMotorStopWith2TargetSpeed start uniform speed, loop={polls}, runSpeed={runSpeed}, targetSpeed={speed}, {DebugInfo}");
                                InvokeMoveCallback("start uniform speed", startUniformSpeedAction);
                            }
                            else if (hasReachedStartUniformSpeed && !hasReachedEndUniformSpeed && Math.Abs(speed - runSpeed) >= 5)
                            {
                                hasReachedEndUniformSpeed = true;
                                DebugLogger.Write(nameof(StepMotor), $"WaitMotorStopWith2TargetSpeed end uniform speed, loop={polls}, runSpeed={runSpeed}, targetSpeed={speed}, {DebugInfo}");
                                InvokeMoveCallback("end uniform speed", endUniformSpeedAction);
                            }
                            else if (hasReachedStartUniformSpeed && hasReachedEndUniformSpeed)
                            {
                                pollingIntervalMilliseconds = 500;
                            }
                        }
                        else if (!isMoved)
                        {
                            // Zero or negative speed before any motion. The position check still
                            // recognises a move that finished between polls or a target equal to
                            // the position; e.g. target 4000 at position 3997 counts as reached.
                            int currentPulses = Position;
                            double elapsedMilliseconds = (DateTime.Now - moveStartedAt).TotalMilliseconds;
                            bool reachedTarget = Math.Abs(pulses - currentPulses) <= 5;
                            bool moveStartTimedOut = elapsedMilliseconds > moveStartTimeoutMilliseconds;
                            DebugLogger.Write(nameof(StepMotor), $"WaitMotorStopWith2TargetSpeed zero speed before moved, loop={polls}, currentPulses={currentPulses}, targetPulses={pulses}, reachedTarget={reachedTarget}, moveStartTimedOut={moveStartTimedOut}, elapsed={elapsedMilliseconds:0}ms, {DebugInfo}");
                            if (reachedTarget || moveStartTimedOut)
                            {
                                isMoved = true;
                            }
                        }
                    } while (runSpeed > 0 || !isMoved);

                    // If the speed never left the target band before stopping, end still fires
                    // once here, before stop.
                    if (hasReachedStartUniformSpeed && !hasReachedEndUniformSpeed)
                    {
                        hasReachedEndUniformSpeed = true;
                        DebugLogger.Write(nameof(StepMotor), $"WaitMotorStopWith2TargetSpeed end uniform speed before stop, loop={polls}, runSpeed={runSpeed}, targetSpeed={speed}, {DebugInfo}");
                        InvokeMoveCallback("end uniform speed", endUniformSpeedAction);
                    }

                    DebugLogger.Write(nameof(StepMotor), $"WaitMotorStopWith2TargetSpeed success, loops={polls}, finalSpeed={runSpeed}, isMoved={isMoved}, {DebugInfo}");
                    // Stop fires on every normal exit, including a timeout with no movement.
                    // Callbacks run synchronously on this polling thread, so a slow one delays the
                    // next poll.
                    InvokeMoveCallback("stop", stopAction);
                }
                catch (Exception ex)
                {
                    DebugLogger.Error(nameof(StepMotor), ex, $"WaitMotorStopWith2TargetSpeed failed, speed={speed}, pulses={pulses}, {DebugInfo}");
                    throw new Exception("等待电机到达目标速度失败", ex);
                }
            });
        }

        /// <summary>
        /// Does nothing for null and swallows any exception the callback throws, so a callback
        /// cannot abort the wait loop.
        /// </summary>
        private void InvokeMoveCallback(string callbackName, Action callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                DebugLogger.Write(nameof(StepMotor), $"Move callback begin, callback={callbackName}, {DebugInfo}");
                callback.Invoke();
                DebugLogger.Write(nameof(StepMotor), $"Move callback end, callback={callbackName}, {DebugInfo}");
            }
            catch (Exception ex)
            {
                // In builds without DEBUG this call is removed, so the exception is discarded with
                // no output.
                DebugLogger.Error(nameof(StepMotor), ex, $"Move callback failed, callback={callbackName}, {DebugInfo}");
            }
        }

        /// <summary>
        /// Turns CurrentRunSpeed's exception into false with runSpeed 0, letting the wait loops
        /// count failures instead of aborting on the first.
        /// </summary>
        private bool TryGetCurrentRunSpeed(out int runSpeed)
        {
            try
            {
                runSpeed = this.CurrentRunSpeed;
                DebugLogger.WriteVerbose(nameof(StepMotor), $"TryGetCurrentRunSpeed success, runSpeed={runSpeed}, {DebugInfo}", DebugLogger.EnablePollingTrace);
                return true;
            }
            catch (Exception ex)
            {
                DebugLogger.Error(nameof(StepMotor), ex, $"TryGetCurrentRunSpeed failed, {DebugInfo}");
                runSpeed = 0;
                return false;
            }
        }

        /// <summary>
        /// Treats speed as pulses per second. From 0 to 4000 pulses at 2000 it gives ceil(4000 *
        /// 1000 / 2000) = 2000 ms, plus 3000, so 5000 ms. Speed 0 returns the 3000 ms default
        /// instead of dividing by zero, and a negative speed is used by its magnitude.
        /// </summary>
        private static int CalculateMoveTimeoutMilliseconds(int currentPulses, int targetPulses, int speed)
        {
            const int defaultTimeoutMilliseconds = 3000;
            const int executionMarginMilliseconds = 3000;

            int absoluteSpeed = Math.Abs(speed);
            if (absoluteSpeed <= 0)
            {
                return defaultTimeoutMilliseconds;
            }

            int remainingPulses = Math.Abs(targetPulses - currentPulses);
            // The product is computed in double, so large pulse counts do not overflow int before
            // the division.
            int estimatedTravelMilliseconds = (int)Math.Ceiling(remainingPulses * 1000.0 / absoluteSpeed);
            return estimatedTravelMilliseconds + executionMarginMilliseconds;
        }
    }
}
