/*
 * Holds the value objects for camera parameters, where each class except BandZone and Integer
 * implements an IBaseParam interface and returns from ParamType the EnumParamType member of its
 * own name. Float settings keep Min, Max and Value, unsigned integer ones add Inc, and enumeration
 * settings pair a list of supported Items with the current Value. BandROI groups BandZone entries
 * whose Offset and Size are Integer ranges, and WavelengthHandler.WaveLengthROI uses those zones
 * to cut the raw wavelength array that Wavelength stores alongside the result. Setters accept any
 * value, and no class checks Value against its range or Items.
 */
using System;
using System.Collections.Generic;

namespace Cameras.Parms
{
    /// <summary>
    /// Frame rate in Hz with its allowed range; the three-argument constructor takes max first,
    /// then min, then value, the same order as the other float parameters.
    /// </summary>
    public class AcquisitionFrameRate : IFloat
    {
        /// <summary>
        /// 采样频率参数实例化
        /// </summary>
        /// <param name="max">最大采样频率，单位Hz</param>
        /// <param name="min">最小采样频率，单位Hz</param>
        /// <param name="value">采样频率，单位Hz</param>
        public AcquisitionFrameRate(Single max, Single min, Single value)
        {
            Value = value;
            Max = max;
            Min = min;
        }

        /// <summary>
        /// 采样频率参数实例化
        /// </summary>
        public AcquisitionFrameRate()
        {
        }

        /// <summary>
        /// ParamType is computed on each read and has no setter, so it cannot be changed per
        /// instance.
        /// </summary>
        public EnumParamType ParamType { get => EnumParamType.AcquisitionFrameRate; }
        /// <summary>
        /// 最小采样频率，单位Hz
        /// </summary>
        public float Min { get;  set; }
        /// <summary>
        /// 最大采样频率，单位Hz
        /// </summary>
        public float Max { get;  set; }
        /// <summary>
        /// 采样频率，单位Hz
        /// </summary>
        public float Value { get;  set; }
    }

    /// <summary>
    /// Upper bound, in ms, that automatic exposure may choose; like the other float parameters, the
    /// parameterless constructor leaves Min, Max and Value at 0.
    /// </summary>
    public class AutoExposureTimeUpperLimit : IFloat
    {
        /// <summary>
        /// 自动曝光时间上限实例化
        /// </summary>
        /// <param name="max">最大自动曝光时间上限，单位ms</param>
        /// <param name="min">最小自动曝光时间上限，单位ms</param>
        /// <param name="value">自动曝光时间上限，单位ms</param>
        public AutoExposureTimeUpperLimit(Single max, Single min, Single value)
        {
            Value = value;
            Max = max;
            Min = min;
        }
        /// <summary>
        /// 自动曝光时间上限实例化
        /// </summary>
        public AutoExposureTimeUpperLimit()
        {
        }

        /// <summary>
        /// Min and Max here bound the upper limit itself, not the exposure time, in ms.
        /// </summary>
        public float Min { get;  set; }

        public float Max { get;  set; }

        public float Value { get;  set; }
        public EnumParamType ParamType => EnumParamType.AutoExposureTimeUpperLimit;
    }

    /// <summary>
    /// Band merge setting over EnumBinning, so each Items entry casts to its merge factor.
    /// </summary>
    public class BandBinning : IEnumeration<EnumBinning>
    {
        /// <summary>波段合并参数实例化
        /// 
        /// </summary>
        /// <param name="items">支持的模式</param>
        /// <param name="value">当前相机走的模式</param>
        public BandBinning(List<EnumBinning> items, EnumBinning value)
        {
            // The list is stored by reference, not copied, so later changes the caller makes to it
            // show up in Items; the parameterless constructor leaves Items null.
            Items = items;
            Value = value;
        }
        /// <summary>波段合并参数实例化
        /// 
        /// </summary>
        public BandBinning()
        {
        }
        public EnumParamType ParamType => EnumParamType.BandBinning;

        /// <summary>波段合并支持的模式
        /// 
        /// </summary>
        public List<EnumBinning> Items { get;  set; }
        /// <summary>当前波段合并的模式
        /// 
        /// </summary>
        public EnumBinning Value { get;  set; }
    }

    /// <summary>
    /// Whether band order is Original or Reverse; same shape as SampleDirection but tagged
    /// BandDirection.
    /// </summary>
    public class BandDirection : IEnumeration<EnumDirection>
    {
        /// <summary>波段方向参数实例化
        /// 
        /// </summary>
        /// <param name="items">支持的波段方向</param>
        /// <param name="value">当前波段方向</param>
        public BandDirection(List<EnumDirection> items, EnumDirection value)
        {
            Value = value;
            Items = items;
        }
        /// <summary>波段方向参数实例化
        /// 
        /// </summary>
        public BandDirection() { }

        public EnumParamType ParamType => EnumParamType.BandDirection;
        /// <summary>支持的波段方向
        /// 
        /// </summary>
        public List<EnumDirection> Items { get;  set; }
        /// <summary>当前波段方向
        /// 
        /// </summary>
        public EnumDirection Value { get;  set; }
    }

    /// <summary>
    /// Collection of band zones used to cut the wavelength range; unlike the other parameters, its
    /// list starts as an empty List rather than null.
    /// </summary>
    public class BandROI : IBaseParam
    {
        /// <summary>颜色通道列表
        /// 
        /// </summary>
        public List<BandZone> BandZones { get; set; } = new List<BandZone>();
        /// <summary>
        /// Takes the caller's list itself, so adding or removing zones in it afterwards changes
        /// this ROI.
        /// </summary>
        public BandROI(List<BandZone> bandZones)
        {
            // This replaces the initial empty list with the argument, so passing null leaves
            // BandZones null.
            BandZones = bandZones;
        }
        public BandROI()
        { }

        public EnumParamType ParamType => EnumParamType.BandROI;
    }

    /// <summary>
    /// One band window, not itself an IBaseParam; WavelengthHandler.WaveLengthROI uses it only when
    /// Enable is true and Size.Value is above 0, taking Size.Value bands starting at Offset.Value.
    /// </summary>
    public class BandZone
    {
        /// <summary>
        /// 颜色通道实例化
        /// </summary>
        /// <param name="index">ROI通道序号，范围0-3</param>
        /// <param name="enable">通道是否可用，True可用，False不可用</param>
        /// <param name="offset">通道的偏移量</param>
        /// <param name="size">通道的大小，表示选取部分波段的数量</param>
        public BandZone(int index, bool enable, Integer offset, Integer size)
        {
            // Arguments are stored as given, and the 0–3 index range and the size rules in the
            // property comments are not applied here, so callers must keep them. Offset and Size
            // are references, so two zones built with one Integer instance share it.
            Index = index;
            Enable = enable;
            Offset = offset;
            Size = size;
        }

        /// <summary>
        /// 颜色通道实例化
        /// </summary>
        public BandZone()
        {
        }

        /// <summary>
        /// 颜色通道序号，范围为0-3
        /// </summary>
        public int Index { get;  set; }
        /// <summary>
        /// 当前通道是否可用
        /// </summary>
        public bool Enable { get;  set; }
        /// <summary>
        /// 颜色通道偏移量，单位波段。起始范围为0至波段数量-1
        /// </summary>
        public Integer Offset { get;  set; }
        /// <summary>
        /// 颜色通道大小，单位波段，范围为， 最小值波段Multi Value结果，大小不应超过相机视场大小，同时应除以Multi Val余数为0
        /// </summary>
        public Integer Size { get;  set; }
    }

    /// <summary>
    /// Integer range record with Min, Max, Inc and Value, not an IBaseParam; its constructor order
    /// is max, min, inc, value, which differs from the inc-first order of Bands and Samples.
    /// </summary>
    public class Integer
    {
        /// <summary>颜色通道ROI整型结构体
        /// 
        /// </summary>
        /// <param name="max">最大值</param>
        /// <param name="min">最小值</param>
        /// <param name="inc">增量</param>
        /// <param name="value">数值</param>
        public Integer(int max, int min, int inc, int value)
        {
            // Nothing rounds Value to a multiple of Inc or clamps it to Min and Max; for example,
            // Max 100, Min 0, Inc 4 with Value 10 is stored unchanged.
            Max = max;
            Min = min;
            Inc = inc;
            Value = value;
        }
        /// <summary>颜色通道ROI整型结构体
        /// 
        /// </summary>
        public Integer()
        {
        }

        /// <summary>颜色通道ROI整型结构体最小增量，表示调节的间隔
        /// 
        /// </summary>
        public int Inc { get;  set; }
        /// <summary>颜色通道ROI整型结构体最大值
        /// 
        /// </summary>
        public int Max { get;  set; }
        /// <summary>颜色通道ROI整型结构体最小值
        /// 
        /// </summary>
        public int Min { get;  set; }
        /// <summary>颜色通道ROI整型结构体数值
        /// 
        /// </summary>
        public int Value { get;  set; }
    }

    /// <summary>
    /// Band count setting; the constructor takes inc first, then max, min and value, so mixing it
    /// up with Integer's max-first order silently swaps the fields.
    /// </summary>
    public class Bands : IUInteger
    {
        /// <summary>波段参数实例化
        /// 
        /// </summary>
        /// <param name="max">最大采样点数量</param>
        /// <param name="min">最小采样点量</param>
        /// <param name="inc">增量</param>
        /// <param name="value">当前采样点数量</param>
        public Bands(uint inc, uint max, uint min, uint value)
        {
            Inc = inc;
            Max = max;
            Min = min;
            Value = value;
        }
        /// <summary>波段参数实例化
        /// 
        /// </summary>
        public Bands()
        {
        }

        /// <summary>
        /// Reported as Bands; the uint fields cannot hold negative counts, and the parameterless
        /// constructor leaves all four at 0.
        /// </summary>
        public EnumParamType ParamType => EnumParamType.Bands;

        /// <summary>波段增量，每次调节量
        /// 
        /// </summary>
        public uint Inc { get;  set; }
        /// <summary>波段最大量
        /// 
        /// </summary>
        public uint Max { get;  set; }
        /// <summary>波段最小量
        /// 
        /// </summary>
        public uint Min { get;  set; }
        /// <summary>波段数量
        /// 
        /// </summary>
        public uint Value { get;  set; }
    }

    /// <summary>
    /// Mechanical shutter on or off, stored like the other enumeration parameters.
    /// </summary>
    public class MechanicalShutter : IEnumeration<EnumMechanicalShutter>
    {
        /// <summary>机械快门
        /// 
        /// </summary>
        /// <param name="items">机械快门支持的模式</param>
        /// <param name="value">机械快门当前支持的模式</param>
        public MechanicalShutter(List<EnumMechanicalShutter> items, EnumMechanicalShutter value)
        {
            Items = items;
            Value = value;
        }
        /// <summary>机械快门
        /// 
        /// </summary>
        public MechanicalShutter()
        {
        }
        public EnumParamType ParamType => EnumParamType.MechanicalShutter;

        /// <summary>机械快门支持的模式
        /// 
        /// </summary>
        public List<EnumMechanicalShutter> Items { get;  set; }
        /// <summary>机械快门当前的模式
        /// 
        /// </summary>
        public EnumMechanicalShutter Value { get;  set; }
    }

    /// <summary>
    /// Digital shift setting in float range form; it has no parameterless constructor, so it can
    /// only be built by passing max, min and value.
    /// </summary>
    public class DigitalShift : IFloat
    {
        /// <summary>暗电流结构体
        /// 
        /// </summary>
        /// <param name="max">最大值</param>
        /// <param name="min">最小值</param>
        /// <param name="value">数值</param>
        public DigitalShift(Single max, Single min, Single value )
        {
            Max = max;
            Min = min;
            Value = value;
        }

        /// <summary>
        /// Its fields use Single, which is the same type as float, so it satisfies IFloat like the
        /// other float parameters.
        /// </summary>
        public EnumParamType ParamType => EnumParamType.DigitalShift;
        /// <summary>暗电流最小值
        /// 
        /// </summary>
        public Single Min { get;  set; }
        /// <summary>暗电流最大值
        /// 
        /// </summary>
        public Single Max { get;  set; }
        /// <summary>暗电流数值
        /// 
        /// </summary>
        public Single Value { get;  set; }
    }

    /// <summary>
    /// Exposure control mode, chosen from Off, Once and Continuous in EnumExposureMode.
    /// </summary>
    public class ExposureMode : IEnumeration<EnumExposureMode>
    {
        /// <summary>曝光模式
        /// 
        /// </summary>
        /// <param name="items">曝光模式支持的模式列表</param>
        /// <param name="value">曝光模式当前模式</param>
        public ExposureMode(List<EnumExposureMode> items, EnumExposureMode value)
        {
            Items = items;
            Value = value;
        }
        /// <summary>曝光模式
        /// 
        /// </summary>
        public ExposureMode()
        {
        }

        public EnumParamType ParamType => EnumParamType.ExposureMode;
        /// <summary>曝光模式列表
        /// 
        /// </summary>
        public List<EnumExposureMode> Items { get;  set; }
        /// <summary>当前曝光模式
        /// 
        /// </summary>
        public EnumExposureMode Value { get;  set; }
    }

    /// <summary>
    /// Exposure time in ms; the constructor order is max, min, value, so ExposureTime(100, 0.1f,
    /// 10) gives Min 0.1, Max 100 and Value 10.
    /// </summary>
    public class ExposureTime : IFloat
    {
        /// <summary>曝光时间参数实例化
        /// 
        /// </summary>
        /// <param name="max">最大曝光时间，单位ms</param>
        /// <param name="min">最小曝光时间，单位ms</param>
        /// <param name="value">曝光时间，单位ms</param>
        public ExposureTime(Single max, Single min, Single value)
        {
            Value = value;
            Max = max;
            Min = min;
        }
        /// <summary>曝光时间参数实例化
        /// 
        /// </summary>
        public ExposureTime()
        {
        }

        /// <summary>
        /// 最小曝光时间，单位ms
        /// </summary>
        public float Min { get;  set; }
        /// <summary>
        /// 最大曝光时间，单位ms
        /// </summary>
        public float Max { get;  set; }
        /// <summary>
        /// 曝光时间，单位ms
        /// </summary>
        public float Value { get;  set; }
        public EnumParamType ParamType => EnumParamType.ExposureTime;
    }

    /// <summary>
    /// Gain with its allowed range; the constructor order is max, min, value, as in ExposureTime.
    /// </summary>
    public class Gain : IFloat
    {
        /// <summary>增益结构体
        /// 
        /// </summary>
        /// <param name="max">最大值</param>
        /// <param name="min">最小值</param>
        /// <param name="value">数值</param>
        public Gain(Single max, Single min, Single value)
        {
            Max = max;
            Min = min;
            Value = value;
        }
        /// <summary>增益结构体
        /// 
        /// </summary>
        public Gain()
        {
        }

        public EnumParamType ParamType => EnumParamType.Gain;
        /// <summary>增益最小值
        /// 
        /// </summary>
        public Single Min { get;  set; }
        /// <summary>增益最大值
        /// 
        /// </summary>
        public Single Max { get;  set; }
        /// <summary>增益数值
        /// 
        /// </summary>
        public Single Value { get;  set; }
    }

    /// <summary>
    /// How merged pixels are combined, as an EnumBinningMode value; this is separate from the merge
    /// factor held by BandBinning and SampleBinning.
    /// </summary>
    public class BinningMode : IEnumeration<EnumBinningMode>
    {
        /// <summary>像素合并方式
        /// 
        /// </summary>
        /// <param name="items">支持的模式</param>
        /// <param name="value">当前相机走的模式</param>
        public BinningMode(List<EnumBinningMode> items, EnumBinningMode value)
        {
            Items = items;
            Value = value;
        }

        /// <summary>像素合并方式
        /// 
        /// </summary>
        public BinningMode()
        {
        }

        public EnumParamType ParamType => EnumParamType.BinningMode;

        /// <summary>像素合并支持的模式
        /// 
        /// </summary>
        public List<EnumBinningMode> Items { get;  set; }
        /// <summary>当前像素合并模式
        /// 
        /// </summary>
        public EnumBinningMode Value { get;  set; }
    }

    /// <summary>
    /// Pixel format choice; since EnumPixelFormat values equal bit depth, Value cast to int gives
    /// bits per pixel, for example Mono10 gives 10.
    /// </summary>
    public class PixelFormat : IEnumeration<EnumPixelFormat>
    {
        /// <summary>图像格式
        /// 
        /// </summary>
        /// <param name="items">图像格式支持的模式</param>
        /// <param name="value">图像格式当前支持的模式</param>
        public PixelFormat(List<EnumPixelFormat> items, EnumPixelFormat value)
        {
            // Value is stored even if it is None or absent from items.
            Items = items;
            Value = value;
        }
        /// <summary>图像格式
        /// 
        /// </summary>
        public PixelFormat()
        {
        }
        public EnumParamType ParamType => EnumParamType.PixelFormat;

        /// <summary>图像格式支持的模式
        /// 
        /// </summary>
        public List<EnumPixelFormat> Items { get;  set; }
        /// <summary>图像格式当前的模式
        /// 
        /// </summary>
        public EnumPixelFormat Value { get;  set; }
    }

    /// <summary>
    /// Output rotation choice; Value cast to int, times 90, gives the rotation angle in degrees.
    /// </summary>
    public class Rotate : IEnumeration<EnumRotate>
    {
        /// <summary>旋转结构体
        /// 
        /// </summary>
        /// <param name="items">旋转采样数据，支持旋转方向列表</param>
        /// <param name="value">当前旋转采样数据，当前旋转方向</param>
        public Rotate(List<EnumRotate> items, EnumRotate value) 
        {
            Items = items;
            Value = value;
        }
        /// <summary>旋转结构体
        /// 
        /// </summary>
        public Rotate()
        {
        }

        public EnumParamType ParamType => EnumParamType.Rotate;
        /// <summary>旋转采样数据支持的模式
        /// 
        /// </summary>
        public List<EnumRotate> Items { get;  set; }
        /// <summary>当前旋转采样数据的模式
        /// 
        /// </summary>
        public EnumRotate Value { get;  set; }
    }

    /// <summary>
    /// Sample merge setting; it shares EnumBinning with BandBinning but reports SampleBinning as
    /// its type.
    /// </summary>
    public class SampleBinning : IEnumeration<EnumBinning>
    {
        /// <summary>采样点合并
        /// 
        /// </summary>
        /// <param name="items">支持模式列表</param>
        /// <param name="value">当前支持的模式</param>
        public SampleBinning(List<EnumBinning> items, EnumBinning value  )
        {
            Items = items;
            Value = value;
        }
        /// <summary>采样点合并
        /// 
        /// </summary>
        public SampleBinning()
        {
        }

        public EnumParamType ParamType => EnumParamType.SampleBinning;
        /// <summary>采样点合并支持的模式列表
        /// 
        /// </summary>
        public List<EnumBinning> Items { get; set; }
        /// <summary>当前采样点合并的模式
        /// 
        /// </summary>
        public EnumBinning Value { get; set; }
    }

    /// <summary>
    /// Whether sample order is Original or Reverse; tagged SampleDirection so handlers can tell it
    /// apart from BandDirection.
    /// </summary>
    public class SampleDirection : IEnumeration<EnumDirection>
    {
        /// <summary>采样点方向参数实例化
        /// 
        /// </summary>
        /// <param name="items">支持方向列表</param>
        /// <param name="value">当前支持的方向</param>
        public SampleDirection(List<EnumDirection> items, EnumDirection value)
        {
            Value = value;
            Items = items;
        }

        /// <summary>采样点方向参数实例化
        /// 
        /// </summary>
        public SampleDirection()
        { }

        public EnumParamType ParamType => EnumParamType.SampleDirection;
        /// <summary>方向列表
        /// 
        /// </summary>
        public List<EnumDirection> Items { get;  set; }
        /// <summary>当前方向
        /// 
        /// </summary>
        public EnumDirection Value { get;  set; }
    }

    /// <summary>
    /// Sample count with increment and range; the constructor takes inc, max, min, value in that
    /// order, as Bands does.
    /// </summary>
    public class Samples : IUInteger
    {
        /// <summary>采样点参数
        /// 
        /// </summary>
        /// <param name="max">最大采样点数量</param>
        /// <param name="min">最小采样点数量</param>
        /// <param name="inc">增量</param>
        /// <param name="value">当前采样点数量</param>
        public Samples(uint inc, uint max, uint min, uint value)
        {
            // Arguments land as Inc, Max, Min, Value in that order, so Samples(8, 2048, 8, 1024)
            // gives Inc 8, Max 2048, Min 8 and Value 1024.
            Inc = inc;
            Max = max;
            Min = min;
            Value = value;
        }
        /// <summary>采样点参数
        /// 
        /// </summary>
        public Samples()
        {
        }
        public EnumParamType ParamType => EnumParamType.Samples;

        /// <summary>采样点的增量
        /// 
        /// </summary>
        public uint Inc { get;  set; }
        /// <summary>采样点的最大值
        /// 
        /// </summary>
        public uint Max { get;  set; }
        /// <summary>采样点的最小值
        /// 
        /// </summary>
        public uint Min { get;  set; }
        /// <summary>采样点的数值
        /// 
        /// </summary>
        public uint Value { get;  set; }
    }

    /// <summary>
    /// Which signal edge or level fires a trigger, from EnumTriggerActivation.
    /// </summary>
    public class TriggerActivation : IEnumeration<EnumTriggerActivation>
    {
        /// <summary>触发边沿参数实例化
        /// 
        /// </summary>
        /// <param name="items">触发边沿支持的列表</param>
        /// <param name="value">当前触发边沿</param>
        public TriggerActivation(List<EnumTriggerActivation> items, EnumTriggerActivation value)
        {
            Items = items;
            Value = value;
        }
        /// <summary>触发边沿参数实例化
        /// 
        /// </summary>
        public TriggerActivation()
        {
        }
        /// <summary>触发边沿列表
        /// 
        /// </summary>
        public List<EnumTriggerActivation> Items { get;  set; }
        /// <summary>触发边沿
        /// 
        /// </summary>
        public EnumTriggerActivation Value { get;  set; }
        public EnumParamType ParamType => EnumParamType.TriggerActivation;
    }

    /// <summary>
    /// Trigger source: Off, Software, Line1 or Line2.
    /// </summary>
    public class TriggerMode : IEnumeration<EnumTriggerMode>
    {
        /// <summary>触发方式
        /// 
        /// </summary>
        /// <param name="items">触发方式支持的模式列表</param>
        /// <param name="value">触发方式当前模式</param>
        public TriggerMode(List<EnumTriggerMode> items, EnumTriggerMode value)
        {
            Items = items;
            Value = value;
        }
        /// <summary>触发方式
        /// 
        /// </summary>
        public TriggerMode()
        {
        }
        public EnumParamType ParamType => EnumParamType.TriggerMode;
        /// <summary>触发方式列表
        /// 
        /// </summary>
        public List<EnumTriggerMode> Items { get;  set; }
        /// <summary>触发方式
        /// 
        /// </summary>
        public EnumTriggerMode Value { get;  set; }
    }

    /// <summary>
    /// Selected user set, from Default through UserSet3, with the list of choices in Items.
    /// </summary>
    public class UserSet : IEnumeration<EnumUserSet>
    {
        public UserSet(List<EnumUserSet> items, EnumUserSet value)
        {
            Items = items;
            Value = value;
        }

        public UserSet()
        {
        }

        public EnumParamType ParamType => EnumParamType.UserSet;
        /// <summary>
        /// 可选用户集数量
        /// </summary>
        public List<EnumUserSet> Items { get;  set; }
        /// <summary>
        /// 当前用户集
        /// </summary>
        public EnumUserSet Value { get;  set; }
    }

    /// <summary>
    /// Pairs the full wavelength array with the array left after band zone selection; both are
    /// plain arrays stored by reference.
    /// </summary>
    public class Wavelength : IBaseParam
    {
        /// <summary>波长结构体
        /// 
        /// </summary>
        /// <param name="items">所有波长数据</param>
        /// <param name="value">当前选取的波长数据</param>
        public Wavelength(float[] items, float[] value)
        {
            // 原始波长
            Items = items;
            //最终波长，
            Value = value;
        }
        /// <summary>波长结构体
        /// 
        /// </summary>
        public Wavelength()
        {
        }

        /// <summary>
        /// When Value comes from WavelengthHandler.WaveLengthROI with no enabled zone of positive
        /// size, that method returns its input array, so Value and Items may be the same instance.
        /// </summary>
        public EnumParamType ParamType => EnumParamType.Wavelength;

        /// <summary>
        /// 经过ROI计算之后的波长数据，即最终返回的数据
        /// </summary>
        public float[] Value { get; set; }

        /// <summary>
        /// 原始波长数据
        /// </summary>
        public float[] Items { get; set; }
    }
}
