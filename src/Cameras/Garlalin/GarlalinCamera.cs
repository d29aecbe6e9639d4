/*
 * Drives a GigE camera through the INS_ native functions in DllModule and adapts it to the Camera
 * base class, treating a native return of 1 as success and any other value as failure. OpenCamera
 * must run first: it creates the handle, moves the camera onto the host subnet when needed, opens
 * the device and writes startup parameters. Most getters and setters then reach the handle through
 * the GetParam/SetParam helpers, and setters that succeed raise InternalParamChanged with every
 * parameter type whose value may have moved with them. StartGrab starts a capture thread that
 * copies each native frame into a 128-slot ring shared with a callback thread. The callback thread
 * optionally trims bands and raises GrabedData. StopGrab and CloseCamera unwind these steps in
 * reverse order.
 */
using Cameras.Tools;
using System;
using System.Threading;
using Cameras.Garlalin.Entitys;
using System.Collections.Generic;
using static Cameras.DelegateCollection;
using Cameras.Parms;
using System.Linq;
using System.Runtime.InteropServices;

namespace Cameras.Garlalin
{
    /// <summary>
    /// One instance owns one native handle; the frame ring, both offsets, ExitThread and the two
    /// threads only carry meaning between StartGrab and StopGrab, and StartGrab resets them all.
    /// </summary>
    public class GarlalinCamera : Camera
    {
        /// <summary>
        /// 设备句柄
        /// </summary>
        nint cameraHandle = IntPtr.Zero;

        /// <summary>
        /// 全局像元格式
        /// </summary>
        private EnumPixelFormat GlobalPixelFormat;

        /// <summary>
        /// 连接状态回调函数
        /// </summary>
        private INS_ConnectEventCallback usrConnectEventCallback;

        /// <summary>
        /// 数据采集线程句柄
        /// </summary>
        Thread CaptureThread;

        /// <summary>
        /// 数据回调线程句柄
        /// </summary>
        Thread CallbackThread;

        /// <summary>
        /// 结束线程
        /// </summary>
        volatile bool ExitThread;

        /// <summary>
        /// 缓存数量
        /// </summary>
        const int cacheQuantity = 128;

        /// <summary>
        /// 数据缓存帧
        /// </summary>
        GrabData[] frames = new GrabData[cacheQuantity];

        /// <summary>
        /// 采集数据写入偏移量
        /// </summary>
        volatile int captureOffset = 0;

        /// <summary>
        /// 回调数据读取偏移量
        /// </summary>
        volatile int callbackOffset = 0;

        /// <summary>
        /// 数据锁
        /// </summary>
        object oLock = new object();

        /// <summary>
        /// 波段区域
        /// </summary>
        List<BandZone> zones = new List<BandZone>();

        /// <summary>
        /// 相机信息
        /// </summary>
        private GarlalinCameraInfo senser;

        /// <summary>
        /// Raised on the callback thread started by StartGrab, once per frame and in ring order,
        /// not on the thread that called StartGrab.
        /// </summary>
        public override event GrabedDataEvent GrabedData;
        /// <summary>
        /// Raised from connectEventCallback when the device reports a lost connection.
        /// </summary>
        public override event ConnectionLostEvent ConnectionLost;
        /// <summary>
        /// Each invocation names every parameter type a caller should re-read after a successful
        /// set, for example binning changes also invalidate Bands and BandROI.
        /// </summary>
        protected override event ParamChangedEvent InternalParamChanged;

        /// <summary>
        /// 创建接口实例
        /// </summary>
        /// <param name="senser">相机信息</param>
        public GarlalinCamera(ICameraInfo senser) : base(senser)
        {
            //波段步长对齐
            var waveLength = _inf.ToCameraWaveLength();
            // Rounds the band start and count down to multiples of 4, the row step SensorHeightMax
            // reports at binning 1; e.g. BandStart 10 becomes 8 and BandNumber 150 becomes 148.
            waveLength.BandStart -= waveLength.BandStart % 4;
            waveLength.BandNumber -= waveLength.BandNumber % 4;
            // The as-cast gives null for any other ICameraInfo type, and OpenCamera reads
            // senser.SensorName, GigE and SensorSN directly, so this class needs a
            // GarlalinCameraInfo.
            this.senser = senser as GarlalinCameraInfo;
        }

        /// <summary>
        /// 相机连接状态回调函数
        /// </summary>
        /// <param name="eventArg">事件参数</param>
        /// <param name="pUser">用户数据</param>
        public void connectEventCallback(ref INS_ConnectEventArg eventArg, IntPtr pUser)
        {
            //相机断开连接
            if (eventArg.EventType == INS_ConnectEventType.LostConnected)
            {
                // Only LostConnected is acted on; every other connection event type passes through
                // with no effect.
                ConnectionLost?.Invoke();
            }
        }

        /// <summary>
        /// 采集数据线程
        /// </summary>
        unsafe void CaptureThreadProc()
        {
            // Each pass either sleeps 1 ms because the ring is full or asks the driver for one
            // frame; ExitThread is rechecked every pass, so StopGrab's Join waits at most about
            // one GetOneFrame call.
            while (!ExitThread)
            {
                //缓存已满时等待回调线程读取，不覆盖未读的数据（写入偏移量不追上读取偏移量，两者相等即为空）
                if ((captureOffset + 1) % cacheQuantity == callbackOffset) { Thread.Sleep(1); continue; }
                // Any exception from the native calls or the copy is swallowed and the loop tries
                // again, so one failed frame does not end capture.
                try
                {
                    // A fresh struct per call so no field from the previous frame is passed back
                    // to the driver.
                    INS_FrameParams pFrameParam = new INS_FrameParams();

                    // A return of 1 means a frame arrived within the timeout argument of 500; any
                    // other result leaves the ring untouched and the loop simply asks again.
                    if (1 == DllModule.INS_GetOneFrame(cameraHandle, ref pFrameParam, 500))
                    {
                        // The frame is copied into a managed array of FrameSize bytes so the ring
                        // never keeps a pointer into driver memory once the frame is freed below.
                        byte[] FrameBuffer = new byte[pFrameParam.FrameSize];

                        // Pinning the array gives MemoryCopy a fixed destination address; source
                        // and destination lengths are both FrameSize.
                        fixed (byte* destination = FrameBuffer)
                        {
                            Buffer.MemoryCopy((void*)pFrameParam.pFrameData, destination, FrameBuffer.Length, FrameBuffer.Length);
                        }
                        // Freeing right after the copy returns the buffer to the driver pool,
                        // which StartGrab sized to 127 buffers.
                        DllModule.INS_FreeOneFrame(cameraHandle, ref pFrameParam);

                        // The slot at captureOffset is never being read at this moment: equal
                        // offsets mean the ring is empty and the reader is waiting, and the full
                        // check above stops the writer one slot short of the reader.
                        frames[captureOffset] = new GrabData()
                        {
                            Samples = (int)pFrameParam.FrameWidth,
                            Bands = (int)pFrameParam.FrameHeight,
                            PixelFormat = GlobalPixelFormat,
                            Values = FrameBuffer,
                            Milliseconds = (long)pFrameParam.TimeStamp,
                            FrameId = pFrameParam.FrameId
                        };

                        //保存数据索引并处理偏移量循环
                        int nextOffset = (captureOffset + 1) % cacheQuantity;
                        // The offset is published only after the slot is filled, so the callback
                        // thread never counts a frame before it is stored; e.g. writing slot 127
                        // moves captureOffset to 0.
                        Interlocked.Exchange(ref captureOffset, nextOffset);

                        lock (oLock)
                        {
                            // Wakes the callback thread if it sits in Monitor.Wait; a pulse sent
                            // while it is busy is lost, which only costs latency because its Wait
                            // times out after 100 ms and it rereads the offsets each pass.
                            Monitor.Pulse(oLock);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 数据回调线程
        /// </summary>
        void CallbackThreadProc()
        {
            // Binning and the band window are read once per grab, so changing them during a grab
            // does not alter KeepBands until the next StartGrab.
            int binning = GetHeightBinning();
            int start = _inf.ToCameraWaveLengthByBandStart(binning);
            int number = _inf.ToCameraWaveLengthByBandNumber(binning);

            //SKIP波段选择开启，并非多线阵波段选择
            GetParamBoolean("MulLineROIEnable", out var roi);
            // Frames are trimmed only when a band window is configured and MulLineROIEnable is
            // off; with multi-line ROI on, frames pass through with all their rows.
            var skipBands = number > 0 && !roi;

            int waitquantity = 0;
            // Looping while ExitThread is false or frames were pending makes the thread drain
            // every frame already in the ring before it exits after StopGrab sets ExitThread.
            while (!ExitThread || waitquantity != 0)
            {
                // Only zero versus nonzero matters: after the writer wraps the difference goes
                // negative, e.g. captureOffset 3 and callbackOffset 120 give -117, which still
                // counts as pending.
                waitquantity = captureOffset - callbackOffset;
                if (waitquantity == 0)
                {
                    // The lock is required by Monitor.Wait and is released while waiting so the
                    // capture thread can Pulse; it does not guard the frames array.
                    lock (oLock)
                    {
                        //等待新的数据到达
                        Monitor.Wait(oLock, 100);
                    }
                    // Going back to the loop condition lets an empty ring plus ExitThread end the
                    // thread.
                    continue;
                }

                try
                {
                    // The slot object itself goes to subscribers; it cannot be overwritten during
                    // the event because callbackOffset only advances in the finally block after
                    // the handlers return.
                    var grabData = frames[callbackOffset];

                    //波段选择
                    if (skipBands)
                    {
                        // Keeps number bands from start, both already scaled for the binning read
                        // at thread start.
                        grabData.KeepBands(start, number);
                    }

                    // Handlers run on this thread, so a slow handler fills the ring and makes the
                    // capture thread wait instead of overwriting unread frames; a handler
                    // exception is logged and that frame is skipped, not retried.
                    GrabedData?.Invoke(grabData);
                }
                catch (Exception ex)
                {
                    //错误处理
                    Console.WriteLine("Error during frame processing: " + ex.Message);
                }
                finally
                {
                    //在处理完数据后，确保更新 callbackOffset 的值
                    callbackOffset = (callbackOffset + 1) % cacheQuantity;
                }
            }
        }
        

        /// <summary>
        /// 获取传感器数据规格
        /// </summary>
        /// <param name="binning"></param>
        /// <param name="y"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="inc"></param>
        private void SensorHeightMax(int binning,out int y, out int min, out int max,out int inc)
        {
            // A null _inf makes the lifted comparison false and selects the 512-row branch, the
            // same as an unset band count.
            if (_inf?.ToCameraWaveLengthByBandNumber(1) > 0)
            {
                //最大值为波段数量
                y = _inf.ToCameraWaveLengthByBandStart(binning);
                // Start and count come from the configured band window scaled by binning, so y is
                // the window start in binned rows.
                max = _inf.ToCameraWaveLengthByBandNumber(binning);
            }
            else
            {
                // Without a band window the full height is used from row 0, e.g. binning 2 gives
                // max 256.
                y = 0;
                //最大值为高度值
                max = 512 / binning;
            }
            //最小值/步长为 4的整数倍（bin装填时也一样，因为是数据合并）
            min = 4 / binning;
            // Binning is only ever 1, 2 or 4 from GetHeightBinning, giving a step of 4, 2 or 1
            // binned rows, which equals four sensor rows each time and never reaches 0.
            inc = 4 / binning;
        }

        /// <summary>
        /// 读取高度分割
        /// </summary>
        /// <returns></returns>
        private int GetHeightBinning()
        {
            // binning_type packs both factors: from this method and GetWidthBinning, types 0 to 7
            // give (height, width) of (1,2), (1,4), (2,1), (2,2), (2,4), (4,1), (4,2), (4,4), and
            // binning_en off means (1,1).
            GetParamBoolean("binning_en", out var binningEnable);
            int binning = 1;
            if (binningEnable)
            {
                GetParamInt("binning_type", out var typeVale);
                // A type outside 0 to 7 matches no case and leaves the factor at 1.
                switch (typeVale)
                {
                    case 0:
                    case 1:
                        binning = 1;
                        break;
                    case 2:
                    case 3:
                    case 4:
                        binning = 2;
                        break;
                    case 5:
                    case 6:
                    case 7:
                        binning = 4;
                        break;
                }
            }
            else
            {
                binning = 1;
            }
            return binning;
        }

        /// <summary>
        /// 设置高度分割
        /// </summary>
        /// <param name="binning"></param>
        /// <returns></returns>
        private bool SetHeightBinning(EnumBinning binning)
        {
            // Changes only the height factor and keeps the current width factor by picking the
            // binning_type with the same width; e.g. current type 4 (height 2, width 4) with
            // Binning4 selects 7.
            var result = GetParamBoolean("binning_en", out var binningEnable);
            if (binningEnable)
            {
                result = GetParamInt("binning_type", out var typeVale);
                // -1 stands for the one pair with no type, (1,1), reached by Binning1 when the
                // width factor is 1, and also for a type outside 0 to 7; both turn binning_en off.
                int select = -1;
                switch (typeVale)
                {
                    // Types 2 and 5 have width factor 1, so Binning1 here means no binning at all.
                    case 2:
                    case 5:
                        switch (binning)
                        {
                            case EnumBinning.Binning1:
                                select = -1;
                                break;
                            case EnumBinning.Binning2:
                                select = 2;
                                break;
                            case EnumBinning.Binning4:
                                select = 5;
                                break;
                        }
                        break;
                    // Types 0, 3 and 6 share width factor 2; the height factor selects among them.
                    case 0:
                    case 3:
                    case 6:
                        switch (binning)
                        {
                            case EnumBinning.Binning1:
                                select = 0;
                                break;
                            case EnumBinning.Binning2:
                                select = 3;
                                break;
                            case EnumBinning.Binning4:
                                select = 6;
                                break;
                        }
                        break;
                    // Types 1, 4 and 7 share width factor 4; the height factor selects among them.
                    case 1:
                    case 4:
                    case 7:
                        switch (binning)
                        {
                            case EnumBinning.Binning1:
                                select = 1;
                                break;
                            case EnumBinning.Binning2:
                                select = 4;
                                break;
                            case EnumBinning.Binning4:
                                select = 7;
                                break;
                        }
                        break;
                }
                if (select >= 0)
                {
                    // The && short-circuits, so a failed binning_type read skips the write and the
                    // method returns false.
                    result = result && SetParamInt("binning_type", select);
                }
                else
                {
                    // Switching binning off is the only way to express (1,1), since no
                    // binning_type has both factors equal to 1.
                    result = result && SetParamBoolean("binning_en", false);
                }
            }
            else
            {
                // With binning off the width factor is 1, so Binning2 and Binning4 map to types 2
                // and 5, and Binning1 needs no write at all.
                int select = -1;
                switch (binning)
                {
                    case EnumBinning.Binning2:
                        select = 2;
                        break;
                    case EnumBinning.Binning4:
                        select = 5;
                        break;
                }
                if (select >= 0)
                {
                    // binning_en is switched on before the type is written; if that fails the type
                    // write is skipped and false is returned.
                    result = SetParamBoolean("binning_en", true);
                    result = result && SetParamInt("binning_type", select);
                }
            }
            // With binning off and Binning1 requested, the result is only whether binning_en could
            // be read.
            return result;
        }

        /// <summary>
        /// 读取宽度分割
        /// </summary>
        /// <returns></returns>
        private int GetWidthBinning()
        {
            // Reads the same packed binning_type as GetHeightBinning but takes the width factor: 2
            // and 5 give 1, 0, 3 and 6 give 2, and 1, 4 and 7 give 4.
            GetParamBoolean("binning_en", out var binningEnable);
            int binning = 1;
            if (binningEnable)
            {
                GetParamInt("binning_type", out var typeVale);
                switch (typeVale)
                {
                    case 2:
                    case 5:
                        binning = 1;
                        break;
                    case 0:
                    case 3:
                    case 6:
                        binning = 2;
                        break;
                    case 1:
                    case 4:
                    case 7:
                        binning = 4;
                        break;
                }
            }
            else
            {
                binning = 1;
            }
            return binning;
        }

        /// <summary>
        /// 设置宽度分割
        /// </summary>
        /// <param name="binning"></param>
        /// <returns></returns>
        private bool SetWidthBinning(EnumBinning binning)
        {
            // Mirror of SetHeightBinning: keeps the height factor and picks the type with the
            // requested width; e.g. current type 3 (2,2) with Binning4 selects 4.
            var result = GetParamBoolean("binning_en", out var binningEnable);
            if (binningEnable)
            {
                result = GetParamInt("binning_type", out var typeVale);
                // -1 again means (1,1) or an unknown type, handled by turning binning_en off.
                int select = -1;
                switch (typeVale)
                {
                    // Types 0 and 1 have height factor 1, so Binning1 here means no binning.
                    case 0:
                    case 1:
                        switch (binning)
                        {
                            case EnumBinning.Binning1:
                                select = -1;
                                break;
                            case EnumBinning.Binning2:
                                select = 0;
                                break;
                            case EnumBinning.Binning4:
                                select = 1;
                                break;
                        }
                        break;
                    // Types 2, 3 and 4 share height factor 2; the width factor selects among them.
                    case 2:
                    case 3:
                    case 4:
                        switch (binning)
                        {
                            case EnumBinning.Binning1:
                                select = 2;
                                break;
                            case EnumBinning.Binning2:
                                select = 3;
                                break;
                            case EnumBinning.Binning4:
                                select = 4;
                                break;
                        }
                        break;
                    // Types 5, 6 and 7 share height factor 4; the width factor selects among them.
                    case 5:
                    case 6:
                    case 7:
                        switch (binning)
                        {
                            case EnumBinning.Binning1:
                                select = 5;
                                break;
                            case EnumBinning.Binning2:
                                select = 6;
                                break;
                            case EnumBinning.Binning4:
                                select = 7;
                                break;
                        }
                        break;
                }
                if (select >= 0)
                {
                    result = result && SetParamInt("binning_type", select);
                }
                else
                {
                    result = result && SetParamBoolean("binning_en", false);
                }
            }
            else
            {
                // With binning off the height factor is 1, so Binning2 and Binning4 map to types 0
                // and 1.
                int select = -1;
                switch (binning)
                {
                    case EnumBinning.Binning2:
                        select = 0;
                        break;
                    case EnumBinning.Binning4:
                        select = 1;
                        break;
                }
                if (select >= 0)
                {
                    result = SetParamBoolean("binning_en", true);
                    result = result && SetParamInt("binning_type", select);
                }
            }
            return result;
        }

        #region Parameter

        /// <summary>
        /// 获取单精度浮点型参数值
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="pValue"></param>
        /// <returns></returns>
        public bool GetParamFloat(string nodeName, out float pValue)
        {
            // The float node is read with the integer getter into IntValue and then read back
            // through FloatValue, so the float returned depends on how _NumicValue lays out those
            // two fields.
            INS_Node._NumicValue rawValue = new INS_Node._NumicValue()
            {
                IntValue = 0,
                FloatValue = 0
            };

            int result = DllModule.INS_GetNodeValueInt(cameraHandle, nodeName, ref rawValue.IntValue);

            pValue = (float)rawValue.FloatValue;

            // True only for a native return of 1; pValue is assigned from FloatValue whatever the
            // result.
            return 1 == result;
        }

        /// <summary>
        /// 设置单精度浮点型参数值
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetParamFloat(string nodeName, float value)
        {
            INS_Node._NumicValue pValue = new INS_Node._NumicValue()
            {
                IntValue = 0,
                FloatValue = 0
            };
            // The float goes into FloatValue and is sent through the integer setter as IntValue,
            // so the value written depends on _NumicValue's layout, matching the read in
            // GetParamFloat.
            pValue.FloatValue = value;

            int result = DllModule.INS_SetNodeValueInt(cameraHandle, nodeName, pValue.IntValue);

            return 1 == result;
        }

        /// <summary>
        /// 获取布尔型参数值
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="pValue"></param>
        /// <returns></returns>
        public bool GetParamBoolean(string nodeName, out bool pValue)
        {
            long temp = 0;
            int result = DllModule.INS_GetNodeValueInt(cameraHandle, nodeName, ref temp);

            // Only a raw 1 counts as true; 0, any other number, or temp left at 0 by a failed read
            // all give false.
            pValue = temp == 1;

            return 1 == result;
        }

        /// <summary>
        /// 设置布尔型参数值
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetParamBoolean(string nodeName, bool value)
        {
            // Booleans are stored as integer nodes holding 1 or 0.
            int result = DllModule.INS_SetNodeValueInt(cameraHandle, nodeName, value ? 1 : 0);

            return 1 == result;
        }

        /// <summary>
        /// 获取整形参数值
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="pValue"></param>
        /// <returns></returns>
        public bool GetParamInt(string nodeName, out long pValue)
        {
            // pValue starts at 0 before the call, and callers such as the binning readers map type
            // 0 to a factor of 1.
            pValue = 0;
            int result = DllModule.INS_GetNodeValueInt(cameraHandle, nodeName, ref pValue);

            return 1 == result;
        }

        /// <summary>
        /// 设置整形参数值
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetParamInt(string nodeName, long value)
        {
            int result = DllModule.INS_SetNodeValueInt(cameraHandle, nodeName, value);

            return 1 == result;
        }

        /// <summary>
        /// 获取字符串参数值
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="pValue"></param>
        /// <returns></returns>
        public bool GetParamString(string nodeName, out string pValue)
        {
            pValue = string.Empty;

            INS_String para_string = new INS_String();
            int result = DllModule.INS_GetNodeValueString(cameraHandle, nodeName, ref para_string);

            // pValue is replaced by para_string.str even when the result is not 1, so the
            // string.Empty default does not survive the call.
            pValue = para_string.str;
            return 1 == result;
        }

        /// <summary>
        /// 设置字符串参数值
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetParamString(string nodeName, string value)
        {
            // The string is passed to the native setter as given; success is again a return of 1.
            int result = DllModule.INS_SetNodeValueString(cameraHandle, nodeName, value);

            return 1 == result;
        }
        #endregion

        #region Nodes

        /// <summary>
        /// 获取节点参数最大值最小值和变化值
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="max"></param>
        /// <param name="min"></param>
        /// <param name="inc"></param>
        /// <returns></returns>
        public bool GetNodeProperties(string nodeName, out long max, out long min, out long inc)
        {
            // All three outputs stay 0 unless the native call returns 1, so callers such as
            // GetExposureTime then report a zero range.
            max = min = inc = 0;
            IntPtr pValue = new IntPtr();

            // The native call returns a pointer to an INS_Node, which PtrToStructure copies into a
            // managed struct before its fields are read.
            int result = DllModule.INS_GetNodeProperties(cameraHandle, nodeName, ref pValue);

            if (1 == result)
            {
                INS_Node node = System.Runtime.InteropServices.Marshal.PtrToStructure<INS_Node>(pValue);
                max = node.MaxValue;
                min = node.MinValue;
                inc = node.IncValue;
            }
            return 1 == result;
        }

        /// <summary>
        /// 获取节点参数当前值
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool GetNodeProperties(string nodeName, out long value)
        {
            // Same node lookup as the overload above but returns only the current integer value.
            value = 0;
            IntPtr pValue = new IntPtr();

            int result = DllModule.INS_GetNodeProperties(cameraHandle, nodeName, ref pValue);

            if (1 == result)
            {
                INS_Node node = System.Runtime.InteropServices.Marshal.PtrToStructure<INS_Node>(pValue);
                value = node.NumicValue.IntValue;
            }

            return 1 == result;
        }
        #endregion

        #region Trigger Param Cast

        /// <summary>
        /// Cast camera trigger mode to rich
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private EnumTriggerMode? CastTriggerSource(long source)
        {
            // Raw TriggerSource 1, 2 and 6 map to Line1, Line2 and Software; any other value gives
            // null and the caller picks its own default.
            switch (source)
            {
                case 1:
                    return EnumTriggerMode.Line1;
                case 2:
                    return EnumTriggerMode.Line2;
                case 6:
                    return EnumTriggerMode.Software;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Cast rich trigger mode to camera
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        private long CastTriggerSource(EnumTriggerMode source)
        {
            // Inverse of the overload above; Off and any other mode throw, which is why
            // SetTriggerMode handles Off before calling this.
            switch (source)
            {
                case EnumTriggerMode.Line1:
                    return 1;
                case EnumTriggerMode.Line2:
                    return 2;
                case EnumTriggerMode.Software:
                    return 6;
            }
            throw new ArgumentOutOfRangeException(nameof(source));
        }
        #endregion

        #region Pixel Param Cast

        /// <summary>
        /// Cast camera pixel format to rich
        /// </summary>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        private EnumPixelFormat? CastPixelFormat(long pixelFormat)
        {
            // The four raw codes map one-to-one to Mono8, Mono10, Mono12 and Mono14; any other
            // code gives null, which StartGrab and GetPixelFormat treat as Mono8.
            switch (pixelFormat)
            {
                case 0x1080001:
                    return EnumPixelFormat.Mono8;
                case 0x1100003:
                    return EnumPixelFormat.Mono10;
                case 0x1100005:
                    return EnumPixelFormat.Mono12;
                case 0x1100025:
                    return EnumPixelFormat.Mono14;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Cast rich pixel format to camera
        /// </summary>
        /// <param name="pixelFormat"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        private uint CastPixelFormat(EnumPixelFormat pixelFormat)
        {
            // Inverse mapping; a format outside the four throws, so SetPixelFormat propagates that
            // exception.
            switch (pixelFormat)
            {
                case EnumPixelFormat.Mono8:
                    return 0x1080001;
                case EnumPixelFormat.Mono10:
                    return 0x1100003;
                case EnumPixelFormat.Mono12:
                    return 0x1100005;
                case EnumPixelFormat.Mono14:
                    return 0x1100025;
            }
            throw new ArgumentOutOfRangeException(nameof(pixelFormat));
        }

        #endregion

        #region Camera Operate

        /// <summary>
        /// 打开相机
        /// </summary>
        /// <exception cref="Exception"></exception>
        public override void OpenCamera()
        {
            // A second call on an open camera returns at once; IsOpen belongs to the base class.
            if (IsOpen) { return; }

            base.CheckCameraInfo();

            // The first handle is created from the sensor name, before any change to the camera's
            // network address.
            DllModule.INS_CreateHandle(ref cameraHandle, senser.SensorName);

            //相机连接状态回调函数
            usrConnectEventCallback = connectEventCallback;

            //解决IP冲突问题
            var ips = new IPHandler();
            // IsInSameSubnet compares the camera IP with the host SysIp and SysMask; when they
            // differ it proposes newip, and the camera is moved there with the host mask and
            // gateway before it is opened.
            if (!ips.IsInSameSubnet(senser.GigE.SysIp, senser.GigE.SysMask, senser.GigE.Ip, out var newip))
            {
                // Up to 5 attempts; the loop stops at the first return of 1, e.g. success on the
                // second attempt leaves retries at 4.
                int retries = 5;
                int setIpResult = 0;
                //余量足够也需要重试5次
                do
                {
                    setIpResult = DllModule.INS_Gige_SetIp(cameraHandle, newip, senser.GigE.SysMask, senser.GigE.SysGateway, true);
                    if (setIpResult == 1) { break; } else { retries--; }
                } while (retries > 0);
                // After 5 failed attempts the last result is not 1 and opening stops with an
                // exception.
                if (setIpResult != 1) { throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败)); }
                // The stored GigE settings are updated to the values just written, so the info
                // object matches the camera's new address.
                senser.GigE.Ip = newip;
                senser.GigE.Mask = senser.GigE.SysMask;
                senser.GigE.Gateway = senser.GigE.SysGateway;
                // The old handle is destroyed and, after a 500 ms pause, the device is looked up
                // again by enumeration.
                DllModule.INS_DestroyHandle(cameraHandle);
                Thread.Sleep(500);
                //重新找到相机
                cameraHandle = IntPtr.Zero;
                INS_DeviceList deviceList = new INS_DeviceList();
                // Enumeration fills deviceList with DeviceNum entries reached through pDevInfo.
                DllModule.INS_EnumDevices(ref deviceList, INS_DeviceType.GigeDevice);
                var success = false;
                //device在list中的大小
                for (int i = 0; i < deviceList.DeviceNum; i++)
                {
                    //单个device
                    IntPtr deviceAdress = deviceList.pDevInfo + i * Marshal.SizeOf(typeof(INS_DeviceInfo));
                    // pDevInfo points to INS_DeviceInfo structs laid out back to back, so entry i
                    // starts i times the struct size past it and is copied out with
                    // PtrToStructure.
                    INS_DeviceInfo device = Marshal.PtrToStructure<INS_DeviceInfo>(deviceAdress);

                    // The device is matched by serial number, not by name or IP; the first match
                    // wins and ends the search.
                    if (device.SerialNumber == senser.SensorSN)
                    {
                        DllModule.INS_CreateHandle(ref cameraHandle, device.DeviceName);
                        success = true;
                        break;
                    }
                }
                // If no enumerated device has the stored serial number, opening fails with an
                // exception and cameraHandle stays zero.
                if (!success) throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败));
            }

            // connectEventCallback is passed through the usrConnectEventCallback field, which
            // keeps the delegate referenced so the garbage collector does not reclaim it while the
            // native side may call it.
            var result = DllModule.INS_OpenDevice(cameraHandle, usrConnectEventCallback, IntPtr.Zero);
            // On failure the handle is destroyed before the exception so no native handle is left
            // behind from this attempt.
            if (1 != result) { DllModule.INS_DestroyHandle(cameraHandle); throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败)); }
            //关闭制冷功能
            SetParamInt("SensorTemperatureControlMode", 1);
            // The results of these startup writes are discarded, so a failed write here does not
            // stop the camera from opening.
            SetParamInt("Semi_AutoTemperature", 1);

            // Registered with a null callback; frames are later fetched in CaptureThreadProc with
            // INS_GetOneFrame.
            result = DllModule.INS_RegisterStreamEvent(cameraHandle, null, IntPtr.Zero);
            if (1 != result) { throw new Exception(ResultErrorMessage(EnumResultErrorCode.开启相机失败)); }

            // Continuous mode lets the capture thread keep pulling frames until StopGrab stops
            // streaming.
            SetParamString("AcquisitionMode", "Continuous");
            //设置参数为默认值方便单次曝光时间为默认调试
            SetParamInt("Gain", 3);
            // Enables frame rate control so the AcquisitionFrameRate value written by
            // SetAcquisitionFrameRate applies.
            SetParamBoolean("AcquisitionFrameRateControlEnable", true);
            // The base step runs last, only after every step above that can throw has succeeded.
            base.OpenCamera();
        }

        /// <summary>
        /// 关闭相机
        /// </summary>
        /// <exception cref="Exception"></exception>
        public override void CloseCamera()
        {
            // Stopping a running grab first joins both threads, so neither calls into the handle
            // after it is closed.
            if (IsGrab) StopGrab();
            try
            {
                // A close result other than 1 throws, but only after the finally block below has
                // run.
                int result = DllModule.INS_CloseDevice(cameraHandle); ;
                if (1 != result) { throw new Exception(ResultErrorMessage(EnumResultErrorCode.关闭相机失败)); }
            }
            finally
            {
                // The handle is destroyed and the base close runs even when INS_CloseDevice fails,
                // so the instance is reset before any exception leaves.
                DllModule.INS_DestroyHandle(cameraHandle);
                base.CloseCamera();
            }
        }

        /// <summary>
        /// 开始采集
        /// </summary>
        public override void StartGrab()
        {
            // Both offsets at 0 mean an empty ring, and a fresh array means no frame from an
            // earlier grab can be delivered.
            captureOffset = callbackOffset = 0;
            frames = new GrabData[cacheQuantity];
            // ExitThread must be false before the threads start, or both loops would end at once.
            ExitThread = false;

            int result;
            // 127 driver buffers matches the ring capacity of 127 frames, since one of the 128
            // slots always stays empty to tell full from empty.
            result = DllModule.INS_SetBufferCount(cameraHandle, cacheQuantity - 1);
            if (1 != result) { throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败)); }

            GetParamInt("PixelFormat", out var format);
            // Read once and stamped on every frame of this grab; an unknown code falls back to
            // Mono8, and a later SetPixelFormat takes effect in frames only from the next
            // StartGrab.
            GlobalPixelFormat = CastPixelFormat(format) ?? EnumPixelFormat.Mono8;
            // The callback thread starts first and waits on oLock, so it is already waiting when
            // the capture thread stores the first frame.
            CallbackThread = new Thread(CallbackThreadProc) { Priority = ThreadPriority.Highest };
            CallbackThread.Start();
            CaptureThread = new Thread(CaptureThreadProc) { Priority = ThreadPriority.Highest };
            CaptureThread.Start();

            // Streaming begins only after both threads run, so the first frames have a reader.
            result = DllModule.INS_StartStreaming(cameraHandle, null, IntPtr.Zero);
            if (1 != result)
            {
                //开始失败时结束已启动的线程
                ExitThread = true;
                // On failure both threads are stopped and joined before the exception, so no
                // thread outlives a failed start.
                CallbackThread.Join();
                CaptureThread.Join();
                throw new Exception(ResultErrorMessage(EnumResultErrorCode.开始采集失败));
            }

            // The base step runs only after streaming started.
            base.StartGrab();
        }

        /// <summary>
        /// 停止采集
        /// </summary>
        /// <exception cref="Exception"></exception>
        public override void StopGrab()
        {
            // Needs the threads created by StartGrab; CloseCamera calls this only when IsGrab is
            // set.
            ExitThread = true;
            // The callback thread is joined first and exits only after the frames already in the
            // ring have been delivered; the capture thread ends within one frame wait.
            CallbackThread.Join();
            CaptureThread.Join();
            // Streaming stops after both threads ended, so no thread is inside INS_GetOneFrame
            // when the stream stops.
            int result = DllModule.INS_StopStreaming(cameraHandle);

            if (1 != result) { throw new Exception(ResultErrorMessage(EnumResultErrorCode.停止采集失败)); }
            base.StopGrab();
        }

        /// <summary>
        /// 软触发
        /// </summary>
        /// <returns></returns>
        public override bool SoftwareTrigger()
        {
            // The trigger is issued by writing 0 to the TriggerSoftware node; the return reports
            // only whether that write succeeded.
            return SetParamInt("TriggerSoftware", 0);
        }

        #endregion

        public override AcquisitionFrameRate GetAcquisitionFrameRate()//可用
        {
            // The current rate is clamped to the node maximum, e.g. a current 5000 with max 3000
            // reports 3000; a failed property read gives max 0 and so a reported 0.
            GetParamInt("AcquisitionFrameRate", out var pValue);
            GetNodeProperties("AcquisitionFrameRate", out var max, out var min, out var inc);
            pValue = Math.Min(pValue, max);
            return new AcquisitionFrameRate(max, min, pValue);
        }

        public override BandBinning GetBandBinning()//可用
        {
            var binning = GetHeightBinning();
            // The factor 1, 2 or 4 is cast straight to EnumBinning, so the enum members' numeric
            // values must equal those factors.
            return new BandBinning(new List<EnumBinning> { EnumBinning.Binning1, EnumBinning.Binning2, EnumBinning.Binning4 },(EnumBinning)binning);
        }

        public override bool SetBandBinning(EnumBinning binning)
        {
            // Binning changes the band window scale, so BandBinning, Bands and BandROI are all
            // announced together.
            var result = SetHeightBinning(binning);
            if (result)
                //波段合并  波段数  波段选择
                InternalParamChanged?.Invoke(EnumParamType.BandBinning, EnumParamType.Bands, EnumParamType.BandROI);
            return result;
        }

        public override BandDirection GetBandDirection()//不考虑
        {
            // Only Original is offered and reported.
            return new BandDirection(new List<EnumDirection> { EnumDirection.Original },EnumDirection.Original);
        }

        /// <summary>
        /// Reports 16 zones, one per Region1 to Region16 StartLine node; zones within ROINumber get
        /// offsets from the camera, the rest are reported disabled at offset 0.
        /// </summary>
        public override BandROI GetBandROI()//可用 不同波段的数量 裁剪规则的限制
        {
            var binning = GetHeightBinning();
            SensorHeightMax(binning,out var y, out var min, out var max, out var inc);

            // The 16 zones are created once with Index equal to their position; the loop below
            // overwrites their ranges on every call.
            if(zones.Count == 0) 
            {
                for(int i = zones.Count;i < 16;i++)
                {
                    zones.Add(new BandZone(i,false,new Integer((max - inc) * binning,0,inc,0),new Integer(4,4,4,4)));
                }
            }

            //LineROICross
            GetParamBoolean("MulLineROIEnable", out var enableMulti);
            // ROINumber is read even when multi-line ROI is off; the check below ignores it then.
            GetParamInt("ROINumber", out var roiNum);

            for (int i = 0; i < 16; i++)
            {
                // A zone counts as enabled only when multi-line ROI is on and its index is below
                // ROINumber, so enabled zones always form a run starting at zone 0.
                if (enableMulti && i < roiNum)
                {
                    //true
                    GetParamInt(string.Format("Region{0}StartLine", i + 1), out var value);
                    // Converts the sensor start line into an offset inside the band window, the
                    // inverse of SetBandROI; e.g. binning 2, y 10 and StartLine 60 give (60 - 20)
                    // / 2 = 20.
                    value = (int)((value - y * binning) / binning);
                    // zones[i].Index equals i because the zones were created in order, so this is
                    // the zone at position i.
                    var zone = zones[zones[i].Index];
                    zone.Offset.Inc = inc;
                    zone.Offset.Value = (int)value;
                    zone.Offset.Max = max - inc;
                    zone.Offset.Min = 0;
                    // Every zone is exactly one step tall, so its size has a single allowed value
                    // equal to inc.
                    zone.Size.Value = zone.Size.Inc = zone.Size.Max = zone.Size.Min = inc;
                    zone.Enable = true;
                }
                else
                {
                    //false
                    var zone = zones[zones[i].Index];
                    // Disabled zones keep a valid range of 0 to max - inc so a caller can enable
                    // them with any in-range offset.
                    zone.Enable = false;
                    zone.Offset.Value = 0;
                    zone.Offset.Min = 0;
                    zone.Offset.Max = (max - inc);
                    zone.Offset.Inc = inc;
                    zone.Size.Value = inc;
                    zone.Size.Max = inc;
                    zone.Size.Min = inc;
                    zone.Size.Inc = inc;
                }
            }
            // Returns copies so a caller editing the result does not change the cached zones that
            // the next call rewrites.
            List<BandZone> zonesCopy = new List<BandZone>();

            foreach (var item in zones)
            {
                zonesCopy.Add(new BandZone(item.Index, item.Enable, new Integer(item.Offset.Max, item.Offset.Min, item.Offset.Inc, item.Offset.Value), new Integer(item.Size.Max, item.Size.Min, item.Size.Inc, item.Size.Value)));
            }

            return new BandROI(zonesCopy);
        }

        public override bool SetBandROI(BandZone bandZone)
        {
            var binning = GetHeightBinning();
            // Uses the same y and binning as GetBandROI, so offset 20 at binning 2 with y 10
            // writes start line (20 + 10) * 2 = 60; the start line is written even when the zone
            // is being disabled.
            SensorHeightMax(binning, out var y, out var min, out var max, out var inc);
            //区域起始行（传感器行），与 GetBandROI 的换算相反
            var result = SetParamInt(string.Format("Region{0}StartLine", bandZone.Index + 1), (bandZone.Offset.Value + y) * binning);

            //打开的区域从第一个起连续：打开第 i 个即打开它之前的全部，关闭第 i 个即关闭它及之后的全部
            GetParamBoolean("MulLineROIEnable", out var enableMulti);
            GetParamInt("ROINumber", out var roiNum);
            // With multi-line ROI off the current count is taken as 0 whatever ROINumber holds.
            roiNum = enableMulti ? roiNum : 0;
            // With 3 zones on, enabling index 5 gives max(3, 6) = 6, disabling index 1 gives
            // min(3, 1) = 1, and disabling index 0 gives 0.
            roiNum = bandZone.Enable ? Math.Max(roiNum, bandZone.Index + 1) : Math.Min(roiNum, bandZone.Index);
            // ROINumber is written only when at least one zone stays on; a count of 0 is expressed
            // by switching MulLineROIEnable off below.
            if (result && roiNum > 0)
                result = SetParamInt("ROINumber", roiNum);
            // MulLineROIEnable follows the new count, so disabling zone 0 turns the whole
            // multi-line mode off.
            result = result && SetParamBoolean("MulLineROIEnable", roiNum > 0);
            if (result)
                //波段选择  波段数
                InternalParamChanged?.Invoke(EnumParamType.BandROI, EnumParamType.Bands);
            return result;
        }

        public override Bands GetBands()//可用
        {
            var binning = GetHeightBinning();
            //波段数量等于行数
            GetParamBoolean("MulLineROIEnable", out var roi);
            long roiNumber = 0, roiLineValue = 0;
            //线阵图
            if (roi)
            {
                GetParamInt("ROINumber", out roiNumber);
                GetParamInt("LineAmountOfSingleROI", out roiLineValue);
            }
            SensorHeightMax(binning, out var y, out var min, out var max, out var inc);
            // With multi-line ROI the count is zones times lines per zone divided by binning, e.g.
            // 4 zones of 8 lines at binning 2 give 16; otherwise it is the full height max from
            // SensorHeightMax.
            var value = roi ? roiNumber * roiLineValue / binning : max;
            return new Bands((uint)inc, (uint)max, (uint)min, (uint)value);
        }

        public override ExposureMode GetExposureMode()//不支持
        {
            // Only Off is offered and reported.
            return new ExposureMode(new List<EnumExposureMode> { EnumExposureMode.Off },EnumExposureMode.Off);
        }

        public override ExposureTime GetExposureTime()
        {
            // Current value and bounds come from separate reads; a failed bounds read reports a
            // zero range.
            GetParamInt("ExposureTime", out var pValue);
            GetNodeProperties("ExposureTime", out var max, out var min, out var inc);
            return new ExposureTime(max, min, pValue);
        }

        public override Gain GetGain()
        {
            // Gain is read as a float node, while its bounds come from the integer node
            // properties.
            GetParamFloat("DigitalGain", out var pValue);
            GetNodeProperties("DigitalGain", out var max, out var min, out var inc);
            return new Gain(max, min, pValue);
        }

        public override PixelFormat GetPixelFormat()//可用，像元深度
        {
            GetParamInt("PixelFormat", out var pixelFormat);
            // An unknown raw code is reported as Mono8.
            EnumPixelFormat pixel = CastPixelFormat(pixelFormat) ?? EnumPixelFormat.Mono8;
            return new PixelFormat(new List<EnumPixelFormat> { EnumPixelFormat.Mono8, EnumPixelFormat.Mono10, EnumPixelFormat.Mono12, EnumPixelFormat.Mono14 }, pixel);
        }

        public override SampleBinning GetSampleBinning()
        {
            // The width factor is cast straight to EnumBinning, like the band binning getter.
            var binning = GetWidthBinning();
            return new SampleBinning(new List<EnumBinning> { EnumBinning.Binning1, EnumBinning.Binning2, EnumBinning.Binning4 }, (EnumBinning)binning);
        }

        public override bool SetSampleBinning(EnumBinning binning)
        {
            // Announces SampleBinning and Samples, since binning changes the sample count.
            var result = SetWidthBinning(binning);
            if (result)
                //空间合并  空间维数
                InternalParamChanged?.Invoke(EnumParamType.SampleBinning, EnumParamType.Samples);
            return result;
        }

        public override SampleDirection GetSampleDirection()
        {
            GetParamBoolean("ReverseX", out var pValue);
            // Any ReverseX value other than 1 reports Original, since GetParamBoolean treats only
            // 1 as true.
            EnumDirection direction = pValue ? EnumDirection.Reverse : EnumDirection.Original;
            return new SampleDirection(new List<EnumDirection> { EnumDirection.Original, EnumDirection.Reverse },
                direction);
        }

        public override Samples GetSamples()
        {
            GetParamInt("Width", out var width);
            GetNodeProperties("Width", out var max, out var min, out var inc);
            // Width and its bounds are cast to uint; a failed bounds read gives zeros.
            return new Samples((uint)inc, (uint)max, (uint)min, (uint)width);
        }

        public override TriggerActivation GetTriggerActivation()
        {
            EnumTriggerActivation activation = EnumTriggerActivation.LevelLow;
            GetParamInt("TriggerActivation", out var value);
            // Raw 0 is rising edge and 1 falling edge; any other value keeps the LevelLow starting
            // value.
            switch (value)
            {
                case 0:
                    activation = EnumTriggerActivation.RisingEdge;
                    break;
                case 1:
                    activation = EnumTriggerActivation.FallingEdge;
                    break;
            }
            return new TriggerActivation(new List<EnumTriggerActivation> { EnumTriggerActivation.RisingEdge, EnumTriggerActivation.FallingEdge }, activation);
        }

        public override TriggerMode GetTriggerMode()
        {
            GetParamBoolean("TriggerMode", out var triggerOn);
            EnumTriggerMode triggerMode;
            // When TriggerMode is off the source is not read; an unknown source reports Line1.
            if (!triggerOn)
            {
                triggerMode = EnumTriggerMode.Off;
            }
            else
            {
                GetParamInt("TriggerSource", out var value);
                triggerMode = CastTriggerSource(value) ?? EnumTriggerMode.Line1;
            }

            return new TriggerMode(new List<EnumTriggerMode> { EnumTriggerMode.Off, EnumTriggerMode.Line1,
                EnumTriggerMode.Line2,EnumTriggerMode.Software }, triggerMode);
        }

        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            // The float is truncated toward zero before writing, e.g. 2999.9 becomes 2999.
            var result = SetParamInt("AcquisitionFrameRate", (int)frameRate);
            if (result)
                //曝光率
                InternalParamChanged?.Invoke(EnumParamType.AcquisitionFrameRate);
            return result;
        }

        public override bool SetBandDirection(EnumDirection direction)
        {
            // Only Original is accepted; nothing is written to the camera, the success only raises
            // the event.
            bool result = direction == EnumDirection.Original;
            if (result)
                //波段选择  波段数
                InternalParamChanged?.Invoke(EnumParamType.BandROI, EnumParamType.Bands);
            return result;
        }

        public override bool SetExposureMode(EnumExposureMode exposureMode)
        {
            // Only Off is accepted and nothing is written to the camera.
            bool result = exposureMode == EnumExposureMode.Off;
            if (result)
                //曝光模式
                InternalParamChanged?.Invoke(EnumParamType.ExposureMode);
            return result;
        }

        public override bool SetExposureTime(float exposureTime)
        {
            // Truncated toward zero like the frame rate; AcquisitionFrameRate is announced
            // together with ExposureTime.
            var result = SetParamInt("ExposureTime", (int)exposureTime);
            if (result)
                //行周期  曝光率
                InternalParamChanged?.Invoke(EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate);
            return result;
        }

        public override bool SetGain(float gain)
        {
            // Clamped to the range 1 to 64 before writing, e.g. 100 becomes 64 and 0.5 becomes 1.
            gain = Math.Max(1, Math.Min(gain, 64));
            bool result = SetParamFloat("DigitalGain", gain);
            if (result)
                //模拟增益
                InternalParamChanged?.Invoke(EnumParamType.Gain);
            return result;
        }

        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            // A format outside the four known ones throws from CastPixelFormat before any write.
            var result = SetParamInt("PixelFormat", CastPixelFormat(pixelFormat));
            if (result)
                //相机数据格式  曝光率
                InternalParamChanged?.Invoke(EnumParamType.PixelFormat, EnumParamType.AcquisitionFrameRate);
            return result;
        }

        public override bool SetSampleDirection(EnumDirection direction)
        {
            var reverse = direction == EnumDirection.Reverse;
            // Reverse writes true and every other direction writes false.
            bool oper = SetParamBoolean("ReverseX", reverse);
            if (oper)
                //相机镜像
                InternalParamChanged?.Invoke(EnumParamType.SampleDirection);
            return oper;
        }

        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            long activation = 0;
            // Values other than RisingEdge and FallingEdge keep activation 0 and are written as
            // rising edge.
            switch (triggerActivation)
            {
                case EnumTriggerActivation.RisingEdge:
                    activation = 0;
                    break;
                case EnumTriggerActivation.FallingEdge:
                    activation = 1;
                    break;
            }
            var oper = SetParamInt("TriggerActivation", activation);
            if (oper)
                //触发极性
                InternalParamChanged?.Invoke(EnumParamType.TriggerActivation);
            return oper;
        }

        public override bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            bool oper;

            // Off only clears TriggerMode and leaves TriggerSource as it was.
            if (triggerMode == EnumTriggerMode.Off)
            {
                oper = SetParamBoolean("TriggerMode", false);
            }
            else
            {
                oper = SetParamBoolean("TriggerMode", true);
                // Off never reaches this cast because it is handled above.
                var source = CastTriggerSource(triggerMode);
                // The source write is skipped when turning TriggerMode on failed.
                if (oper)
                    oper = SetParamInt("TriggerSource", source);
            }

            if (oper)
                //触发方式
                InternalParamChanged?.Invoke(EnumParamType.TriggerMode);
            return oper;
        }

        /// <summary>
        /// 数字位移
        /// </summary>
        /// <returns></returns>
        public override DigitalShift GetDigitalShift()
        {
            // Reports a zero range; the camera's digital shift is not read.
            return new DigitalShift(0, 0, 0);
        }

        public override bool SetDigitalShift(float digitalShift)
        {
            // Any value is accepted without touching the camera, and DigitalShift is still
            // announced as changed.
            var result = true;
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.DigitalShift);
            return result;
        }

        /// <summary>
        /// 获取Sensor合并模式
        /// </summary>
        /// <returns></returns>
        public override Parms.BinningMode GetBinningMode()
        {
            // When binning_mode can be read, TDI and LSF are offered and the raw value is cast
            // straight to EnumBinningMode; when it cannot, only TDI is offered.
            var result = GetParamInt("binning_mode", out var mode);
            if (result)
            {
                return new Parms.BinningMode(new List<EnumBinningMode>() { EnumBinningMode.TDI, EnumBinningMode.LSF, }, (EnumBinningMode)(int)mode);
            }
            else
            {
                return new Parms.BinningMode(new List<EnumBinningMode>() { EnumBinningMode.TDI }, EnumBinningMode.TDI);
            }
        }

        /// <summary>
        /// 设置Sensor合并模式
        /// </summary>
        /// <param name="binningMode"></param>
        /// <returns></returns>
        public override bool SetBinningMode(EnumBinningMode binningMode)
        {
            // The enum value is written as the raw binning_mode number, the same cast the getter
            // reverses.
            var result = SetParamInt("binning_mode", (int)binningMode);
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.BinningMode);
            return result;
        }

        /// <summary>
        /// 获取自动曝光时间上限值
        /// </summary>
        /// <returns></returns>
        public override AutoExposureTimeUpperLimit GetAutoExposureTimeUpperLimit()
        {
            // Reports a zero range; nothing is read from the camera.
            return new AutoExposureTimeUpperLimit(0, 0, 0);
        }

        /// <summary>
        /// 设置自动曝光时间上限值
        /// </summary>
        /// <param name="autoExposureTimeUpperLimit"></param>
        /// <returns></returns>
        public override bool SetAutoExposureTimeUpperLimit(float autoExposureTimeUpperLimit)
        {
            // Any value is accepted without touching the camera, and the event still fires.
            var result = true;
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.AutoExposureTimeUpperLimit);
            return result;
        }
        /// <summary>
        /// 获取机械快门状态
        /// </summary>
        /// <returns></returns>
        public override MechanicalShutter GetMechanicalShutter()
        {
            // Only Off is offered and reported.
            return new MechanicalShutter(new List<EnumMechanicalShutter>() { EnumMechanicalShutter.Off }, EnumMechanicalShutter.Off);
        }

        /// <summary>
        /// 设置机械快门状态
        /// </summary>
        /// <param name="mechanicalShutter"></param>
        /// <returns></returns>
        public override bool SetMechanicalShutter(EnumMechanicalShutter mechanicalShutter)
        {
            // Only Off is accepted; nothing is written to the camera.
            var result = mechanicalShutter == EnumMechanicalShutter.Off;
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.MechanicalShutter);
            return result;
        }

        /// <summary>
        /// 获取旋转状态
        /// </summary>
        /// <returns></returns>
        public override Rotate GetRotate()
        {
            // The offered list is empty while the value reports no rotation.
            return new Rotate(new List<EnumRotate>() { }, EnumRotate.RotateDegree0);
        }

        /// <summary>
        /// 设置旋转状态
        /// </summary>
        /// <param name="rotate"></param>
        /// <returns></returns>
        public override bool SetRotate(EnumRotate rotate)
        {
            // Only zero rotation is accepted; nothing is written to the camera.
            var result = rotate == EnumRotate.RotateDegree0;
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.Rotate);
            return result;
        }

        public override UserSet GetUserSetSelector()
        {
            // Only the Default user set is offered and reported.
            return new UserSet() { Items = new List<EnumUserSet>() { EnumUserSet.Default }, Value = EnumUserSet.Default };
        }

        public override bool SetUserSetSelector(EnumUserSet userSet)
        {
            // Only Default is accepted; nothing is written to the camera.
            var result = userSet == EnumUserSet.Default;
            if (result)
                InternalParamChanged?.Invoke(EnumParamType.UserSetSelector);
            return result;
        }

        public override bool GetUsetSetLoad()
        {
            // User sets are never loaded here; the call always reports false.
            return false;
        }

        public override bool SetUsetSetSave()
        {
            // User sets are never saved here; the call always reports false.
            return false;
        }
    }
}
