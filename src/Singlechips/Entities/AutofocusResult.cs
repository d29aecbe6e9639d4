/*
 * Reply to autofocus: a success flag, a laser distance and a lens position. SendLaserAutofocus
 * reads only the flag.
 */
namespace Singlechips.Entities
{
    public class AutofocusResult
    {
        public bool Result { get; set; }

        public float LaserRangingDistance { get; set; }

        public short LensPosition { get; set; }
    }
}
