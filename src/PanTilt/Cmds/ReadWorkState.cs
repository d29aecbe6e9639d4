/*
 * Builds a 7-byte work-state query and unpacks the reply into a WorkState object. Send stores the
 * frame in SendBuf; Check accepts a reply with command byte 0xE0 and a matching checksum, and
 * Handle maps bytes 3 to 5 onto the result.
 */
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Utils;
using System.Collections.Generic;
using System.Linq;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 读取工作状态命令
    /// </summary>
    public class ReadWorkState : BaseCmdExtended<WorkState>
    {
        public ReadWorkState(int Add = -2) : base(Add) { }

        internal override bool Check(List<byte> buf)
        {
            // Only the header, address, command byte 0xE0 and checksum are tested, so any byte 3
            // value passes.
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add && buf[2] == 0xE0
                && buf[ReceiveLength - 1] == CmdHelper.Sum(buf.ToArray());
            // 查询寄存器，解析，检验和处理地址在外面完成 
        }

        internal override WorkState Handle(List<byte> buf)
        {
            // 平台端不会收到响应正确回复，所以对响应正确的处理放在这里基本是为了解析数据，后序方便在各自涉及角度的命令的Handle中统一使用。
            // 有其他的错误提示，和统一的处理，需要在PreHandleResponse中添加判断
            var preHandleResponseResult = PreHandleResponse(buf, SendLength, ReceiveLength);
            // Wrong or Fail throws, which CheckAndHandle turns into no result for that frame.
            if (preHandleResponseResult == EnumDeviceResponseResult.Wrong || preHandleResponseResult == EnumDeviceResponseResult.Fail)
            {
                throw new System.Exception("返回数据异常");
            }
            var workState = new WorkState();
            // Casting byte 3 to EnumWorkMode does not fail for undefined values, so an unknown
            // mode is kept as its raw number.
            workState.WorkMode = (EnumWorkMode)buf[3];
            // Bytes 4 and 5 are copied raw into Num1 and Num2.
            workState.Num1 = buf[4];
            workState.Num2 = buf[5];
            return workState;
        }

        internal override List<byte[]> Send()
        {
            var sendDataList = new List<byte[]>();
            // 字节数量要对
            var sendData = new byte[SendLength];
            sendData[0] = 0xFF;
            sendData[1] = (byte)Add;
            sendData[2] = 0xE0;
            sendData[SendLength - 1] = CmdHelper.Sum(sendData);
            sendDataList.Add(sendData);

            SendBuf = sendData.ToList();
            return sendDataList;
        }
    }
}
