// 替身（stand-in）：Sapera LT 的 SapManager / SapLocation（代替真实的采集卡驱动）。
// Servers 列出本机的采集服务器（采集卡）及其采集资源；Open 之前一个也不列出。
using System.Collections.Generic;
using System.Linq;

namespace DALSA.SaperaLT.SapClassBasic
{
    public static class SapManager
    {
        public enum ResourceType { Acq }

        /// <summary>本机的采集服务器：服务器名 → 采集资源名（默认一块 Xtium-CL 卡）</summary>
        public static Dictionary<string, string[]> Servers { get; } = new Dictionary<string, string[]>
        {
            ["Xtium-CL_MX4_1"] = new[] { "CameraLink Full Mono #1", "CameraLink Full Color RGB #1" },
        };

        static bool opened;

        public static bool Open() => opened = true;

        public static bool Close()
        {
            opened = false;
            return true;
        }

        /// <summary>
        /// Counts come from the fixed Servers table, not from boards that the Sapera LT driver
        /// finds on the machine.
        /// </summary>
        public static int GetServerCount(ResourceType type) => opened ? Servers.Count : 0;

        public static string GetServerName(int serverIndex, ResourceType type) => serverIndex < GetServerCount(type) ? Servers.Keys.ElementAt(serverIndex) : null;

        public static int GetResourceCount(string serverName, ResourceType type) => opened && Servers.TryGetValue(serverName, out var names) ? names.Length : 0;

        public static string GetResourceName(string serverName, ResourceType type, int resourceIndex)
        {
            return resourceIndex < GetResourceCount(serverName, type) ? Servers[serverName][resourceIndex] : null;
        }
    }

    public class SapLocation
    {
        public SapLocation(string serverName, int resourceIndex)
        {
            ServerName = serverName;
            ResourceIndex = resourceIndex;
        }

        public string ServerName { get; }

        public int ResourceIndex { get; }
    }
}
