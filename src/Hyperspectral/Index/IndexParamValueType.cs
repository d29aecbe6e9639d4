namespace Hyperspectral.Index
{
    /// <summary>
    /// 指数参数值类型
    /// </summary>
    public enum ValueType
    {
        /// <summary>
        /// 这是一个波长反射率值
        /// </summary>
        波长反射率值 = 0,
        /// <summary>
        /// 这是一个常数值
        /// </summary>
        常数范围值 = 1
    }
}
