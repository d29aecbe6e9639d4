/*
 * Builds a move frame for one direction at a given speed and checks the device's reply. The
 * constructor fixes the direction and both speeds. Send writes the frame and keeps a copy in
 * SendBuf. Check filters replies by their header bytes, and Handle turns the verdict from
 * PreHandleResponse into true or false.
 */
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Utils;
using System.Collections.Generic;
using System.Linq;

namespace PanTilt.Cmds
{
    public class SendMoveWithSpeed : BaseCmdExtended<bool>
    {
        public SendMoveWithSpeed(MoveWithSpeed moveWithSpeed, int Add = -2) : base(Add)
        {
            Direction = moveWithSpeed.Direction;
            // A speed of 0 counts as unset and is replaced by the CommonParamConstant default, and
            // V_Speed below follows the same rule. This constructor always overwrites the
            // initializers on the properties.
            H_Speed = moveWithSpeed.H_Speed == 0 ? CommonParamConstant.H_Speed : moveWithSpeed.H_Speed;
            V_Speed = moveWithSpeed.V_Speed == 0 ? CommonParamConstant.V_Speed : moveWithSpeed.V_Speed;
        }
        public EnumDirection Direction { get; set; }
        internal double H_Speed { get; set; } = CommonParamConstant.H_Speed;
        internal double V_Speed { get; set; } = CommonParamConstant.V_Speed;

        /// <summary>
        /// Accepts a reply only if it has at least ReceiveLength bytes, starts with 0xFF, carries
        /// Add in byte 1 and has 0x00 in byte 2. No checksum is compared here.
        /// </summary>
        internal override bool Check(List<byte> buf)
        {
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add && buf[2] == 0x00;
        }

        /// <summary>
        /// Returns true only when PreHandleResponse reports Right; Default, Wrong and Fail all give
        /// false.
        /// </summary>
        internal override bool Handle(List<byte> buf)
        {
            var preHandleResponseResult = PreHandleResponse(buf, SendLength, ReceiveLength);
            if (preHandleResponseResult == EnumDeviceResponseResult.Right)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The frame is 0xFF, Add, 0x00, the direction code, the horizontal speed, the vertical
        /// speed, then the checksum in the last slot. SendLength must exceed 6 so that bytes 4 and
        /// 5 sit before that slot.
        /// </summary>
        internal override List<byte[]> Send()
        {
            var reList = new List<byte[]>();
            byte[] buf = new byte[SendLength];
            buf[0] = 0xFF;
            buf[1] = (byte)Add;
            buf[2] = 0x00;
            buf[3] = (byte)Direction;
            // Only the axes the direction uses get a speed byte, and the other stays 0. For
            // example, Left (4) fills byte 4 only, while UpLeft (12) fills both. A value outside
            // the listed members leaves both bytes at 0.
            switch (Direction)
            {
                case EnumDirection.Up:
                case EnumDirection.Down:
                    buf[5] = SpeedHelper.SpeedConvert(V_Speed);
                    break;

                case EnumDirection.Right:
                case EnumDirection.Left:
                    buf[4] = SpeedHelper.SpeedConvert(H_Speed);
                    break;

                case EnumDirection.UpRight:
                case EnumDirection.UpLeft:
                case EnumDirection.DownRight:
                case EnumDirection.DownLeft:
                    buf[4] = SpeedHelper.SpeedConvert(H_Speed);
                    buf[5] = SpeedHelper.SpeedConvert(V_Speed);
                    break;
            }

            // The new array is zero-filled, so the checksum slot still holds 0 when CmdHelper.Sum
            // reads the whole buffer.
            buf[SendLength - 1] = CmdHelper.Sum(buf);
            reList.Add(buf);
            SendBuf = buf.ToList();
            return reList;
        }
    }
}
