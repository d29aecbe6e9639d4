/*
 * Defines the contract every device command follows: Send builds the outgoing frames, Check
 * recognises a reply frame, and Handle turns it into a typed result. The properties tell UdpHelper
 * how many bytes a reply has, how many replies each package needs, how long to wait and how often
 * to resend. CheckAndHandle is the entry point the sender polls: it takes the shared receive lock,
 * cuts the first frame that passes Check out of the buffer and hands it to Handle. BaseCmdExtended
 * fixes the 7-byte frame shape, adds the device address and the last sent frame, and classifies
 * generic replies in PreHandleResponse.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PanTilt.Enums;
using PanTilt.Utils;

namespace PanTilt.Cmds
{
    public abstract class BaseCmd<T>
    {
        /// <summary>
        /// When false, UdpHelper.SendCmd raises its waitReply flag for the whole exchange, which
        /// clears the receive buffer and keeps received data away from the passive handler; when
        /// true that flag is left alone.
        /// </summary>
        internal abstract bool Async { get; }

        /// <summary>
        /// Number of matching frames SendAndWaitForResponse must extract for each sent package
        /// before it moves on to the next package.
        /// </summary>
        internal abstract int ReceivePackageCount { get; }

        /// <summary>
        /// Width of FindAndRemove's sliding window; zero makes CheckAndHandle call Handle(null) at
        /// once without reading the buffer.
        /// </summary>
        internal abstract int ReceiveLength { get; }

        internal abstract int SendLength { get; }

        /// <summary>
        /// Milliseconds SendAndWaitForResponse keeps polling for a reply after each send attempt.
        /// </summary>
        internal abstract int Timeout { get; }

        /// <summary>
        /// Total send attempts per package: 1 means no resend, 3 means up to two resends after
        /// timeouts.
        /// </summary>
        internal virtual int RepeatCount { get; set; } = 1;

        internal abstract bool Check(List<byte> buf);

        internal abstract T Handle(List<byte> buf);

        internal abstract List<byte[]> Send();

       /// <summary>
       /// 控制命令中不含查询命令
       /// </summary>
        public abstract EnumDeviceResponseResult PreHandleResponse(List<byte> responseBuf, int sendLength, int receiveLength);

        /// <summary>
        /// 在接收缓存中查找符合的响应，找到则解析。
        /// </summary>
        internal bool CheckAndHandle(object olock, List<byte> buf, out T result)
        {
            result = default;
            if (ReceiveLength == 0)
            {
                result = Handle(null);
                return true;
            }
            // Any exception from Check or Handle is swallowed and reported as no match; a frame
            // whose Handle threw has already been removed from the buffer, so it is not offered
            // again.
            try
            {
                var package = FindAndRemove(olock, buf);
                if (package != null && package.Count > 0)
                {
                    result = Handle(package);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// 查找第一个通过Check的数据包，并从缓存中移除。
        /// </summary>
        private List<byte> FindAndRemove(object olock, List<byte> buf)
        {
            // Tested before taking the lock, so an empty buffer returns null without contending
            // with the receive thread.
            if (buf.Count == 0) return null;

            int foundIndex = -1;
            List<byte> found = null;
            lock (olock)
            {
                // Slides a ReceiveLength window one byte at a time; with 10 buffered bytes and
                // length 7 the starts are 0 to 3, and a match at 2 removes bytes 2 to 8, leaving
                // bytes 0, 1 and 9. Bytes before a match stay buffered, and a buffer shorter than
                // the window runs no iterations and yields null.
                for (int start = 0; start <= buf.Count - ReceiveLength; start++)
                {
                    var candidate = buf.Skip(start).Take(ReceiveLength).ToList();
                    if (Check(candidate))
                    {
                        found = candidate.ToList();
                        foundIndex = start;
                        break;
                    }
                }
                if (foundIndex != -1)
                {
                    buf.RemoveRange(foundIndex, ReceiveLength);
                }
            }
            return found;
        }
    }
    /// <summary>
    /// Fixes the 7-byte, single-reply frame shape and 500 ms timeout for the commands built on it,
    /// and adds the device address plus SendBuf, the last frame built, which PreHandleResponse
    /// compares against.
    /// </summary>
    public abstract class BaseCmdExtended<T> : BaseCmd<T>
    {
        #region 构造函数

        /// <summary>
        /// -2 is a sentinel: the shared address from CommonParamConstant is copied at construction,
        /// so a later SetAdd does not change commands already built.
        /// </summary>
        public BaseCmdExtended(int add = -2)
        {
            Add = add == -2 ? CommonParamConstant.Add : add;    // 取公共地址
        }

        #endregion 构造函数

        #region Add

        internal int Add { get; set; }

        /// <summary>
        /// Set by each Send override to the frame it just built; it stays null for commands whose
        /// Send builds nothing, and those can never be judged Right.
        /// </summary>
        internal List<byte> SendBuf { get; set; }

        #endregion Add

        internal override bool Async => false;

        internal override int ReceivePackageCount => 1;

        internal override int ReceiveLength => 7;

        internal override int SendLength => 7;

        internal override int Timeout => 500;

        /// <summary>
        /// 控制命令中不含查询命令
        /// </summary> 
        /// <param name="responseBuf"></param>
        /// <param name="sendLength"></param>
        /// <param name="receiveLength"></param>
        /// <returns></returns>
        public override EnumDeviceResponseResult PreHandleResponse( List<byte> responseBuf,int sendLength = 7, int receiveLength = 7)
        {
            // A missing or short frame is not classified and yields Default.
            if (responseBuf == null || responseBuf.Count < receiveLength)
            {
                return EnumDeviceResponseResult.Default;
            }
            // 判断是控制命令正确响应，再解析
            if (SendBuf != null && SendBuf?.Count >= sendLength)
            {
                // A reply whose first seven bytes equal the sent frame counts as the device
                // acknowledging the command.
                bool areEqual = true;
                for (int i = 0; i < 7; i++)
                {
                    areEqual = areEqual && SendBuf[i] == responseBuf[i];
                }

                if (areEqual) return EnumDeviceResponseResult.Right;
            }

            // 其他返回正确有很多可能是控制命令，响应命令需要在各cmd类中单独判断
            //                               对于返回错误与正确的回复 1.第二位如果是255（广播地址），则发送端不用比较source address，直接返回相应；如果是其他数据，需要需要比较发送端和接收端的source address 是否相同。
            if (responseBuf[0] == 255 && responseBuf[2] == 255 && responseBuf[3] == 255 && responseBuf[4] == 255 && responseBuf[5] == 255)
            {
                // Matched when byte 0 is 255 and bytes 2 to 5 are all 255; byte 1, the address, is
                // not compared.
                return EnumDeviceResponseResult.Wrong;
            }
            else if (responseBuf[0] == 255 && responseBuf[2] == 238 && responseBuf[3] == 238 && responseBuf[4] == 238 && responseBuf[5] == 238)
            {
                // Same shape as Wrong, with bytes 2 to 5 all 238 instead.
                return EnumDeviceResponseResult.Fail;
            }
            // Anything else, including an ordinary data reply, is left for the command's own
            // Handle to interpret.
            return EnumDeviceResponseResult.Default;
        }
    }
}
