/*
 * Computes CRI1 as the reciprocal reflectance at 510 nm minus the reciprocal at 550 nm, and
 * publishes the two bands and the bilingual descriptions through the Index overrides.
 * GetIndexParams lists R510 then R550, the same order as the Calculate arguments.
 */
using System;
using System.Collections.Generic;

namespace Hyperspectral.Index
{
    /// <summary>
    /// 胡萝卜色素反射指数1
    /// </summary>
    public class CarotenoidReflectanceIndex1 : Index
    {
        public override List<IndexParam> GetIndexParams()
        {
            // A new list is built per call, and Value gives the wavelength in nanometres named by
            // each entry.
            return new List<IndexParam>
            {
                new IndexParam{ Name = "R510" , Value = 510 , DescriptionZH = "510nm附近波长",DescriptionEN = "Reflectance at 510nm" }
                , new IndexParam{ Name = "R550" , Value = 550 , DescriptionZH = "550nm附近波长",DescriptionEN = "Reflectance at 550nm" }
          };
        }

        public float Calculate(float r510,float r550)
        {
            // The result is positive when r510 is below r550. For example, r510 = 0.05 and r550 =
            // 0.1 give 20 - 10 = 10. Because the terms are reciprocals, small reflectances
            // dominate: halving r510 to 0.025 raises the result to 40 - 10 = 30. Zero inputs give
            // float infinity or NaN rather than an exception.
            return 1.0f/r510 - 1.0f/r550;
        }

        public override string DescriptionEN()
        {
            return "Carotenoid Reflectance Index 1 (CRI1) is a remote sensing index used to assess carotenoid content in vegetation. CRI1 is very sensitive to carotenoids in leaves, and a high CRI1 value means that carotenoid content is higher relative to chlorophyll content. The value range of \r\nCRI1 is approximately 0 to 15+, and for general green vegetation areas, the typical range of CRI1 is 1 to 12. This means that in healthy green vegetation, the CRI1 value usually does not exceed 12; When vegetation is subjected to some form of stress, such as drought, disease, or other adverse conditions, it may lead to a relative increase in carotenoids, which increases the value of CRI1.\r\n Low CRI1 value: indicates that the carotenoid content is low, which may mean that the plant is in a good state of growth, or the chlorophyll content is high, masking the effect of carotenoids. \r\nHigh CRI1 value: indicates a high carotenoid content, possibly due to the plant undergoing some form of stress or color change before fall leaves, when the chlorophyll begins to break down and the proportion of carotenoids rises.";
        }

        public override string DescriptionZH()
        {
            return "类胡萝卜素反射指数1（Carotenoid Reflectance Index 1, CRI1）是一种用于评估植被中类胡萝卜素含量的遥感指标。CRI1 对叶片中的类胡萝卜素非常敏感，高的 CRI1 值意味着类胡萝卜素含量相对于叶绿素含量较多。\r\nCRI1 的值范围大约在0到15+之间，对于一般绿色植被区，CRI1 的典型范围是1到12。这意味着，在健康的绿色植被中，CRI1 的值通常不会超过12；而当植被受到某些形式的压力时，如干旱、病害或其他不利条件，可能会导致类胡萝卜素相对增加，从而使 CRI1 的值升高。\r\n低 CRI1 值：表示类胡萝卜素含量较低，可能意味着植物处于良好的生长状态，或者叶绿素含量较高，掩盖了类胡萝卜素的影响。\r\n高 CRI1 值：表明类胡萝卜素含量较高，可能是由于植物正在经历某种形式的压力，或者是秋季落叶前的颜色变化，此时叶绿素开始分解，类胡萝卜素的比例上升。";
        }
    }

}
