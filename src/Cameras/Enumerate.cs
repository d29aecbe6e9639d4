using System.Collections.Generic;

namespace Cameras
{
    /// <summary>
    /// 相机枚举
    /// </summary>
    public abstract class Enumerate
    {
        /// <summary>
        /// 获取相机列表
        /// </summary>
        /// <returns></returns>
        public abstract List<ICameraInfo> GetCameras();
    }
}
