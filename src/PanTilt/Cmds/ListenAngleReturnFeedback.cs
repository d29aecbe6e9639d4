/*
 * Two listener commands decode frames the device pushes without being asked: angle feedback and
 * preset-position status. Neither builds an outgoing frame, because Send returns null, so they
 * yield results only through Check and Handle on received bytes, for example through
 * BaseCmd.CheckAndHandle on the shared buffer. SendCmd's loop reads sendPackages.Count and would
 * fail on that null.
 */
using PanTilt.Core;
using PanTilt.Entities;
using PanTilt.Enums;
using PanTilt.Utils;
using System.Collections.Generic;
using System.IO.Ports;

namespace PanTilt.Cmds
{
    /// <summary>
    /// 设置角度模式自动返回
    /// </summary>
    public class ListenAngleReturnFeedback : BaseCmdExtended<BaseAngleInfo>
    {
        public ListenAngleReturnFeedback(int Add = -2) : base(Add) { }

        internal override bool Check(List<byte> buf)
        {
            // Requires header 0xFF, this command's address, command byte 0xC5, a byte 3 accepted
            // by CmdHelper.IsTargetEnum for EnumAngleReturnType, and a last byte equal to
            // CmdHelper.Sum over the frame.
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add && buf[2] == 0xC5 && CmdHelper.IsTargetEnum<EnumAngleReturnType>(buf[3])
                && buf[ReceiveLength - 1] == CmdHelper.Sum(buf.ToArray());
            // 查询寄存器，解析，检验和处理地址在外面完成 
        }

        internal override BaseAngleInfo Handle(List<byte> buf)
        {
            // 平台端不会收到响应正确回复，所以对响应正确的处理放在这里基本是为了解析数据，后序方便在各自涉及角度的命令的Handle中统一使用。
            // 有其他的错误提示，和统一的处理，需要在PreHandleResponse中添加判断
            var preHandleResponseResult = PreHandleResponse(buf, SendLength, ReceiveLength);
            // SendBuf is never set by this class, so Right cannot occur, and a frame that passed
            // Check normally classifies as Default.
            if (preHandleResponseResult == EnumDeviceResponseResult.Right || preHandleResponseResult == EnumDeviceResponseResult.Default)
            {
                var enumAngleReturnType = (EnumAngleReturnType)buf[3];
                var angleInfo = new BaseAngleInfo();
                // Only the LHori return type produces an info object, copying bytes 4 and 5 as the
                // high and low angle bytes; other accepted types fall through to null.
                if (enumAngleReturnType == EnumAngleReturnType.LHori)
                {
                    angleInfo.EnumAngleType = EnumBaseAngleType.Horizontal;
                    angleInfo.H_AngleByte = buf[4];
                    angleInfo.L_AngleByte = buf[5];
                    return angleInfo;
                }
            }
            return null;
        }

        internal override List<byte[]> Send()
        {
            return null;
        }
    }

    /// <summary>
    /// 预置位状态及自动返回命令
    /// </summary>
    public class ListenPresetPositionStatusReturnFeedback : BaseCmdExtended<PresetPositionStatusReturnFeedbackInfo>
    {
        public ListenPresetPositionStatusReturnFeedback(int Add = -2) : base(Add) { }

        internal override bool Check(List<byte> buf)
        {
            // Same checks as the angle listener, but with command byte 0x9F and the preset status
            // enum for byte 3.
            return buf.Count >= ReceiveLength && buf[0] == 0xFF && buf[1] == Add && buf[2] == 0x9F && CmdHelper.IsTargetEnum<EnumPresetPositionStatusReturnFeedbackType>(buf[3])
                && buf[ReceiveLength - 1] == CmdHelper.Sum(buf.ToArray());
            // 查询寄存器，解析，检验和处理地址在外面完成 
        }

        internal override PresetPositionStatusReturnFeedbackInfo Handle(List<byte> buf)
        {
            // 平台端不会收到响应正确回复，所以对响应正确的处理放在这里基本是为了解析数据，后序方便在各自涉及角度的命令的Handle中统一使用。
            // 有其他的错误提示，和统一的处理，需要在PreHandleResponse中添加判断
            var preHandleResponseResult = PreHandleResponse(buf, SendLength, ReceiveLength);
            if (preHandleResponseResult == EnumDeviceResponseResult.Right || preHandleResponseResult == EnumDeviceResponseResult.Default)
            {
                // Byte 3 becomes the status type, and bytes 4 and 5 are copied raw into PP_Num1
                // and PP_Num2 without conversion.
                var presetPositionStatusReturnFeedbackInfo = new PresetPositionStatusReturnFeedbackInfo()
                {
                    PresetPositionStatusReturnFeedbackType = (EnumPresetPositionStatusReturnFeedbackType)buf[3],
                    PP_Num1 = buf[4],
                    PP_Num2 = buf[5]
                };
                return presetPositionStatusReturnFeedbackInfo;
            }
            return null;
        }

        internal override List<byte[]> Send()
        {
            return null;
        }
    }
}
