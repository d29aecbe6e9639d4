/*
 * Converts reflectance spectra to colour. A CIE table embedded in the assembly is parsed once, on
 * first use, into columns keyed by header. Weights picks the illuminant column and the observer's
 * three matching functions, and Spectrum2XYZ sums the weighted spectrum. XYZ2LAB normalises
 * against the XYZ of a 100 % white under the same light, and Lab2RGB goes back through D65 2° XYZ
 * to gamma-corrected sRGB bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Hyperspectral.Tools
{
    /// <summary>
    /// 色度计算：光谱（360~780nm，步长10nm，共43个波段）-> XYZ -> Lab -> sRGB
    /// 色匹配函数与光源相对光谱功率分布取自嵌入的CIE表 cie-360-780-10nm.csv
    /// </summary>
    public static class ColorFormula
    {
        /// <summary>
        /// CIE表：列名 -> 43个值
        /// </summary>
        private static readonly Lazy<Dictionary<string, double[]>> Table = new Lazy<Dictionary<string, double[]>>(() =>
        {
            using var stream = typeof(ColorFormula).Assembly.GetManifestResourceStream("cie-360-780-10nm.csv");
            using var reader = new StreamReader(stream);
            var rows = reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim().Split(',')).ToArray();
            // The first row gives the column names; every later row adds one value to each column,
            // parsed in invariant culture.
            return Enumerable.Range(0, rows[0].Length).ToDictionary(c => rows[0][c], c => rows.Skip(1).Select(r => double.Parse(r[c], CultureInfo.InvariantCulture)).ToArray());
        });

        /// <summary>
        /// 光源的光谱功率分布与视场角的色匹配函数
        /// </summary>
        private static (double[] S, double[] x, double[] y, double[] z) Weights(LightSource ls, Angle angle)
        {
            if (!Table.Value.TryGetValue(ls.ToString(), out var s))
            {
                throw new NotSupportedException($"No CIE spectral power distribution for light source {ls}");
            }
            // The numeric value of the Angle enum is appended to the column names, so an angle
            // valued 10 reads x10, y10 and z10; a missing observer column throws
            // KeyNotFoundException.
            var a = (int)angle;
            return (s, Table.Value["x" + a], Table.Value["y" + a], Table.Value["z" + a]);
        }

        /// <summary>
        /// 反射率光谱（百分比，43个波段）转XYZ，完全漫反射体 Y = 100
        /// </summary>
        public static (double X, double Y, double Z) Spectrum2XYZ(float[] spectrum, LightSource ls, Angle angle)
        {
            var (s, x, y, z) = Weights(ls, angle);
            double X = 0, Y = 0, Z = 0, k = 0;
            for (int i = 0; i < s.Length; i++)
            {
                X += s[i] * spectrum[i] * x[i];
                Y += s[i] * spectrum[i] * y[i];
                Z += s[i] * spectrum[i] * z[i];
                // k sums only illuminant times y, so a spectrum of 100 in every band gives Y =
                // 100; the loop runs over the table length and needs a spectrum at least that
                // long.
                k += s[i] * y[i];
            }
            return (X / k, Y / k, Z / k);
        }

        /// <summary>
        /// XYZ转CIE 1976 Lab，参考白为该光源与视场角下的完全漫反射体
        /// </summary>
        public static (double L, double a, double b) XYZ2LAB(double X, double Y, double Z, LightSource ls, Angle angle)
        {
            var (Xn, Yn, Zn) = Spectrum2XYZ(Enumerable.Repeat(100f, 43).ToArray(), ls, angle);
            // 216/24389 is (6/29)³ ≈ 0.008856 and 24389/27 ≈ 903.3, so very dark ratios use the
            // linear segment instead of a cube root.
            static double F(double t) => t > 216.0 / 24389 ? Math.Cbrt(t) : (24389.0 / 27 * t + 16) / 116;
            double fx = F(X / Xn), fy = F(Y / Yn), fz = F(Z / Zn);
            return (116 * fy - 16, 500 * (fx - fy), 200 * (fy - fz));
        }

        /// <summary>
        /// Lab（参考白D65 2°）转sRGB（IEC 61966-2-1）
        /// </summary>
        public static (byte R, byte G, byte B) Lab2RGB(double L, double a, double b)
        {
            // This white uses reflectance 1, not 100, so Y = 1 and XYZ are on the 0..1 scale that
            // the sRGB matrix and gamma expect; L = 100 with a = b = 0 comes out at about (255,
            // 255, 255).
            var (Xn, Yn, Zn) = Spectrum2XYZ(Enumerable.Repeat(1f, 43).ToArray(), LightSource.D65, Angle.TwoDegree);
            static double Finv(double t) => t > 6.0 / 29 ? t * t * t : 3 * (6.0 / 29) * (6.0 / 29) * (t - 4.0 / 29);
            double fy = (L + 16) / 116;
            double X = Xn * Finv(fy + a / 500), Y = Yn * Finv(fy), Z = Zn * Finv(fy - b / 200);
            static byte Gamma(double v)
            {
                v = v <= 0.0031308 ? 12.92 * v : 1.055 * Math.Pow(v, 1 / 2.4) - 0.055;
                return (byte)Math.Round(Math.Clamp(v, 0, 1) * 255);
            }
            return (Gamma(3.2406 * X - 1.5372 * Y - 0.4986 * Z),
                    Gamma(-0.9689 * X + 1.8758 * Y + 0.0415 * Z),
                    Gamma(0.0557 * X - 0.2040 * Y + 1.0570 * Z));
        }
    }
}
