/*
 * Defines the contract each device command fills in: fixed frame lengths, a timeout, outgoing
 * frames from Send, reply recognition in Check and decoding in Handle. CheckAndHandle ties these
 * together for received data. It scans a shared byte buffer for the first window that Check
 * accepts, cuts that window out of the buffer under the caller's lock, and passes it to Handle. A
 * command whose ReceiveLength is 0 skips the buffer and gets Handle(null) straight away, so its
 * Handle must cope with null.
 */
using Singlechips.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Singlechips.Cmd
{
    /// <summary>
    /// 单片机通讯数据符合串口通讯协议请扩展四个功能：
    /// 1、解码——将单片机消息转换为托管数据类型数据，常常为枚举我们需要使用这个功能
    /// 2、验证——包括单片机消息校验，需要解析的消息类型校验
    /// 3、编码——将托管数据编码成单片机可以识别的消息格式，常常为枚举
    /// 4、循环 —— 循环发送发送数据
    /// </summary>
    public abstract class BaseCmd<T>
    {
        /// <summary>
        /// 是否异步通讯
        /// </summary>
        internal abstract bool Async { get; }

        /// <summary>
        /// 重复次数 - 适用异步通讯
        /// </summary>
        internal virtual int RepeatCount => 1;

        /// <summary>
        /// 接收数据包次数 - 适用异步通讯
        /// </summary>
        internal abstract int ReceivePackageCount { get; }

        /// <summary>
        /// 接收的数据长度 - 适用异步通讯
        /// </summary>
        internal abstract int ReceiveLength { get; }

        /// <summary>
        /// 发送的数据长度
        /// </summary>
        internal abstract int SendLength { get; }

        /// <summary>
        /// 收发超时时间 - 适用异步通讯
        /// </summary>
        internal abstract int Timeout { get; }

        /// <summary>
        /// 检查接收的数据
        /// </summary>
        internal abstract bool Check(List<byte> buf);

        /// <summary>
        /// 处理接收的数据
        /// </summary>
        internal abstract T Handle(List<byte> buf);

        /// <summary>
        /// 发送数据的数据体、最终传输的数据被拆分
        /// </summary>
        internal abstract List<byte[]> Send();

        /// <summary>
        /// 校验、并处理数据
        /// </summary>
        internal bool CheckAndHandle(object olock, List<byte> buf, out T result)
        {
            result = default;
            // With no reply expected, a result is still produced and reported as success without
            // touching buf.
            if (ReceiveLength == 0)
            {
                result = Handle(null);
                return true;
            }
            else
            {
                try
                {
                    var buffer = FindAndRemove(olock, buf);
                    if (buffer != null && buffer.Count > 0)
                    {
                        result = Handle(buffer);
                        return true;
                    }
                }
                catch { }
                // Any exception from the scan or from Handle is swallowed and reads the same as
                // finding no matching frame.
                return false;
            }
        }
        /// <summary>
        /// Returns a copy of the first ReceiveLength-byte window that Check accepts, or null. The
        /// matched bytes are cut out of buf so the same frame is not handled twice, while bytes
        /// before and after it stay in place.
        /// </summary>
        private List<byte> FindAndRemove(object olock, List<byte> buf)
        {
            if (buf.Count == 0)
                return null;
            var index = -1;
            List<byte> data = null;
            // Scan and removal run under one lock, so other code locking the same object cannot
            // change buf between finding a frame and cutting it out.
            lock (olock)
            {
                // Windows start at each offset where a whole frame still fits. With 65 buffered
                // bytes and ReceiveLength 60, offsets 0 to 5 are tried. With fewer than 60 bytes
                // the loop never runs and the result is null.
                for (int i = 0; i <= buf.Count - ReceiveLength; i++)
                {
                    var window = buf.Skip(i).Take(ReceiveLength).ToList();
                    var success = Check(window);
                    if (success)
                    {
                        data = window.ToList();
                        index = i;
                        break;
                    }
                }
                if (index != -1)
                {
                    buf.RemoveRange(index, ReceiveLength);
                }
            }
            return data;
        }
    }
}
