/*
 * Computes CRI2 from reflectance at 510 nm and 700 nm, using the same reciprocal-difference form
 * as CRI1 with a longer second band. It supplies the band list and the bilingual descriptions
 * through the Index overrides, in the argument order of Calculate.
 */
using System;
using System.Collections.Generic;

namespace Hyperspectral.Index
{
    /// <summary>
    /// 胡萝卜色素反射指数2
    /// </summary>
    public class CarotenoidReflectanceIndex2 : Index
    {
        public override List<IndexParam> GetIndexParams()
        {
            // R510 comes before R700, so a caller that pairs this list with the Calculate
            // parameters by position gets the right bands.
            return new List<IndexParam>
            {
                new IndexParam{ Name = "R510" , Value = 510 , DescriptionZH = "510nm附近波长",DescriptionEN = "Reflectance at 510nm" }
                , new IndexParam{ Name = "R700" , Value = 700 , DescriptionZH = "700nm附近波长",DescriptionEN = "Reflectance at 700nm" }
          };
        }

        public float Calculate(float r510, float r700)
        {
            // For example, r510 = 0.05 and r700 = 0.25 give 20 - 4 = 16. The result is negative
            // whenever r510 is greater than r700. A zero reflectance turns the float division into
            // infinity or NaN instead of throwing.
            return 1.0f / r510 - 1.0f / r700;
        }

        public override string DescriptionEN()
        {
            return "The Carotenoid Reflectance Index 2 (CRI2) is a remote sensing index used to assess carotenoid content in vegetation. CRI2, an improved version of CRI1, is more effective when carotenoid concentrations are high, and a high CRI2 value means that carotenoid content is higher than chlorophyll content. CRI2 values also range from approximately 0 to 15+, with a typical CRI2 range of 1 to 11 for general green vegetation areas.\r\n Low CRI2 value: indicates that the carotenoid content is low, which may mean that the plant is in a good state of growth, or the chlorophyll content is high, masking the effect of carotenoids. \r\nHigh CRI2 value: indicates a high carotenoid content, possibly due to the plant undergoing some form of stress or color change before fall leaves, when the chlorophyll begins to break down and the proportion of carotenoids rises.";
        }

        public override string DescriptionZH()
        {
            return "类胡萝卜素反射指数2（Carotenoid Reflectance Index 2, CRI2）是一种用于评估植被中类胡萝卜素含量的遥感指标。CRI2是CRI1的改进型，在类胡萝卜素浓度高时更加有效，高的CRI2值意味类胡萝卜素含量相比叶绿素含量多。CRI2 的值范围同样大约在0到15+之间，对于一般绿色植被区，CRI2 的典型范围是1到11。\r\n低 CRI2 值：表示类胡萝卜素含量较低，可能意味着植物处于良好的生长状态，或者叶绿素含量较高，掩盖了类胡萝卜素的影响。\r\n高 CRI2 值：表明类胡萝卜素含量较高，可能是由于植物正在经历某种形式的压力，或者是秋季落叶前的颜色变化，此时叶绿素开始分解，类胡萝卜素的比例上升。";
        }
    }

}
