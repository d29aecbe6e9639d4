using System.Collections.Generic;

namespace Hyperspectral.Index
{
    /// <summary>
    /// 指数基类
    /// </summary>
    public abstract class Index
    {
        /// <summary>
        /// 获取指数参数
        /// </summary>
        public abstract List<IndexParam> GetIndexParams();

        /// <summary>
        /// 英文描述
        /// </summary>
        public abstract string DescriptionEN();

        /// <summary>
        /// 中文描述
        /// </summary>
        public abstract string DescriptionZH();
    }
}
