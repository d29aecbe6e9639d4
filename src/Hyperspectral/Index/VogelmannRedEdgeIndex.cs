/*
 * Defines three red-edge vegetation indices as Index subclasses. GetIndexParams lists the
 * wavelengths each index needs, with Value in nanometres. Calculate turns reflectances at those
 * wavelengths into the index value, and DescriptionEN/DescriptionZH return fixed explanatory text.
 * VOG1 is a plain ratio, while VOG2 and VOG3 divide a difference by a sum and differ only in using
 * 726 or 720 nm in the denominator.
 */
using MathNet.Numerics.LinearRegression;
using System.Collections.Generic;

namespace Hyperspectral.Index
{
    /// <summary>
    /// Vogelmann红边指数1
    /// </summary>
    public class VogelmannRedEdgeIndex1 : Index
    {
        /// <summary>
        /// A new list is built on every call, so a caller may change the returned list without
        /// affecting later calls.
        /// </summary>
        public override List<IndexParam> GetIndexParams()
        {
            return new List<IndexParam>()
            {
                new IndexParam()
                {
                    Name = "R720",
                    Value = 720f,
                    DescriptionZH = "720nm附近波长",
                    DescriptionEN = "Reflectance at 720nm"
                },
                new IndexParam()
                {
                    Name = "R740",
                    Value = 740f,
                    DescriptionZH = "740nm附近波长",
                    DescriptionEN = "Reflectance at 740nm"
                }
            };
        }

        /// <summary>
        /// The arguments come in reverse order from the parameter list (740 first, then 720), so
        /// reflectances must be matched by name, not by list position. For example r740 = 0.5 and
        /// r720 = 0.25 give 2. Float division by zero gives infinity or NaN instead of throwing.
        /// </summary>
        public float Calculate(float r740, float r720)
        {
            return r740 / r720;
        }

        public override string DescriptionEN()
        {
            // The text contains a CRLF, so it is shown on two lines wherever the break is kept.
            return "The Vogelmann Red Edge Index 1 (VOG1) is a planting cover index specifically designed for red-edged areas to more accurately monitor the growth and health of vegetation. VOG1 index is very sensitive to the synthesis of chlorophyll concentration, leaf canopy and water content. It can be applied to the study of plant phenological change, precision agriculture and vegetation productivity modeling. The range of \r\n value is 0~20, and the range of general green vegetation area is 4~8.";
        }

        public override string DescriptionZH()
        {
            return "Vogelmann 红边指数1（Vogelmann Red Edge Index 1, VOG1）是专门针对红边区域设计的一种植被指数，用于更精确地监测植被的生长状况和健康状态。VOG1指数对叶绿素浓度、叶冠层和水分含量的综合非常敏感。它可应用于植物物候变化研究、精细农业和植被生产力建模。\r\n值的范围是0~20，一般绿色植被区的范围是4~8。";
        }
    }

    public class VogelmannRedEdgeIndex2 : Index
    {
        /// <summary>
        /// The four wavelengths are listed in the same order as the arguments of Calculate.
        /// </summary>
        public override List<IndexParam> GetIndexParams()
        {
            return new List<IndexParam>()
            {
                new IndexParam()
                {
                    Name = "R715",
                    Value = 715f,
                    DescriptionZH = "715nm附近波长",
                    DescriptionEN = "Reflectance at 715nm"
                },
                new IndexParam()
                {
                    Name = "R726",
                    Value = 726f,
                    DescriptionZH = "726nm附近波长",
                    DescriptionEN = "Reflectance at 726nm"
                },new IndexParam()
                {
                    Name = "R734",
                    Value = 734f,
                    DescriptionZH = "734nm附近波长",
                    DescriptionEN = "Reflectance at 734nm"
                },new IndexParam()
                {
                    Name = "R747",
                    Value = 747f,
                    DescriptionZH = "747nm附近波长",
                    DescriptionEN = "Reflectance at 747nm"
                }
            };
        }

        /// <summary>
        /// For example r715 = 0.2, r726 = 0.3, r734 = 0.5 and r747 = 0.4 give (0.5 - 0.4) / (0.2 +
        /// 0.3) = 0.2. The result is negative whenever r747 is greater than r734.
        /// </summary>
        public float Calculate(float r715, float r726, float r734, float r747)
        {
            return (r734 - r747) / (r715 + r726);
        }

        public override string DescriptionEN()
        {
            // The text is the VOG1 wording with only the index name changed.
            return "The Vogelmann Red Edge Index 2 (VOG2) is a planting cover index specifically designed for red-edged areas to more accurately monitor the growth and health of vegetation. VOG2 index is very sensitive to the synthesis of chlorophyll concentration, leaf canopy and water content. It can be applied to the study of plant phenological change, precision agriculture and vegetation productivity modeling. The range of \r\n value is 0~20, and the range of general green vegetation area is 4~8.";
        }

        public override string DescriptionZH()
        {
            return "Vogelmann 红边指数2（Vogelmann Red Edge Index 2, VOG2）是专门针对红边区域设计的一种植被指数，用于更精确地监测植被的生长状况和健康状态。VOG2指数对叶绿素浓度、叶冠层和水分含量的综合非常敏感。它可应用于植物物候变化研究、精细农业和植被生产力建模。\r\n值的范围是0~20，一般绿色植被区的范围是4~8。";
        }
    }

    public class VogelmannRedEdgeIndex3 : Index
    {
        /// <summary>
        /// The list matches VOG2 except that 720 nm replaces 726 nm, and the order again follows
        /// Calculate.
        /// </summary>
        public override List<IndexParam> GetIndexParams()
        {
            return new List<IndexParam>()
            {
                new IndexParam()
                {
                    Name = "R715",
                    Value = 715f,
                    DescriptionZH = "715nm附近波长",
                    DescriptionEN = "Reflectance at 715nm"
                },
                new IndexParam()
                {
                    Name = "R720",
                    Value = 720f,
                    DescriptionZH = "720nm附近波长",
                    DescriptionEN = "Reflectance at 720nm"
                },new IndexParam()
                {
                    Name = "R734",
                    Value = 734f,
                    DescriptionZH = "734nm附近波长",
                    DescriptionEN = "Reflectance at 734nm"
                },new IndexParam()
                {
                    Name = "R747",
                    Value = 747f,
                    DescriptionZH = "747nm附近波长",
                    DescriptionEN = "Reflectance at 747nm"
                }
            };
        }

        /// <summary>
        /// The formula is the same as VOG2 with r720 in the denominator. For example r715 = 0.2,
        /// r720 = 0.3, r734 = 0.5 and r747 = 0.4 give 0.2.
        /// </summary>
        public float Calculate(float r715, float r720, float r734, float r747)
        {
            return (r734 - r747) / (r715 + r720);
        }

        public override string DescriptionEN()
        {
            // The text repeats the shared VOG wording under the VOG3 name.
            return "The Vogelmann Red Edge Index 3 (VOG3) is a planting cover index specifically designed for red-edged areas to more accurately monitor the growth and health of vegetation. VOG3 index is very sensitive to the synthesis of chlorophyll concentration, leaf canopy and water content. It can be applied to the study of plant phenological change, precision agriculture and vegetation productivity modeling. The range of \r\n value is 0~20, and the range of general green vegetation area is 4~8.";
        }

        public override string DescriptionZH()
        {
            return "Vogelmann 红边指数3（Vogelmann Red Edge Index 3, VOG3）是专门针对红边区域设计的一种植被指数，用于更精确地监测植被的生长状况和健康状态。VOG3指数对叶绿素浓度、叶冠层和水分含量的综合非常敏感。它可应用于植物物候变化研究、精细农业和植被生产力建模。\r\n值的范围是0~20，一般绿色植被区的范围是4~8。";
        }
    }
}
