/*
 * Sends a jog or speed-limit move in angle mode and reports whether the device echoed it back. The
 * constructor takes the direction and has the angle info compute its bytes, rejecting bad input
 * early. Send lays out the command byte, direction and, for some directions, the angle bytes, and
 * records the frame in SendBuf for PreHandleResponse.
 */
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 角度模式下点动移动或限速命令
    /// </summary>
    public class SendMoveInMode : BaseCmdExtended<bool>
    {
        #region 构造函数

        /// <summary>
        /// The angle bytes are computed and checked here, so an out-of-range angle fails with
        /// ArgumentException at construction, before anything is sent.
        /// </summary>
        public SendMoveInMode(MoveInMode moveInMode, int Add = -2) : base(Add)
        {
            Direction = moveInMode.DirectionType;
            if (!moveInMode.AngleInfoItem.CalAngleByte())
            {
                throw new ArgumentException("参数超出正常范围");
            }
            H_Angle = moveInMode.AngleInfoItem.H_AngleByte;
            L_Angle = moveInMode.AngleInfoItem.L_AngleByte;
        }

        #endregion 构造函数

        #region 角度设置属性

        /// <summary>
        /// High and low angle bytes taken from AngleInfoItem after CalAngleByte succeeds.
        /// </summary>
        internal byte H_Angle { get; set; }

        internal byte L_Angle { get; set; }

        public EnumAngleDirectionType Direction { get; set; }

        #endregion 角度设置属性

        #region 发命令操作

        internal override bool Check(List<byte> buf)
        {
            // Any frame from this address with a matching checksum is accepted, whatever its
            // command byte; a different reply arriving first is consumed, Handle returns false for
            // it, and SendCmd then reports success with value false.
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add
                && CmdHelper.Sum(buf.ToArray()) == buf[ReceiveLength - 1];
            // 对于返回错误与正确的回复 1.第二位如果是255（广播地址），则发送端不用比较source address，直接返回相应；如果是其他数据，需要需要比较发送端和接收端的source address 是否相同。
        }

        internal override bool Handle(List<byte> buf)
        {
            // 平台端不会收到响应正确回复，所以对响应正确的处理放在这里基本是为了解析数据，后序方便在各自涉及角度的命令的Handle中统一使用。
            // 有其他的错误提示，和统一的处理，需要在PreHandleResponse中添加判断
            var preHandleResponseResult = PreHandleResponse(buf, SendLength, ReceiveLength);
            // True only when the reply repeats the sent frame exactly.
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

            // 垂直模式0x00，横滚模式0xBD
            sendData[2] = Direction == EnumAngleDirectionType.Horizontal || Direction == EnumAngleDirectionType.Vertical ? (byte)0x00 : (byte)0xBD;

            // 点动 或 限速
            sendData[3] = (byte)Direction;

            // 点动 + 角度
            if ((byte)Direction <= 1 || Direction == EnumAngleDirectionType.Vertical || Direction == EnumAngleDirectionType.Horizontal)
            {
                // Reached for directions whose numeric value is 0 or 1 and for Horizontal and
                // Vertical; any other direction leaves bytes 4 and 5 zero, giving FF, address,
                // 0xBD, the direction value, 00, 00 and the checksum.
                sendData[4] = H_Angle;
                sendData[5] = L_Angle;
            }
            // The checksum is computed last, once every payload byte is final.
            sendData[SendLength - 1] = CmdHelper.Sum(sendData);
            sendDataList.Add(sendData);

            SendBuf = sendData.ToList();
            return sendDataList;
        }

        #endregion 发命令操作
    }
}
