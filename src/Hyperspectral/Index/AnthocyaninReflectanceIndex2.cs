/*
 * Computes ARI2, which scales the ARI1 reciprocal difference at 550 nm and 700 nm by the
 * reflectance at 800 nm, and reports the three bands and the bilingual descriptions through the
 * Index overrides. The band list is declared before Calculate here, but its order R550, R700, R800
 * still matches the argument order.
 */
using System;
using System.Collections.Generic;

namespace Hyperspectral.Index
{
    /// <summary>
    /// 花青素反射指数
    /// </summary>
    public class AnthocyaninReflectanceIndex2 : Index
    {
        public override List<IndexParam> GetIndexParams()
        {
            // Value is the wavelength in nanometres for each Name, and a fresh list is returned on
            // every call.
            return new List<IndexParam>
            {
                new IndexParam{ Name = "R550" , Value = 550 , DescriptionZH = "550nm附近波长",DescriptionEN = "Reflectance at 550nm" }
                , new IndexParam{ Name = "R700" , Value = 700 , DescriptionZH = "700nm附近波长",DescriptionEN = "Reflectance at 700nm" }
                , new IndexParam{ Name = "R800" , Value = 800 , DescriptionZH = "800nm附近波长",DescriptionEN = "Reflectance at 800nm" }
          };
        }

        public float Calculate(float r550, float r700, float r800)
        {
            // Multiplies 1/r550 - 1/r700 by r800. For example, r550 = 0.1, r700 = 0.2 and r800 =
            // 0.5 give (10 - 5)*0.5 = 2.5. When r800 is positive, only the bracket decides the
            // sign. If r800 = 0, the result is 0, unless a zero reflectance has made the bracket
            // infinite; then the float product is NaN.
            return (1.0f / r550 - 1.0f / r700) * r800;
        }
        public override string DescriptionEN()
        {
            return "Anthocyanin Reflectance Index 2 (ARI2) is a remote sensing vegetation index specially used to evaluate anthocyanin content in plant leaves. Anthocyanins are water-soluble pigments in plant cell vacuoles, which not only give plants color, such as red, purple and blue, but also play an important role in plant growth and development, stress resistance and pollinator attraction. ARI2 is very sensitive to anthocyanins in leaves, and a higher ARI2 value indicates the growth or death of vegetation canopy. ARI2 is an improvement of ARI1 and is more effective when anthocyanin concentrations are high. The range of the value is 0~0.2+, and the range of the general green vegetation area is 0.001~0.1\r\n Low ARI2 value: indicates that the anthocyanin content is low, which may mean that the plant is in a good state of growth, or the chlorophyll content is high, which covers the effect of anthocyanin. \r\nHigh ARI2 value: indicates a high anthocyanin content, which may be due to the plant undergoing some form of stress or color change before fall leaves, when the chlorophyll begins to break down and the ratio of anthocyanins rises. In addition, the anthocyanin content in new leaves is often higher, so the photosynthetic rate in new leaves is low.";
        }

        public override string DescriptionZH()
        {
            return "花青素反射指数2（Anthocyanin Reflectance Index 2, ARI2）是一种专门用于评估植物叶片中花青素含量的遥感植被指数。花青素是植物细胞液泡中的一种水溶性色素，它不仅赋予植物色彩，如红色、紫色和蓝色，还在植物的生长发育、抗逆性和吸引传粉者等方面发挥重要作用。ARI2对叶片中的花青素非常敏感，ARI2值越大表明植被冠层增长或者死亡。ARI2 是ARI1的改进，当花青素浓度高时更加有效。值的范围是0~0.2+，一般绿色植被区的范围是0.001~0.1\r\n低 ARI2 值：表示花青素含量较低，可能意味着植物处于良好的生长状态，或者叶绿素含量较高，掩盖了花青素的影响。\r\n高 ARI2 值：表明花青素含量较高，可能是由于植物正在经历某种形式的压力，或者是秋季落叶前的颜色变化，此时叶绿素开始分解，花青素的比例上升。此外，新叶中花青素含量也往往较高，因此新叶中光合速率偏低。";
        }
    }

}
