/*
 * Estimates soil organic matter from a run of reflectance samples. Calculate cuts the array into
 * consecutive groups of four, and CalculateX turns each group into a forward-difference slope over
 * the sample spacing. The summed slopes then go through a fixed linear mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hyperspectral.Index
{
    /// <summary>
    /// 土壤有机质
    /// </summary>
    public class SoilOrganicMatterIndex : Index
    {
        public float Calculate(float interval, float[] wavelengths)
        {

            // Integer division drops a trailing partial group: 10 values give count 2, and the
            // last two values are ignored. Fewer than four values return 0, not the 30.8 that an
            // empty sum would map to.
            int count = wavelengths.Length/4;
            if (count <= 0)
            {
                return 0;
            }

            float sum = 0;
            for (int i = 0; i < count; i++)
            {
                // Each pass calls Skip and Take on a fresh enumeration and always hands CalculateX
                // exactly four values.
                sum+= this.CalculateX(interval, wavelengths.Skip(i * 4).Take(4).ToArray());
            }
             
            return (float)(-20.6 * sum + 30.8);
        }

        private float CalculateX(float interval, float[] wavelengths)
        {
            if (wavelengths.Length != 4)
            {
                return 0;
            }
               
            // This is the third-order forward-difference estimate of the first derivative at the
            // group's first sample, with step interval. For example, values 0, 1, 2, 3 with
            // interval 1 give (0 + 18 - 18 + 6)/6 = 1, and Calculate then returns -20.6 + 30.8 =
            // 10.2. An interval of 0 gives float infinity or NaN.
            return ((-11.0f * wavelengths[0] + 18.0f * wavelengths[1] - 9.0f * wavelengths[2] + 2.0f * wavelengths[3]) / (6.0f * interval));
        }

        public override List<IndexParam> GetIndexParams()
        {
            return new List<IndexParam>
            {
                new IndexParam{ Name = "Start" , Value = 400 , DescriptionZH = "开始波长",DescriptionEN = "The reflectivity at the starting wavelength" }
                ,new IndexParam{ Name = "End" , Value = 500 , DescriptionZH = "结束波长",DescriptionEN = "The reflectivity at the end wavelength" }
            };
        }
        public override string DescriptionEN()
        {
            return "The main components of soil organic matter (such as humus, carbohydrates, etc.) contain specific functional groups (such as -OH, -CH, -COOH, etc.), and these functional groups will exhibit characteristic absorption of light within specific wavelengths. The soil organic matter index is a quantitative indicator constructed based on spectral characteristics, used to characterize the content or relative abundance of soil organic matter.";
        }

        public override string DescriptionZH()
        {
            return "土壤有机质的主要成分（如腐殖质、碳水化合物等）含有特定官能团（如 - OH、-CH、-COOH 等），这些官能团会在特定波长范围内对光产生特征吸收,而土壤有机质指数则是基于光谱特征构建的、用于表征土壤有机质含量或相对丰度的量化指标。";
        }
    }

}
