/*
 * Saves AppConfigInfo as indented JSON to a relative file path, which resolves against the
 * process's current directory, and loads it back. Both methods report failure through their bool
 * result instead of throwing. The staging list is marked JsonIgnore, so it is never written.
 */
using Newtonsoft.Json;
using PanTilt.Entities;
using System;
using System.IO;

namespace PanTilt.Logs
{
    /// <summary>
    /// 应用配置文件管理类
    /// </summary>
    public class ConfigManager
    {
        /// <summary> 定义json文件 </summary>
        private static readonly string ConfigFilePath = "PanTiltSettings.json";

        /// <summary>
        /// 保存配置信息到配置文件
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static bool SaveConfig(AppConfigInfo config)
        {
            try
            {
                // 使用Json.NET库来序列化配置对象
                string json = JsonConvert.SerializeObject(config, Formatting.Indented);

                // 将Json字符串写入到配置文件中
                File.WriteAllText(ConfigFilePath, json);
                return true;
            }
            catch (Exception)
            {
               // Any serialization or file error is swallowed; the caller only sees false.
               return false;
 
            }

        }

        /// <summary>
        /// 从配置文件加载配置信息到应用配置类
        /// </summary>
        /// <returns></returns>
        public static bool LoadConfig(out AppConfigInfo appConfigInfo)
        {
            // Set up front so the out value is an empty configuration rather than null when the
            // file is missing or cannot be read.
            appConfigInfo = new AppConfigInfo();
            try
            {
                if (!File.Exists(ConfigFilePath))
                {
                    // A missing file returns false, the same as a read or parse error, so callers
                    // cannot tell these cases apart.
                    return false;
                }

                // 读取配置文件中的Json字符串
                string json = File.ReadAllText(ConfigFilePath);

                // 使用Json.NET库来反序列化配置对象
                appConfigInfo = JsonConvert.DeserializeObject<AppConfigInfo>(json);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
