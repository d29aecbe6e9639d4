/*
 * Shrinks a grabbed frame to chosen band rows in place; the range overload expands to an index
 * array, and both end by replacing Values and Bands.
 */
using System;
using System.Linq;

namespace Cameras.Tools
{
    /// <summary>
    /// 采集数据处理
    /// </summary>
    public static class GrabDataHandler
    {
        /// <summary>
        /// 只保留指定序号的波段（行）
        /// </summary>
        /// <param name="grabData"></param>
        /// <param name="bandIndexes">波段序号</param>
        public static void KeepBands(this GrabData grabData, int[] bandIndexes)
        {
            // Row length in bytes comes from the buffer, so any pixel size works; rows land in the
            // order given, a repeated index is copied twice, and an index outside 0..Bands-1 makes
            // BlockCopy throw before Values is replaced.
            int rowLength = grabData.Values.Length / grabData.Bands;
            byte[] values = new byte[rowLength * bandIndexes.Length];
            for (int i = 0; i < bandIndexes.Length; i++)
                Buffer.BlockCopy(grabData.Values, bandIndexes[i] * rowLength, values, i * rowLength, rowLength);
            grabData.Values = values;
            grabData.Bands = bandIndexes.Length;
        }
        /// <summary>
        /// 只保留从起始波段开始的指定数量的波段（行）
        /// </summary>
        /// <param name="grabData"></param>
        /// <param name="start">起始波段</param>
        /// <param name="number">波段数量</param>
        public static void KeepBands(this GrabData grabData, int start, int number)
        {
            KeepBands(grabData, Enumerable.Range(start, number).ToArray());
        }
    }
}
