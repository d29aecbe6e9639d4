namespace Cameras
{
    /// <summary>
    /// 采集数据，Bands 行 × Samples 列
    /// </summary>
    public class GrabData
    {
        /// <summary>
        /// 空间维数（每行像素数）
        /// </summary>
        public int Samples { get; set; }
        /// <summary>
        /// 波段数（行数）
        /// </summary>
        public int Bands { get; set; }
        /// <summary>
        /// 采集时间，单位毫秒
        /// </summary>
        public long Milliseconds { get; set; }
        /// <summary>
        /// 像素格式
        /// </summary>
        public EnumPixelFormat PixelFormat { get; set; }
        /// <summary>
        /// 图像数据
        /// </summary>
        public byte[] Values { get; set; }
        /// <summary>
        /// 帧号
        /// </summary>
        public ulong FrameId { get; set; }
    }
}
