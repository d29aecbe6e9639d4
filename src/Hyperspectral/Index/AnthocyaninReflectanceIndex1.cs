/*
 * Computes ARI1 as the reciprocal reflectance at 550 nm minus the reciprocal at 700 nm. It lists
 * those two bands as parameters in the same order as the Calculate arguments and returns fixed
 * English and Chinese descriptions.
 */
using System;
using System.Collections.Generic;

namespace Hyperspectral.Index
{
    /// <summary>
    /// 花青素反射指数
    /// </summary>
    public class AnthocyaninReflectanceIndex1 : Index
    {
        public float Calculate(float r550,float r700)
        {
            // The result is positive when r550 is below r700 and negative when it is above. For
            // example, r550 = 0.1 and r700 = 0.2 give 10 - 5 = 5. A zero reflectance makes the
            // float division yield infinity, or NaN when both inputs are zero, rather than an
            // exception.
            return 1.0f/r550 - 1.0f/r700;
        }

        public override List<IndexParam> GetIndexParams()
        {
            // Value holds the band wavelength in nanometres named by each entry. A new list is
            // built on every call, so changing a returned list does not affect later calls.
            return new List<IndexParam>
            {
                new IndexParam{ Name = "R550" , Value = 550 , DescriptionZH = "550nm附近波长",DescriptionEN = "Reflectance at 550nm" }
                , new IndexParam{ Name = "R700" , Value = 700 , DescriptionZH = "700nm附近波长",DescriptionEN = "Reflectance at 700nm" }
           };
        }

        public override string DescriptionEN()
        {
            return "Anthocyanin Reflectance Index 1 (ARI1) is a remote sensing vegetation index specially used to evaluate anthocyanin content in plant leaves. Anthocyanins are water-soluble pigments in plant cell vacuoles, which not only give plants color, such as red, purple and blue, but also play an important role in plant growth and development, stress resistance and pollinator attraction. The range of the value is 0~0.2+, and the range of the general green vegetation area is 0.001~0.1\r\n Low ARI1 value: indicates that the anthocyanin content is low, which may mean that the plant is in a good state of growth, or the chlorophyll content is high, which covers the effect of anthocyanin.\r\n High ARI1 value: indicates a high anthocyanin content, possibly due to the plant undergoing some form of stress or color change before fall leaves, when the chlorophyll begins to break down and the ratio of anthocyanins rises. In addition, the anthocyanin content in new leaves is often higher, so the photosynthetic rate in new leaves is low";
        }

        public override string DescriptionZH()
        {
            return "花青素反射指数1（Anthocyanin Reflectance Index 1, ARI1）是一种专门用于评估植物叶片中花青素含量的遥感植被指数。花青素是植物细胞液泡中的一种水溶性色素，它不仅赋予植物色彩，如红色、紫色和蓝色，还在植物的生长发育、抗逆性和吸引传粉者等方面发挥重要作用。值的范围是0~0.2+，一般绿色植被区的范围是0.001~0.1\r\n低 ARI1 值：表示花青素含量较低，可能意味着植物处于良好的生长状态，或者叶绿素含量较高，掩盖了花青素的影响。\r\n高 ARI1 值：表明花青素含量较高，可能是由于植物正在经历某种形式的压力，或者是秋季落叶前的颜色变化，此时叶绿素开始分解，花青素的比例上升。此外，新叶中花青素含量也往往较高，因此新叶中光合速率偏低";
        }
    }

}
