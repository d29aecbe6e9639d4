/*
 * Defines the water band index as an Index subclass. It lists the 900 nm and 970 nm wavelengths it
 * needs, computes their reflectance ratio, and returns fixed bilingual descriptions.
 */
using System.Collections.Generic;

namespace Hyperspectral.Index
{
    /// <summary>
    /// 水波段指数
    /// </summary>
    public class WaterBandIndex : Index
    {
        /// <summary>
        /// The list order matches the argument order of Calculate, and a new list is returned on
        /// each call.
        /// </summary>
        public override List<IndexParam> GetIndexParams()
        {
            return new List<IndexParam>()
            {
                new IndexParam()
                {
                    Name = "R900",
                    Value = 900f,
                    DescriptionZH = "900nm附近波长",
                    DescriptionEN = "Reflectance at 900nm"
                },
                new IndexParam()
                {
                    Name = "R970",
                    Value = 970f,
                    DescriptionZH = "970nm附近波长",
                    DescriptionEN = "Reflectance at 970nm"
                }
            };
        }

        /// <summary>
        /// For example r900 = 0.45 and r970 = 0.5 give 0.9. A zero r970 gives infinity or NaN
        /// instead of an exception.
        /// </summary>
        public float Calculate(float r900, float r970)
        {
            return r900 / r970;
        }

        public override string DescriptionEN()
        {
            // The embedded CRLF puts the typical-range sentence on its own line.
            return "Water Band Index (WBI) is a remote sensing technique used to identify and monitor surface water bodies, which utilizes the spectral characteristics of water bodies in a specific wavelength range. WBI is very sensitive to the change of canopy water state, and with the increase of vegetation canopy water, the absorption intensity near 970nm is enhanced compared with that at 900nm. Applications include canopy stress analysis, productivity prediction and modeling, fire threat condition analysis, crop management, and ecosystem physiology studies.\r\n The range of general green vegetation area is 0.8~1.2.";
        }

        public override string DescriptionZH()
        {
            return "水波段指数（Water Band Index, WBI）是用于识别和监测地表水体的一种遥感技术手段，它利用了水体在特定波长范围内的光谱特性。WBI对冠层水分状态的变化非常敏感，随着植被冠层水分的增加，970nm附近吸收强度相比900nm处有所增强。应用包括冠层胁迫性分析，生产力预测与建模，着火威胁条件分析，农作物管理，以及生态系统生理机能研究。\r\n一般绿色植被区的范围是0.8~1.2。";
        }
    }
}
