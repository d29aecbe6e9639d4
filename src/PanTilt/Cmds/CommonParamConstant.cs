    /*
     * Holds process-wide settings shared by all commands: the device address (default 1),
     * horizontal and vertical speeds (defaults 9 and 4.8) and one UDP instance. BaseCmdExtended
     * reads Add when a command is built with the -2 sentinel, and the speed setters validate a
     * value before storing it.
     */
    using PanTilt.Core;
    using PanTilt.Entities;
    using PanTilt.Enums;
    using PanTilt.Utils;
    using System;
    using System.IO.Ports;

    namespace PanTilt.Cmds
    {
        /// <summary>
        /// 公开的，在多个命令中需要公用的参数的操作。
        /// </summary>
        public class CommonParamConstant
        {
            /// <summary>
            /// 设置和读取设备地址。地址字节内容范围（1-255）。
            /// </summary>
            private static byte add = 1;
            private static double h_Speed { get; set; } = 9;

            private static double v_Speed { get; set; } = 4.8;
            public static byte Add => add;

            /// <summary>
            /// Created once when the type is first used and shared by every caller unless it is
            /// replaced through the setter.
            /// </summary>
            public static UDP UDP { get; set; } = new UDP();

            public static double H_Speed => h_Speed;

            public static double V_Speed => v_Speed;

            /// <summary>
            /// No range check here, so any byte value is stored as the new shared address.
            /// </summary>
            public static void SetAdd(byte _add)
            {
                add = _add;
            }

            /// <summary>
            /// 设置水平速度，后续命令中的水平移速。
            /// </summary>
            /// <param name="HSpeed"></param>
            /// <exception cref="InvalidOperationException"></exception>
            public void SetHSpeed(double HSpeed)
            {
                // An instance method writing a static field, so calling it on any instance changes
                // the speed seen everywhere; a value SpeedHelper rejects throws and leaves the
                // previous speed in place.
                if (!SpeedHelper.HSpeedVerify(HSpeed))
                {
                    throw new InvalidOperationException("水平移速超出范围");
                }
                h_Speed = HSpeed;
            }

            /// <summary>
            /// 设置垂直速度，后续命令中的垂直移速。
            /// </summary>
            /// <param name="VSpeed"></param>
            /// <exception cref="InvalidOperationException"></exception>
            public void SetVSpeed(double VSpeed)
            {
                // Same rule for the vertical speed, checked by SpeedHelper.VSpeedVerify.
                if (!SpeedHelper.VSpeedVerify(VSpeed))
                {
                    throw new InvalidOperationException("垂直移速超出范围");
                }
                v_Speed = VSpeed;
            }
        }
    }
