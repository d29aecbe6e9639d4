/*
 * Sends a move to a given angle at a given speed and reports whether the device echoed the frame.
 * The constructor keeps the MoveToAngle and has it compute its byte fields; Send reads the type,
 * speed byte and angle bytes from it and records the frame in SendBuf, and Check expects a reply
 * whose command byte matches the one sent.
 */
using Newtonsoft.Json;
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Utils;
using System.Collections.Generic;
using System.Linq;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 移动到预置位和角度命令
    /// </summary>
    public class SendMoveToAngle : BaseCmdExtended<bool>
    {
        public SendMoveToAngle(MoveToAngle moveToAngle, int Add = -2) : base(Add)
        {
            iMoveToAngle = moveToAngle;
            iMoveToAngle.EnumAngleType = moveToAngle.EnumAngleType;     // 参数设置保险
            // CalByteData runs here, before Send reads SpeedINfo.SpeedByte and the angle bytes.
            iMoveToAngle.CalByteData();
        }

        private MoveToAngle iMoveToAngle { get; set; }

        internal override bool Check(List<byte> buf)
        {
            // Horizontal selects 0x4B and every other angle type selects 0x4D; Send applies the
            // same rule, so the expected reply byte always matches the sent command byte.
            var expectedCmd = iMoveToAngle.EnumAngleType == EnumBaseAngleType.Horizontal ? (byte)0x4B : (byte)0x4D;
            // No checksum test is done here; Handle decides success.
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add && buf[2] == expectedCmd;
            // 查询寄存器，解析，检验和处理地址在外面完成 
        }

        internal override bool Handle(List<byte> buf)
        {
            // 平台端不会收到响应正确回复，所以对响应正确的处理放在这里基本是为了解析数据，后序方便在各自涉及角度的命令的Handle中统一使用。
            // 有其他的错误提示，和统一的处理，需要在PreHandleResponse中添加判断
            var preHandleResponseResult = PreHandleResponse(buf, SendLength, ReceiveLength);
            // Success means the reply repeats the sent frame exactly.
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
            sendData[2] = iMoveToAngle.EnumAngleType == EnumBaseAngleType.Horizontal ? (byte)0x4B : (byte)0x4D;
            // Byte 3 carries the speed byte, and bytes 4 and 5 carry the high and low angle bytes.
            sendData[3] = iMoveToAngle.SpeedINfo.SpeedByte;
            sendData[4] = iMoveToAngle.AngleInfo.H_AngleByte;
            sendData[5] = iMoveToAngle.AngleInfo.L_AngleByte;
            sendData[SendLength - 1] = CmdHelper.Sum(sendData);
            sendDataList.Add(sendData);

            SendBuf = sendData.ToList();
            return sendDataList;
        }
    }
}
