namespace Hyperspectral.ZenratorFile
{
    /// <summary>
    /// 波长拟合方程类型
    /// </summary>
    public enum WavelengthFitType
    {
        /// <summary>
        /// 二次多项式拟合（一般使用这个）
        /// </summary>
        Quadratic, // Y=a*x2+b*x+c --0
        /// <summary>
        /// 折线拟合
        /// </summary>
        Polyline // Y=A*X+B--1
    }
}
