/*
 * Holds the pan-tilt configuration model and the small value types that describe moves, speeds,
 * angles and presets. AppConfigInfo keeps a persisted device list keyed by Add and a separate
 * staging list; Generate replaces the persisted list with whatever was staged. Each
 * PanTiltBaseInfo owns a preset list that its own methods keep sorted and free of duplicates, plus
 * two BaseSpeedInfo objects. BaseAngleInfo and BaseSpeedInfo check their value against AngleHelper
 * or SpeedHelper limits chosen by EnumAngleType, then turn it into protocol bytes. MoveToAngle
 * gives its speed and angle objects the same axis type so both use that axis's limits.
 */
using Newtonsoft.Json;
using PanTilt.Cmds;
using PanTilt.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace PanTilt.Entities
{
    /// <summary>
    /// 应用配置文件类
    /// </summary>
    [JsonObject]
    public class AppConfigInfo
    {
        /// <summary> 设置Json的序列化输出名为"PanTiltList" </summary>
        [JsonProperty("PanTiltList")]
        public List<PanTiltBaseInfo> PanTiltBaseInfos { get; set; } = new List<PanTiltBaseInfo>();

        /// <summary>
        /// 转台信息临时列表，调用Generate后才写入正式列表，
        /// 避免读取后直接进行设备初始化
        /// </summary>
        [JsonIgnore]
        public List<PanTiltBaseInfo> PanTiltTemp { get; set; } = new List<PanTiltBaseInfo>();

        /// <summary>
        /// 检查转台的地址是否存在return address exists
        /// </summary>
        /// <param name="add"></param>
        /// <returns></returns>
        public bool Contains(int add)
        {
            // Matches on Add only and returns false for an empty list; Update uses this to refuse
            // unknown addresses.
            return PanTiltBaseInfos.Any(pt => pt.Add == add);
        }

        /// <summary>
        /// 取得指定地址的转台信息
        /// </summary>
        /// <param name="add"></param>
        /// <param name="panTiltBaseInfo"></param>
        /// <returns></returns>
        public bool GetPanTilt(int add, out PanTiltBaseInfo panTiltBaseInfo)
        {
            // When several entries share an address the first one wins; the out value is null when
            // none match, so check the returned flag before using it.
            panTiltBaseInfo = PanTiltBaseInfos.FirstOrDefault(pt => pt.Add == add);
            return panTiltBaseInfo != null;
        }

        /// <summary>
        /// 添加信息到临时列表
        /// </summary>
        /// <param name="panTiltBaseInfo"></param>
        public bool Add(PanTiltBaseInfo panTiltBaseInfo)
        {
            // This path never stages a null entry, because null is rejected before the list is
            // touched.
            if (panTiltBaseInfo == null)
            {
                // 调用ArgumentNullException，表示传入的参数为空
                throw new ArgumentNullException(nameof(panTiltBaseInfo), "设备信息不能为空");
            }
            try
            {
                // Duplicate addresses are not checked here, so two staged entries can share an
                // address; GetPanTilt and Remove then only ever see the first.
                PanTiltTemp.Add(panTiltBaseInfo);
                return true;
            }
            catch (Exception)
            {

                return false;
            }
          
        }

        /// <summary>
        /// 更新设备
        /// </summary>
        /// <param name="panTiltBaseInfo"></param>
        public bool Update(PanTiltBaseInfo panTiltBaseInfo)
        {
            // For an unknown address nothing changes and false is returned; a null argument throws
            // here when Add is read.
            if (!Contains(panTiltBaseInfo.Add)) return false;

            for (int i = 0; i < PanTiltBaseInfos.Count; i++)
            {
                if (PanTiltBaseInfos[i].Add == panTiltBaseInfo.Add)
                {
                    // The existing list is cleared and refilled rather than replaced, so the
                    // stored entry keeps its own list object; the speed objects are also kept and
                    // only their Speed values are copied. Add is not copied because it is the
                    // match key.
                    PanTiltBaseInfos[i].PresetPositionList.Clear();
                    PanTiltBaseInfos[i].PresetPositionList
                    .AddRange(panTiltBaseInfo.PresetPositionList);
                    PanTiltBaseInfos[i].PortName = panTiltBaseInfo.PortName;
                    PanTiltBaseInfos[i].VSpeedInfo.Speed = panTiltBaseInfo.VSpeedInfo.Speed;
                    PanTiltBaseInfos[i].HSpeedInfo.Speed = panTiltBaseInfo.HSpeedInfo.Speed;
                    // Only the first entry with this address is updated.
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// 移除设备信息
        /// </summary>
        /// <param name="add"></param>
        /// <returns></returns>
        public bool Remove(int add)
        {
            // Removes only the first entry with this address and returns false when there is none;
            // the staging list is not searched.
            PanTiltBaseInfo panTiltBaseInfo =
                PanTiltBaseInfos.FirstOrDefault(pt => pt.Add == add);
            if (panTiltBaseInfo != null)
            {
                PanTiltBaseInfos.Remove(panTiltBaseInfo);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取全部的转台信息
        /// </summary>
        /// <returns></returns>
        public List<PanTiltBaseInfo> GetAllPanTilts()
        {
            // Shallow copy: callers can add or remove items without touching the stored list, but
            // the PanTiltBaseInfo objects are shared, so editing one changes the configuration.
            return new List<PanTiltBaseInfo>(PanTiltBaseInfos);
        }

        /// <summary>
        /// 一键清除
        /// </summary>
        public bool ClearAll()
        {
            // Clears only the persisted list; entries already staged in PanTiltTemp are kept and
            // are applied by the next Generate.
            PanTiltBaseInfos.Clear();
            return true;
        }

        /// <summary>
        /// 生成设备
        /// </summary>
        public void Generate()
        {
            // Replaces rather than merges: afterwards the persisted list holds exactly the staged
            // entries in the order they were added, and the staging list is empty. A second
            // Generate with nothing staged therefore empties the configuration.
            PanTiltBaseInfos.Clear();
            PanTiltBaseInfos.AddRange(PanTiltTemp);
            PanTiltTemp.Clear();
        }
    }
    /// <summary>
    /// 设备初始化及配置类
    /// </summary>
    public class PanTiltBaseInfo
    {
        /// <summary>
        /// Json.NET uses this parameterless constructor when loading, then assigns the values read
        /// from the file over these defaults.
        /// </summary>
        public PanTiltBaseInfo()
        {
            PortName = string.Empty;
            PresetPositionList = new List<byte>();
            // Only Speed is seeded from the shared constants; the axis type on each speed object
            // is not set here.
            VSpeedInfo.Speed = CommonParamConstant.V_Speed;
            HSpeedInfo.Speed = CommonParamConstant.H_Speed;
        }

        /// <summary>
        /// 设备通信地址（默认值 1）
        /// </summary>
        [JsonProperty("Address")]
        public byte Add { get; set; } = 1;

        /// <summary>
        /// 串口信息名称
        /// </summary>
        public string PortName { get; set; }

        /// <summary>
        /// 预设位集合
        /// </summary>
        [JsonProperty("PresetCollection")]
        public List<byte> PresetPositionList { get; set; } = new List<byte>();

        /// <summary>
        /// 垂直运动速度
        /// </summary>
        [JsonProperty("V_Speed")]
        public BaseSpeedInfo VSpeedInfo = new BaseSpeedInfo();

        /// <summary>
        /// 水平运动速度
        /// </summary>
        [JsonProperty("H_Speed")]
        public BaseSpeedInfo HSpeedInfo = new BaseSpeedInfo();

        /// <summary>
        /// 添加预设位
        /// </summary>
        /// <param name="newPresetNumber">预设位编号</param>
        public void AddPreset(byte newPresetNumber)
        {
            // A preset number that is already present is ignored without error, so a number added
            // through this method appears once.
            if (PresetPositionList.Contains(newPresetNumber)) return;
            PresetPositionList.Add(newPresetNumber);
            // Keeps the list ascending after each insertion; for example adding 5 to [2, 9] first
            // gives [2, 9, 5], then [2, 5, 9].
            SortList();
        }

        /// <summary>
        /// 序号排序
        /// 当预设位被移除或添加后被调用，不更新UI图表
        /// 避免递归调用及线程冲突，由UI调用触发更新
        /// </summary>
        public void SortList()
        {
            //调用LINQ OrderBy 排序拷贝临时集合
            var tempCollection = PresetPositionList
                .OrderBy(x => x).ToList();
            //清空设备预设位集合并依次添加
            PresetPositionList.Clear();
            // Refills the same list object instead of assigning the sorted copy, so any reference
            // to PresetPositionList held elsewhere sees the new order.
            foreach (var number in tempCollection)
            {
                PresetPositionList.Add(number);
            }
        }
    }
    /// <summary>
    /// 基础角度信息类
    /// </summary>
    public class BaseAngleInfo
    {
        public byte H_AngleByte { get; set; }
        public byte L_AngleByte { get; set; }

        /// <summary>
        /// 角度
        /// </summary>
        public double Angle { get; set; }
        /// <summary>
        /// 基础角度类型
        /// </summary>
        public EnumBaseAngleType EnumAngleType { get; set; }

        /// <summary>
        /// Validates first, so an out-of-range value throws ArgumentException instead of producing
        /// bytes; otherwise it returns true. Encoding example: -1.5 becomes -150, stored as 65386
        /// (0xFF6A), giving high byte 0xFF and low byte 0x6A.
        /// </summary>
        public bool CalAngleByte()
        {
            if (!VerifyAngle()) 
            {
                throw new ArgumentException("角度超出正常范围");
            }

            var angleByte = Utils.AngleHelper.ConvertVerticalAngleToBytes(Angle);
            this.H_AngleByte = angleByte.vHAngle;
            this.L_AngleByte = angleByte.vLAngle;
            return true;
        }

        /// <summary>
        /// Horizontal checks 0 to 360 inclusive; every other axis type gets the vertical range of
        /// -60 to 60.
        /// </summary>
        public bool VerifyAngle()
        {
            if (EnumAngleType == EnumBaseAngleType.Horizontal)
            {
                return Utils.AngleHelper.HAngleVerify(Angle);
            }
            else
            {
                return Utils.AngleHelper.VAngleVerify(Angle);
            }
        }
    }
    /// <summary>
    /// Each angle is created with its axis type already set, so VerifyAngle on either one picks the
    /// matching range.
    /// </summary>
    public class BaseAnglePair
    {
        public BaseAngleInfo HorAngle = new BaseAngleInfo() { EnumAngleType = EnumBaseAngleType.Horizontal };
        public BaseAngleInfo VertAngle = new BaseAngleInfo() { EnumAngleType = EnumBaseAngleType.Vertical };
    }
    /// <summary>
    /// 基础速度信息类
    /// </summary>
    public class BaseSpeedInfo
    {
        public byte SpeedByte { get; set; }

        /// <summary>
        /// 速度
        /// </summary>
        public double Speed { get; set; }
        /// <summary>
        /// 基础角度类型
        /// </summary>
        public EnumBaseAngleType EnumAngleType { get; set; }

        /// <summary>
        /// Throws ArgumentException when the speed is out of range for the axis; otherwise it
        /// stores SpeedHelper's one-byte code and returns true.
        /// </summary>
        public bool CalSpeedByte()
        {
            if (!VerifySpeed())
            {
                throw new ArgumentException("速度超出正常范围");
            }

            this.SpeedByte = Utils.SpeedHelper.SpeedConvert(Speed);
            return true;
        }

        /// <summary>
        /// Same axis choice as VerifyAngle: Horizontal allows 0.12 to 37.5 and any other type
        /// allows 0.12 to 15, both inclusive.
        /// </summary>
        public bool VerifySpeed()
        {
            if (EnumAngleType == EnumBaseAngleType.Horizontal)
            {
                return Utils.SpeedHelper.HSpeedVerify(Speed);
            }
            else
            {
                return Utils.SpeedHelper.VSpeedVerify(Speed);
            }
        }
    }
    /// <summary>
    /// 预设位状态返回反馈类
    /// </summary>
    public class PresetPositionStatusReturnFeedbackInfo
    {
        public byte PP_Num1 { get; set; }
        public byte PP_Num2 { get; set; }
        public EnumPresetPositionStatusReturnFeedbackType PresetPositionStatusReturnFeedbackType { get; set; }
    }
    /// <summary>
    /// 指定方向转动方式信息类
    /// </summary>
    public class MoveInMode
    {
        public EnumAngleDirectionType DirectionType { get; set; }

        public BaseAngleInfo AngleInfoItem { get; set; } = new BaseAngleInfo();
    }

    public class MoveToAngle
    {
        /// <summary>
        /// The axis type is set on the speed and angle objects before their values, so later Verify
        /// and CalByteData calls use that axis's limits; the constructor itself validates nothing.
        /// </summary>
        public MoveToAngle(EnumBaseAngleType enumBaseAngleType, double angle, double speed)
        {
            EnumAngleType = enumBaseAngleType;
            SpeedINfo.EnumAngleType = enumBaseAngleType;
            AngleInfo.EnumAngleType = enumBaseAngleType;

            SpeedINfo.Speed = speed;
            AngleInfo.Angle = angle;
        }

        public EnumBaseAngleType EnumAngleType { get; set; } = EnumBaseAngleType.Horizontal;

        public BaseSpeedInfo SpeedINfo { get; set; } = new BaseSpeedInfo();

        public BaseAngleInfo AngleInfo { get; set; } = new BaseAngleInfo();

        public bool Verify()
        {
            // The non-short-circuit & runs both checks even when the speed check fails; the result
            // is true only if both pass.
            return SpeedINfo.VerifySpeed() & AngleInfo.VerifyAngle();
        }

        public bool CalByteData()
        {
            // Because both conversions throw on bad input instead of returning false, an invalid
            // value comes out as ArgumentException rather than false, and an invalid speed leaves
            // the angle bytes unchanged.
            return SpeedINfo.CalSpeedByte() && AngleInfo.CalAngleByte();
        }

    }
    /// <summary>
    /// 带速度转动信息类
    /// </summary>
    public class MoveWithSpeed
    {
        public EnumDirection Direction { get; set; }

        public double H_Speed { get; set; }

        public double V_Speed { get; set; }
    }
    /// <summary>
    /// 预设位配置信息类
    /// </summary>
    public class PresetConfigInfo
    {
        public byte PositionNum { get; set; }
        public double StayTime { get; set; }

        public double H_Speed { get; set; }
        public double V_Speed { get; set; }

        /// <summary>
        /// 角度
        /// </summary>
        public BaseAngleInfo AngleInfo { get; set; } = new BaseAngleInfo();
    }
    /// <summary>
    /// 预设位控制信息
    /// </summary>
    public class PresetMoveControlInfo
    {
        public byte PP_Num1 { get; set; }
        public byte PP_Num2 { get; set; }
        public EnumPresetMoveControlType PresetMoveControlTypeItem { get; set; }
    }
    /// <summary>
    /// 预设位编辑操作类
    /// </summary>
    public class PresetOperation
    {
        public EnumPresetOperationType PresetOperationType { get; set; }
        public byte PositionNum { get; set; }
    }
    /// <summary>
    /// 返回结果类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Result<T>
    {
        public Result() { }

        public Result(bool success, T value)
        {
            Success = success;
            Value = value;
        }

        /// <summary>
        /// 是否成功取得返回
        /// </summary>
        public bool Success { get; set; }


        /// <summary>
        /// 返回数据
        /// </summary>
        public T Value { get; set; }

    }
    /// <summary>
    /// 串口设备信息类
    /// </summary>
    public class SerialPortInfo
    {

        /// <summary>
        /// 波特率
        /// </summary>
        private int baudRate = 9600;
        public int BaudRate
        {
            get
            {
                return baudRate;
            }
            set
            {
                baudRate = value;
            }
        }

        /// <summary>
        /// 串口名集合
        /// </summary>
        public ObservableCollection<String> PortNames { get; set; }
            = new ObservableCollection<String>();

        /// <summary>
        /// 取得串口名称
        /// </summary>
        public void GetPortNames()
        {
            // Clears first and then adds the ports the system reports now, with duplicate names
            // removed, so repeated calls show the current set instead of piling up. Each Clear and
            // Add raises a collection-changed notification.
            PortNames.Clear();

            foreach (string portName in System.IO.Ports.SerialPort.GetPortNames().Distinct())
            {
                PortNames.Add(portName);
            }
        }

    }
    /// <summary>
    /// 设置方向角返回信息类
    /// </summary>
    public class SetAngleReturnInfo
    {
        public BaseAngleInfo AngleInfo { get; set; } = new BaseAngleInfo();
    }

    /// <summary>
    /// Static, settable endpoint defaults; a change made anywhere applies to every user of the
    /// class.
    /// </summary>
    public class UDP
    {
        public static string Address { get; set; } = "192.168.8.200";

        public static int Port { get; set; } = 6666;
}
    /// <summary>
    /// 工作状态类
    /// </summary>
    public class WorkState
    {
        public EnumWorkMode WorkMode { get; set; }
        public byte Num1 { get; set; }
        public byte Num2 { get; set; }
    }


}
