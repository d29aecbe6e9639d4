/*
 * Builds wavelength arrays for a camera. GetWaveLength evaluates PredictFloat with the
 * coefficients at evenly spaced pixel positions, and WaveLengthROI keeps the parts selected by
 * enabled band zones. The GetFixedWavelengths overloads replace both arrays with the entries
 * nearest to target wavelengths and return indexes into waveLength as it was before the call.
 */
using Cameras.Parms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.Tools
{
    public class WavelengthHandler
    {
        /// <summary>根据波长系数获取原始数据对应的波长
        /// 
        /// </summary>
        /// <param name="band"></param>
        /// <param name="coefficients"></param>
        /// <param name="max_count"></param>
        /// <returns></returns>
        /// lam = k1 + k2 * n + k3 * n^2 + k4 * n^3 + k5 * n^4
        public static float[] GetWaveLength(int band, float[] coefficients, int max_count)
        {
            float[] lam = new float[max_count];
            float[] n = new float[max_count];
            for (int i = 0; i < max_count; i++)
            {
                // Positions step by band / max_count, so they cover 0 up to just below band; band
                // 512 with max_count 1024 gives n[3] = 1.5.
                n[i] = (float)band * i / max_count;
            }
            for (int i = 0; i < n.Length; i++)
            {
                lam[i] = (float)Math.Round(Hyperspectral.Tools.PolynomialFitter.PredictFloat(coefficients, n[i]), 2);
            }
            return lam;
        }

        /// <summary>根据ROI参数获取波长
        /// 
        /// </summary>
        /// <param name="waveLength">原始波长数据</param>
        /// <param name="zones">ROI数据</param>
        /// <returns></returns>
        public static float[] WaveLengthROI(float[] waveLength, List<BandZone> zones)
        {
            if (waveLength == null || waveLength.Length == 0)
            {
                throw new ArgumentNullException(nameof(waveLength));
            }
            if (zones == null)
            {
                throw new ArgumentNullException(nameof(zones));
            }
            // Disabled zones and zones of size 0 or less are dropped; the filter builds a new
            // list, so the caller's list is unchanged.
            zones = zones.Where(i => i.Enable && i.Size.Value > 0).ToList();
            if (zones.Count > 0)
            {
                List<float> subWaveLength = new List<float>();
                foreach (var zone in zones)
                {

                    // Skip and Take clamp to the array, so a zone running past the end yields only
                    // the bands that exist. On ten distinct values, zones at offset 2 size 3 and
                    // offset 3 size 4 give indexes 2–4 then 3–6, and Distinct leaves 2–6.
                    subWaveLength.AddRange(waveLength.Skip(zone.Offset.Value).Take(zone.Size.Value));
                }
                return subWaveLength.Distinct().ToArray();
            }
            else
            {
                // With no usable zone, the input array itself is returned, not a copy.
                return waveLength;
            }
        }

        /// <summary>通过指定波长数据获取实际的波长数据
        /// 
        /// </summary>
        /// <param name="waveLengthAll">原始波长数据</param>
        /// <param name="waveLength">采样波长数据</param>
        /// <param name="fixedWavelength">指定波长数据</param>
        /// <returns></returns>
        public static int[] GetFixedWavelengths(ref float[] waveLengthAll, ref float[] waveLength, float[] fixedWavelength)
        {
            float[] fixWaveLength = new float[fixedWavelength.Length];
            int[] indexes = new int[fixedWavelength.Length];

            for (int i = 0; i < fixedWavelength.Length; i++)
            {
                // OrderBy is stable, so on a tie the lower index wins; target 405 among 400 and
                // 410 picks 400 at index 0.
                var nearest = waveLength.Select((x, index) => new { Value = x, Index = index })
                    .OrderBy(x => Math.Abs(x.Value - fixedWavelength[i])).FirstOrDefault();
                fixWaveLength[i] = nearest.Value;
                indexes[i] = nearest.Index;
            }

            // Both ref arrays become separate copies of the chosen values, in the order of
            // fixedWavelength.
            waveLength = fixWaveLength.ToArray();
            waveLengthAll = fixWaveLength.ToArray();
            return indexes;
        }

        /// <summary>获取固定间隔的波长
        /// 
        /// </summary>
        /// <param name="waveLengthAll">原始波长数据</param>
        /// <param name="waveLength">采样波长数据</param>
        /// <param name="count">指定数量</param>
        /// <param name="inc">波长间隔</param>
        /// <param name="start">起始波长（钙钛矿为400，滤光片为420）</param>
        /// <returns></returns>
        public static int[] GetFixedWavelengths(ref float[] waveLengthAll, ref float[] waveLength, int count, Single inc, Single start = 400)
        {
            //范围之内，找到最近的波长
            float[] fixWaveLength = new float[count];
            int[] indexes = new int[count];

            int position = 0;
            // Targets are bin centres start + inc/2, start + 3·inc/2 and so on; start 400, inc 10,
            // count 3 gives 405, 415 and 425, stopping before 435 since it is not below 430.
            for (float wl = start + inc / 2; wl < start + count * inc; wl += inc)
            {
                var nearest = waveLength.Select((value, index) => new { Value = value, Index = index })
                    .OrderBy(n => Math.Abs(n.Value - wl)).FirstOrDefault();
                fixWaveLength[position] = nearest.Value;
                indexes[position] = nearest.Index;
                position++;
            }

            waveLength = fixWaveLength.ToArray();
            waveLengthAll = fixWaveLength.ToArray();
            return indexes;
        }
    }
}
