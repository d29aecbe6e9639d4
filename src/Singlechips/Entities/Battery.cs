/*
 * Plain holder for a battery reading: a state, a level and two learning-completion flags, returned
 * by Singlechip.ReadBattery.
 */
using Singlechips.Enums;

namespace Singlechips.Entities
{
    public class Battery
    {
        public EnumBatteryState State { get; set; }

        public float ElectricityLevel { get; set; }

        public bool ChargingLearningCompletion { get; set; }

        public bool DischargeLearningCompletion { get; set; }
    }
}
