/*
 * Sends a command that switches the device's automatic angle return on or off, and reports whether
 * the device echoed that frame back. Send fills SendBuf, which PreHandleResponse later compares
 * with the reply, so Send must run before a reply is handled.
 */
using PanTilt.Enums;
using PanTilt.Utils;
using System.Collections.Generic;
using System.Linq;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 设置角度模式自动返回命令
    /// </summary>
    public class SendAngleReturnOn : BaseCmdExtended<bool>
    {
        public SendAngleReturnOn(bool isEnable, int Add = -2) : base(Add)
        {
            IsEnable = isEnable;
        }

        private bool IsEnable { get; set; }

        internal override bool Check(List<byte> buf)
        {
            // Accepts any 7-byte frame that starts with 0xFF, this address and 0xC5, without a
            // checksum test; Handle then decides success.
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add && buf[2] == 0xC5;
            // 对于返回错误与正确的回复：第二位如果是255（广播地址），则发送端不用比较source address，直接返回相应；如果是其他数据，需要需要比较发送端和接收端的source address 是否相同。
        }

        internal override bool Handle(List<byte> buf)
        {
            // 平台端不会收到响应正确回复，所以对响应正确的处理放在这里基本是为了解析数据，后序方便在各自涉及角度的命令的Handle中统一使用。
            // 有其他的错误提示，和统一的处理，需要在PreHandleResponse中添加判断
            var preHandleResponseResult = PreHandleResponse(buf, SendLength, ReceiveLength);
            // True only for an exact echo of the sent frame; Wrong, Fail and Default replies still
            // count as received, so SendCmd reports success carrying the value false.
            if (preHandleResponseResult == EnumDeviceResponseResult.Right)
            {
                return true;
            }
            return false;
        }

        internal override List<byte[]> Send()
        {
            var sendDataList = new List<byte[]>();
            // 字节数量要对
            var sendData = new byte[SendLength];
            sendData[0] = 0xFF;
            sendData[1] = (byte)Add;
            sendData[2] = 0xC5;
            // Byte 3 is 1 to enable and 0 to disable; bytes 4 and 5 stay zero.
            sendData[3] = IsEnable ? (byte)0x01 : (byte)0x00;
            sendData[SendLength - 1] = CmdHelper.Sum(sendData);
            sendDataList.Add(sendData);

            SendBuf = sendData.ToList();
            return sendDataList;
        }
    }
}
