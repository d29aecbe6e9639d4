/*
 * Checks whether a camera address lies on the host adapter's subnet and, if not, builds an address
 * inside that subnet, treating each address as a big-endian 32-bit number.
 */
using System.Buffers.Binary;
using System.Net;

namespace Cameras.Tools
{
    /// <summary>
    /// 网络地址处理
    /// </summary>
    public class IPHandler
    {
        /// <summary>
        /// 判断相机地址是否与本机网卡在同一网段；不在时给出本机网段内的新地址
        /// （保留相机的主机号，避开网络地址、广播地址和本机地址）
        /// </summary>
        /// <param name="sysIp">本机网卡地址</param>
        /// <param name="sysMask">本机网卡子网掩码</param>
        /// <param name="ip">相机地址</param>
        /// <param name="newIp">同网段时为相机地址，否则为新地址</param>
        /// <returns>是否在同一网段</returns>
        public bool IsInSameSubnet(string sysIp, string sysMask, string ip, out string newIp)
        {
            uint sys = ToUInt32(sysIp), mask = ToUInt32(sysMask), camera = ToUInt32(ip);
            if ((sys & mask) == (camera & mask))
            {
                newIp = ip;
                return true;
            }
            uint hostMask = ~mask, host = camera & hostMask;
            for (uint i = 0; i < hostMask && (host == 0 || host == hostMask || ((sys & mask) | host) == sys); i++)
            {
                host = (host + 1) & hostMask;
            }
            byte[] bytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(bytes, (sys & mask) | host);
            newIp = new IPAddress(bytes).ToString();
            return false;
        }

        private static uint ToUInt32(string ip)
        {
            return BinaryPrimitives.ReadUInt32BigEndian(IPAddress.Parse(ip).GetAddressBytes());
        }
    }
}
