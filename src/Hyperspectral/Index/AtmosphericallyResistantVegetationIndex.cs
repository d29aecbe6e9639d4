/*
 * Computes ARVI from near-infrared, red and blue reflectance and describes the index and its bands
 * through the Index overrides. GetIndexParams lists NIR, RED and BLUE in the same order Calculate
 * takes them.
 */
using System;
using System.Collections.Generic;

namespace Hyperspectral.Index
{
    /// <summary>
    /// 大气阻抗植被指数。
    /// </summary>
    public class AtmosphericallyResistantVegetationIndex : Index
    {
        public override List<IndexParam> GetIndexParams()
        {
            // The Value entries 800, 680 and 450 are the wavelengths in nanometres tied to each
            // band name.
            return new List<IndexParam>
            {
                new IndexParam{ Name = "NIR" , Value = 800 , DescriptionZH = "近红外附近波长",DescriptionEN = "Reflectance at NIR" }
                , new IndexParam{ Name = "RED" , Value = 680 , DescriptionZH = "红光附近波长",DescriptionEN = "Reflectance at RED" }
                , new IndexParam{ Name = "BLUE" , Value = 450 , DescriptionZH = "蓝光附近波长",DescriptionEN = "Reflectance at BLUE" }
          };
        }

        public float Calculate(float nir,float red,float blue)
        {
            // Builds the blue-corrected red term 2*red - blue on both sides of the ratio. For
            // example, nir = 0.5, red = 0.1 and blue = 0.05 give a term of 0.15, then 0.35/0.65,
            // about 0.538. While nir and that term are both non-negative, the result stays between
            // -1 and 1. A zero denominator gives float infinity or NaN instead of throwing.
            return (nir - (2 * red - blue)) / (nir + (2 * red - blue));
        }

        public override string DescriptionEN()
        {
            return "Atmospherically Resistant Vegetation Index (ARVI) is an improved vegetation index designed to solve the accuracy problem of traditional vegetation index under the influence of atmosphere. ARVI corrected the effect of atmospheric scattering on red band reflectance by introducing blue wave segments, which is especially suitable for areas with high atmospheric aerosol concentrations, such as soot polluted tropical areas or primitive slash-and-burn areas. The value range of ARVI is usually between -1 and 1, with a typical range of 0.2 to 0.8 for general green vegetation areas. Specifically: \r\n Low ARVI values: close to zero or negative, indicating very low vegetation cover, which may be bare soil or sparse vegetation. \r\nHigh ARVI value: the positive value is larger, indicating that the vegetation coverage is high and the vegetation growth is good.";
        }

        public override string DescriptionZH()
        {
            return "大气阻抗植被指数（Atmospherically Resistant Vegetation Index, ARVI）是为了解决传统植被指数在大气影响下的精度问题而设计的一种改进型植被指数。ARVI 通过引入蓝波段来校正大气散射对红波段反射率的影响，特别适用于大气气溶胶浓度较高的地区，如烟尘污染的热带地区或原始刀耕火种地区。ARVI 的值范围通常在 -1 到 1 之间，对于一般绿色植被区，ARVI 的典型范围是 0.2 到 0.8。具体来说：\r\n低 ARVI 值：接近于零或负数，表示植被覆盖度极低，可能是裸土或稀疏植被。\r\n高 ARVI 值：正值较大，表明植被覆盖度较高，植被生长状况良好。";
        }
    }

}
