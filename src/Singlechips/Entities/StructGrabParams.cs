/*
 * Holds four acquisition settings as a plain value type with public fields and no marshalling
 * attributes.
 */
using System;

namespace Singlechips.Entities
{
    public struct StructGrabParams
    {
        public float AcquisitionFrameRate;
        public Int32 SpatialPixel;
        public byte SpatialBinning;
        public float OutSideDistance;
    }
}
