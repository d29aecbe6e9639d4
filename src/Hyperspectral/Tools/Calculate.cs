namespace Hyperspectral.Tools
{
    /// <summary>
    /// 校正计算公式
    /// </summary>
    public static class Calculate
    {
        /// <summary>
        /// K/B反射率校正：value * k + b
        /// </summary>
        public static float ReflexCalibration(float value, float k, float b)
        {
            return value * k + b;
        }

        /// <summary>
        /// 黑白板反射率校正：(value - black) / (white - black) * coefficient
        /// </summary>
        /// <param name="coefficient">白板反射率系数</param>
        public static float ReflexCalibration(float value, float black, float white, float coefficient)
        {
            // Equal white and black readings divide by zero and give infinity or NaN instead of
            // throwing.
            return (value - black) / (white - black) * coefficient;
        }

        /// <summary>
        /// 求过两点(x1,y1)、(x2,y2)的直线 y = k * x + b，x1 == x2 时无解
        /// </summary>
        public static (bool hasRoot, float k, float b) CalcLinearEquation(float x1, float y1, float x2, float y2)
        {
            if (x1 == x2)
            {
                // Exact float comparison: a vertical line has no slope. Example: (1,2) and (3,6)
                // give k = 2, b = 0.
                return (false, 0, 0);
            }
            float k = (y2 - y1) / (x2 - x1);
            return (true, k, y1 - k * x1);
        }
    }
}
