/*
 * Estimates soil pH as a linear function of blue and short-wave infrared reflectance. It names
 * those bands with their wavelengths and bilingual descriptions through the Index overrides, and
 * GetIndexParams lists Blue then Infrared to match the argument order of Calculate.
 */
using System;
using System.Collections.Generic;

namespace Hyperspectral.Index
{
    /// <summary>
    /// 土壤pH值
    /// </summary>
    public class SoilPHIndex : Index
    {
        /// <summary>
        /// 计算pH值
        /// </summary>
        /// <param name="blue">蓝光波段</param>
        /// <param name="infrared">短波红外波段</param>
        /// <returns></returns>
        public float Calculate(float blue, float infrared)
        {
            // Works in double, because the constants are double literals, then narrows to float.
            // For example, blue = 0.1 and infrared = 0.3 give 7.84 + 0.046 - 0.036 = 7.85. With
            // both inputs at 0 the result is the intercept 7.84, and the output is not clamped to
            // any pH range.
            return (float)(7.84 + 0.46 * blue - 0.12 * infrared);
        }

        /// <summary>
        /// Value is each band's wavelength in nanometres: 480 for Blue and 1600 for Infrared.
        /// </summary>
        public override List<IndexParam> GetIndexParams()
        {
            return new List<IndexParam>
            {
                new IndexParam{ Name = "Blue" , Value = 480 , DescriptionZH = "蓝光附近波长",DescriptionEN = "Reflectivity of the blue light band" }
                , new IndexParam{ Name = "Infrared" , Value = 1600, DescriptionZH = "短波红外2附近波长",DescriptionEN = "Reflectance in the short-wave infrared 2 band" }
            };

        }

        public override string DescriptionEN()
        {
            return "Soil acidity and alkalinity are indicators that measure the concentration of hydrogen ions (H⁺) in soil solutions. They are typically expressed as pH values and are one of the important basic properties of soil, directly influencing the availability of soil nutrients, microbial activity, crop growth, and the forms and migration of soil heavy metals. Soil pH is a key indicator reflecting soil fertility and health status, and its level directly affects agricultural production and the environment. By accurately measuring and scientifically regulating soil acidity and alkalinity, it is possible to optimize soil nutrient supply, increase crop yields, and is an important part of soil quality management.";
        }

        public override string DescriptionZH()
        {
            return "土壤酸碱度是衡量土壤溶液中氢离子（H⁺）浓度的指标，通常用pH 值表示，是土壤重要的基本性质之一，直接影响土壤养分的有效性、微生物活性、作物生长及土壤重金属的形态与迁移。土壤 pH 值是反映土壤肥力和健康状况的关键指标，其高低直接影响农业生产和生态环境。通过精准测定和科学调节土壤酸碱度，可优化土壤养分供应，提高作物产量，是土壤质量管理的重要环节。";
        }
    }

}
