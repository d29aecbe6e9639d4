namespace Hyperspectral.Index
{
    /// <summary>
    /// 指数参数
    /// </summary>
    public class IndexParam
    {
        /// <summary>
        /// 参数名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 参数值（波长nm）
        /// </summary>
        public float Value { get; set; }

        /// <summary>
        /// 中文描述
        /// </summary>
        public string DescriptionZH { get; set; }

        /// <summary>
        /// 英文描述
        /// </summary>
        public string DescriptionEN { get; set; }
    }
}
