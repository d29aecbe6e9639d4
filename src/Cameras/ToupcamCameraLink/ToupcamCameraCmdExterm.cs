/*
 * Wraps a serial camera command object and turns the generic camera settings used elsewhere (band
 * ROI, exposure, frame rate, gain, trigger, shutter, user sets) into calls on it. Init must
 * succeed before any other call, because the other methods use cameraCmd without a null check.
 * Init opens the port at 115200 baud and caches the camera's part number in _pn. Several methods
 * branch on that string: one part number uses multi-ROI calls and percent-scaled exposure gain,
 * and every other camera uses a single ROI and conversion gain. When the camera info reports a
 * positive band count, band ROIs are shifted into that band window when read and shifted back when
 * written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cameras.Tools;

namespace Cameras.ToupcamCameraLink
{
    public class ToupcamCameraCmdExterm
    {
        /// <summary>
        /// May be null. Every band-window check goes through ?., so a null info skips all band
        /// adjustments.
        /// </summary>
        private ICameraInfo _inf;
        /// <summary>
        /// Null until Init succeeds and null again after Dispose.
        /// </summary>
        private ToupcamCameraCmd cameraCmd;
        internal int _heightMin => 32;
        /// <summary>
        /// Row granularity for ROI offsets and heights: 16 for the special part number and 1
        /// otherwise, so the alignment steps in SetBandROI do nothing on other cameras.
        /// </summary>
        internal int _heightInc => _pn == "IUC1700KMACL" ? 16 : 1;// 高度增量
        /// <summary>
        /// Filled by Init. While empty, every part-number branch takes the general single-ROI path.
        /// </summary>
        internal string _pn = string.Empty;
        /// <summary>
        /// The selection is held only here. Nothing is sent to the camera until SetUsetSetSave or
        /// GetUsetSetLoad runs.
        /// </summary>
        private EnumUserSet userSet = EnumUserSet.UserSet1;

        public ToupcamCameraCmdExterm(ICameraInfo inf)
        {
            _inf = inf;
        }

        internal bool Init(int portNum)
        {
            // Releases any earlier connection so a repeated Init does not leave the previous
            // command object open.
            Dispose();

            // A null result means the port could not be opened. Init then returns false and
            // cameraCmd stays null.
            cameraCmd = ToupcamCameraCmd.Init(portNum, 115200);
            if (cameraCmd == null)
                return false;

            cameraCmd.GetPN(out _pn);
            return true;
        }

        internal void Dispose()
        {
            // The field is cleared before disposing, so it never points at a disposed object and a
            // second Dispose does nothing.
            var temp = cameraCmd;
            cameraCmd = null;
            temp?.Dispose();
        }

        internal bool GetSN(out string sn)
        {
            return cameraCmd.GetSN(out sn);
        }

        internal bool GetModel(out string model)
        {
            return cameraCmd.GetModel(out model);
        }

        internal bool GetPN(out string pn)
        {
            return cameraCmd.GetPN(out pn);
        }

        internal bool GetSize(out int widthMax, out int heightMax)
        {
            // Reports success whatever the size query returns. The out values are whatever the
            // command object writes.
            cameraCmd.GetSize(out widthMax, out heightMax);
            return true;
        }

        internal bool GetRoiN(out uint[] yOffset, out uint[] height, out uint num)
        {
            // Uses fixed eight-slot arrays and always reports num as 8. Slots the camera leaves at
            // zero come back as zero heights, which GetBandROI treats as full sensor height.
            yOffset = new uint[8];
            height = new uint[8];
            num = 8;
            uint[] xOffset = new uint[8], width = new uint[8];

            cameraCmd.GetRoiN(xOffset, yOffset, width, height, out _, out _);

            return true;
        }

        internal bool SetRoiN(uint[] xOffsets, uint[] yOffsets, uint[] widths, uint[] heights)
        {
            // The counts come from the array lengths, so the four arrays must be the same length.
            // SetBandROI builds them together to keep that true.
            cameraCmd.SetRoiN(xOffsets, yOffsets, widths, heights, (uint)widths.Length, (uint)heights.Length);
            return true;
        }

        public bool IsVersionLessThanOrEqual(string currentVersion, string targetVersion = "V3.1.7")
        {
            // A missing version counts as old enough.
            if (string.IsNullOrEmpty(currentVersion))
            {
                return true;
            }
            // The leading V is stripped so that System.Version can parse the rest. For example,
            // "V3.1.6" becomes 3.1.6, which is <= 3.1.7, so the result is true.
            string currentVersionNumber = currentVersion.TrimStart('V', 'v');
            string targetVersionNumeric = targetVersion.TrimStart('V', 'v');
            if (System.Version.TryParse(currentVersionNumber, out var currentVersionObj) && System.Version.TryParse(targetVersionNumeric, out var targetVersionObj))
            {
                return currentVersionObj <= targetVersionObj;
            }
            // If either side fails to parse, the versions are compared character by character,
            // ignoring case. For example, "3.1.7b" against "3.1.7" sorts after it, so the result
            // is false.
            return string.Compare(currentVersionNumber, targetVersionNumeric, System.StringComparison.OrdinalIgnoreCase) <= 0;
        }

        internal bool GetPixelFormat(out EnumPixelFormat pixelFormat, out System.Collections.Generic.List<EnumPixelFormat> supportedFormats)
        {
            // The current bit depth is cast straight to the enum, the reverse of the cast in
            // SetPixelFormat. The supported list checks depths 8, 10, 12, 14 and 16 in order.
            pixelFormat = (EnumPixelFormat)cameraCmd.Bitdepth;
            supportedFormats = new System.Collections.Generic.List<EnumPixelFormat>();

            cameraCmd.GetModel(out var model);

            if (cameraCmd.IsSupportBitdepth(8)) supportedFormats.Add(EnumPixelFormat.Mono8);
            if (cameraCmd.IsSupportBitdepth(10)) supportedFormats.Add(EnumPixelFormat.Mono10);
            if (cameraCmd.IsSupportBitdepth(12)) supportedFormats.Add(EnumPixelFormat.Mono12);
            if (cameraCmd.IsSupportBitdepth(14)) supportedFormats.Add(EnumPixelFormat.Mono14);
            if (cameraCmd.IsSupportBitdepth(16)) supportedFormats.Add(EnumPixelFormat.Mono16);

            return true;
        }

        internal bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            try
            {
                // Any exception from the bit-depth setter is turned into a false result.
                cameraCmd.Bitdepth = (int)pixelFormat;
                return true;
            }
            catch { return false; }
        }

        internal bool SetExpoReadMode(int mode)
        {
            // On cameras without this feature the mode is ignored, but the method still returns
            // true.
            if (cameraCmd.IsSupportExpoReadMode)
            {
                cameraCmd.ExpoReadMode = mode;
            }
            return true;
        }

        /// <summary>
        /// 计算唯一Y偏移量的总高度
        /// </summary>
        internal int GetRealHeight(int[] yOffsets, int[] heights, int heightMax)
        {
            // Merges the partial-height ROIs as row intervals and sums the rows they cover. Null
            // arrays or arrays of different lengths throw ArgumentException.
            if (yOffsets == null || heights == null || yOffsets.Length != heights.Length) { throw new ArgumentException("参数不能为空，且长度必须一致。"); }
            // Entries whose height reaches heightMax are dropped as full-frame rows. The rest are
            // sorted by start row so that overlaps are next to each other.
            var ds = yOffsets.Select((y, i) => new { Start = y, End = y + heights[i], Height = heights[i] }).Where(x => x.Height < heightMax).OrderBy(x => x.Start).ToArray();

            // If the input is empty or every entry is full height, the whole sensor height is
            // returned.
            if (ds.Length == 0) return heightMax;
            int totalLen = 0, segStart = ds[0].Start, segEnd = ds[0].End;

            for (int i = 1; i < ds.Length; i++)
            {
                // Intervals that overlap or touch the current run extend it. A gap closes the run
                // and adds its length. For example, offsets {0,10,50} with heights {20,20,10} give
                // [0,30) and [50,60), for a total of 40.
                if (ds[i].Start <= segEnd)
                    segEnd = Math.Max(segEnd, ds[i].End);
                else
                {
                    totalLen += segEnd - segStart;
                    segStart = ds[i].Start;
                    segEnd = ds[i].End;
                }
            }
            // Adds the last open run, which the loop never closes.
            return totalLen + segEnd - segStart;
        }

        internal bool GetBandROI(out int[] yOffsets, out int[] heights, out int heightMax)
        {
            // heightMax starts as the sensor height and is replaced by the band count when a band
            // window applies.
            GetSize(out var widthMax, out heightMax);

            if (_pn == "IUC1700KMACL")
            {
                GetRoiN(out uint[] yOffset, out uint[] height, out uint num);

                yOffsets = new int[num];
                heights = new int[num];

                for (int i = 0; i < num; i++)
                {
                    // A zero height is read as an unused slot and reported as the full sensor
                    // height.
                    height[i] = height[i] == 0 ? (uint)heightMax : height[i];
                    if (_inf?.ToCameraWaveLengthByBandNumber(1) > 0)
                    {
                        // Converts sensor rows to rows inside the band window. An offset below the
                        // band start wraps as uint, turns negative when cast to int and is clamped
                        // to 0. For example, offset 100 with start 150 gives 0.
                        yOffset[i] -= (uint)_inf.ToCameraWaveLengthByBandStart(1);
                        yOffset[i] = (uint)Math.Max(0, (int)yOffset[i]);
                        // The height is capped at the band count, and that count is reported as
                        // the maximum height.
                        height[i] = Math.Min(height[i], (uint)_inf.ToCameraWaveLengthByBandNumber(1));
                        heightMax = _inf.ToCameraWaveLengthByBandNumber(1);
                    }
                    yOffsets[i] = (int)yOffset[i];
                    heights[i] = (int)height[i];
                }
            }
            else
            {
                // Only the row offset and height of the single ROI are used.
                cameraCmd.GetRoi(out int x, out int y, out int _, out int height);
                yOffsets = new int[1];
                heights = new int[1];
                if (_inf?.ToCameraWaveLengthByBandNumber(1) > 0)
                {
                    y -= _inf.ToCameraWaveLengthByBandStart(1);
                    y = Math.Max(0, y);
                    height = Math.Min(height, _inf.ToCameraWaveLengthByBandNumber(1));
                    heightMax = _inf.ToCameraWaveLengthByBandNumber(1);
                }
                yOffsets[0] = y;
                heights[0] = height;
            }

            return true;
        }

        /// <summary>
        /// Changes the caller's arrays in place: band rows are converted back to sensor rows and
        /// aligned, and callers see the adjusted values.
        /// </summary>
        internal bool SetBandROI(int[] yOffsets, int[] heights)
        {
            GetSize(out var widthMax, out var heightMax);

            if (_pn == "IUC1700KMACL")
            {
                var xOffset = new List<uint>();
                var yOffset = new List<uint>();
                var widths = new List<uint>();
                var roiHeights = new List<uint>();

                for (int i = 0; i < heights.Length; i++)
                {
                    // A zero height means the full sensor height.
                    heights[i] = heights[i] == 0 ? heightMax : heights[i];
                    if (_inf?.ToCameraWaveLengthByBandNumber(1) > 0)
                    {
                        // Reverses GetBandROI by adding the band start back, so that callers work
                        // in band coordinates.
                        yOffsets[i] += _inf.ToCameraWaveLengthByBandStart(1);
                        heights[i] = Math.Min(heights[i], _inf.ToCameraWaveLengthByBandNumber(1));
                    }
                    // Rounds the offset down to a multiple of _heightInc. A height equal to
                    // heightMax is left as it is; other heights are rounded down. For example,
                    // with an increment of 16, offset 37 becomes 32 and height 45 becomes 32.
                    yOffsets[i] -= yOffsets[i] % _heightInc;
                    heights[i] -= heights[i] == heightMax ? 0 : heights[i] % _heightInc;

                    // Only partial-height ROIs are sent, always at full width from column 0. If
                    // every entry is full height, empty arrays are sent.
                    if (heights[i] < heightMax)
                    {
                        xOffset.Add(0); yOffset.Add((uint)yOffsets[i]); widths.Add((uint)widthMax); roiHeights.Add((uint)heights[i]);
                    }
                }
                SetRoiN(xOffset.ToArray(), yOffset.ToArray(), widths.ToArray(), roiHeights.ToArray());
            }
            else
            {
                heights[0] = heights[0] == 0 ? heightMax : heights[0];
                if (_inf?.ToCameraWaveLengthByBandNumber(1) > 0)
                {
                    yOffsets[0] += _inf.ToCameraWaveLengthByBandStart(1);
                    heights[0] = Math.Min(heights[0], _inf.ToCameraWaveLengthByBandNumber(1));
                }

                yOffsets[0] -= yOffsets[0] % _heightInc;
                heights[0] -= heights[0] == heightMax ? 0 : heights[0] % _heightInc;
                // Only the first array entry is used. The ROI spans the full width from column 0.
                cameraCmd.SetRoi(0, yOffsets[0], widthMax, heights[0]);
            }

            return true;
        }

        internal bool GetExposureTime(out uint exposureTimeMax, out uint exposureTimeMin, out uint exposureTime)
        {
            // The default exposure from the range query is discarded.
            cameraCmd.GetExpoTimeRange(out exposureTimeMin, out exposureTimeMax, out var _);
            exposureTime = cameraCmd.ExpoTime;
            return true;
        }

        internal bool SetExposureTime(uint exposureTime)
        {
            cameraCmd.ExpoTime = exposureTime;
            return true;
        }

        internal bool GetFrameRate(out float frameRateMax, out float frameRateMin, out float frameRate)
        {
            GetExposureTime(out var _, out var _, out var exposureTime);//当曝光400us时，1秒最大能取回2500次，帧率应该就是2500。

            frameRateMax = cameraCmd.MaxFrameRate;
            frameRateMin = 1;
            frameRate = cameraCmd.FrameRate;
            // The maximum rate is capped at one frame per exposure period in microseconds. For
            // example, exposure 400 gives 2500. With a camera maximum of 3000 and a current rate
            // of 2800, both are reported as 2500. An exposure of 0 gives an infinite quotient,
            // which leaves the camera maximum unchanged.
            frameRateMax = Math.Min(frameRateMax, (float)Math.Round(1000000f / exposureTime, 2));
            frameRate = Math.Min(frameRate, frameRateMax);
            // A camera value of -1 survives the Min above and is reported as the maximum rate.
            frameRate = frameRate == -1 ? frameRateMax : frameRate;

            return true;
        }

        internal bool SetFrameRate(float frameRate)
        {
            // The fraction is truncated, so 29.9 is sent as 29.
            cameraCmd.FrameRate = (int)frameRate;
            return true;
        }

        internal bool GetSampleBinning(out EnumBinning binning, out System.Collections.Generic.List<EnumBinning> supportedBinnings)
        {
            // Binning and direction are fixed. Their setters send nothing and succeed only for the
            // single supported value.
            binning =  EnumBinning.Binning1;
            supportedBinnings = new System.Collections.Generic.List<EnumBinning>() {EnumBinning.Binning1};
            return true;
        }

        internal bool SetSampleBinning(EnumBinning sampleBinning)
        {
            return sampleBinning == EnumBinning.Binning1;
        }

        internal bool GetBandBinning(out EnumBinning binning, out System.Collections.Generic.List<EnumBinning> supportedBinnings)
        {
            binning = EnumBinning.Binning1;
            supportedBinnings = new System.Collections.Generic.List<EnumBinning> {EnumBinning.Binning1};
            return true;
        }

        internal bool SetBandBinning(EnumBinning binning)
        {
            return binning == EnumBinning.Binning1;
        }

        internal bool GetTriggerMode(out EnumTriggerMode triggerMode, out System.Collections.Generic.List<EnumTriggerMode> supportedModes)
        {
            bool isTriggerEnabled = cameraCmd.TriggerEnabled;
            // Any enabled trigger is reported as Line1. SetTriggerMode enables the trigger for
            // every value except Off.
            triggerMode = isTriggerEnabled ? EnumTriggerMode.Line1 : EnumTriggerMode.Off;
            supportedModes = new System.Collections.Generic.List<EnumTriggerMode> { EnumTriggerMode.Off, EnumTriggerMode.Line1 };
            return true;
        }

        internal bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            cameraCmd.TriggerEnabled = triggerMode == EnumTriggerMode.Off ? false : true;
            return true;
        }

        internal bool GetTriggerActivation(out EnumTriggerActivation triggerActivation, out System.Collections.Generic.List<EnumTriggerActivation> supportedActivations)
        {
            triggerActivation = EnumTriggerActivation.RisingEdge;
            // Codes 0 to 3 map to the four activations. Any other code leaves the RisingEdge
            // default.
            switch (cameraCmd.InputActivation)
            {
                case 0: triggerActivation = EnumTriggerActivation.RisingEdge; break;
                case 1: triggerActivation = EnumTriggerActivation.FallingEdge; break;
                case 2: triggerActivation = EnumTriggerActivation.LevelHigh; break;
                case 3: triggerActivation = EnumTriggerActivation.LevelLow; break;
            }
            supportedActivations = new System.Collections.Generic.List<EnumTriggerActivation> { EnumTriggerActivation.RisingEdge, EnumTriggerActivation.FallingEdge, EnumTriggerActivation.LevelHigh, EnumTriggerActivation.LevelLow };
            return true;
        }

        internal bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            // An activation value not listed here sends nothing but still returns true.
            switch (triggerActivation)
            {
                case EnumTriggerActivation.RisingEdge: cameraCmd.InputActivation = 0; break;
                case EnumTriggerActivation.FallingEdge: cameraCmd.InputActivation = 1; break;
                case EnumTriggerActivation.LevelHigh: cameraCmd.InputActivation = 2; break;
                case EnumTriggerActivation.LevelLow: cameraCmd.InputActivation = 3; break;
            }
            return true;
        }

        internal bool GetGain(out int gainMax, out int gainMin, out int gain)
        {
            // This part number works in hundredths, so values are divided down with integer
            // division. For example, 250 is read as 2.
            if (_pn == "IUC1700KMACL")
            {
                cameraCmd.GetExpoGainRange(out uint gainMinPercent, out uint gainMaxPercent, out uint gainDefaultPercent);
                gainMin = (int)(gainMinPercent / 100);
                gainMax = (int)(gainMaxPercent / 100);
                gain = (int)(cameraCmd.ExpoGain / 100);
            }
            else
            {
                // Other cameras report a conversion-gain code. CG 1 becomes 1, CG 2 becomes 0, and
                // any other code becomes 2. SetGain writes the reverse mapping, so Set(2) writes
                // CG 0 and reads back as 2.
                cameraCmd.GetCGRange(out gainMin, out gainMax, out _);
                int conversionGain = cameraCmd.CG;
                switch (conversionGain)
                {
                    case 1: gain = 1; break;// HCG
                    case 2: gain = 0; break;// LCG
                    default: gain = 2; break;
                }
            }
            return true;
        }

        internal bool SetGain(int gain)
        {
            if (_pn == "IUC1700KMACL")
            {
                // Scales to the camera's hundredths, the reverse of the division in GetGain.
                cameraCmd.ExpoGain = (uint)(gain * 100);
            }
            else
            {
                int conversionGain;
                switch (gain)
                {
                    case 0: conversionGain = 2; break;// LCG
                    case 1: conversionGain = 1; break;// HCG
                    default: conversionGain = 0; break;
                }
                cameraCmd.CG = conversionGain;
            }
            return true;
        }

        internal bool GetExposureMode(out EnumExposureMode exposureMode, out System.Collections.Generic.List<EnumExposureMode> supportedModes)
        {
            // Auto exposure that is on is always reported as Once.
            exposureMode = cameraCmd.AutoExposure ? EnumExposureMode.Once : EnumExposureMode.Off;
            supportedModes = new System.Collections.Generic.List<EnumExposureMode> { EnumExposureMode.Off, EnumExposureMode.Once };
            return true;
        }

        internal bool SetExposureMode(EnumExposureMode exposureAuto)
        {
            bool autoExposure = false;
            // Continuous and Once both turn auto exposure on. Off and any unlisted value turn it
            // off.
            switch (exposureAuto)
            {
                case EnumExposureMode.Off:
                    autoExposure = false;
                    break;
                case EnumExposureMode.Continuous:
                case EnumExposureMode.Once:
                    autoExposure = true;
                    break;
            }
            cameraCmd.AutoExposure = autoExposure;
            return true;
        }

        internal bool GetSampleDirection(out EnumDirection direction, out System.Collections.Generic.List<EnumDirection> supportedDirections)
        {
            direction = EnumDirection.Original;
            supportedDirections = new System.Collections.Generic.List<EnumDirection> {EnumDirection.Original};
            return true;
        }

        internal bool SetSampleDirection(EnumDirection direction)
        {
            return direction == EnumDirection.Original;
        }

        internal bool GetBandDirection(out EnumDirection direction, out System.Collections.Generic.List<EnumDirection> supportedDirections)
        {
            direction = EnumDirection.Original;
            supportedDirections = new System.Collections.Generic.List<EnumDirection> { EnumDirection.Original };
            return true;
        }

        internal bool SetBandDirection(EnumDirection direction)
        {
            return direction == EnumDirection.Original;
        }

        internal bool SoftwareTrigger()
        {
            // The result of the trigger call is not checked.
            cameraCmd.Trigger(true);
            return true;
        }

        internal bool GetBinningMode(out EnumBinningMode binningMode, out System.Collections.Generic.List<EnumBinningMode> supportedModes)
        {
            // BinMode 1 means horizontal and any other value means vertical. SetBinningMode writes
            // 1 or 0.
            binningMode = cameraCmd.BinMode == 1 ? EnumBinningMode.HORIZONTAL_BINNING : EnumBinningMode.VERTICAL_BINNING;
            supportedModes = new System.Collections.Generic.List<EnumBinningMode> { EnumBinningMode.HORIZONTAL_BINNING, EnumBinningMode.VERTICAL_BINNING };
            return true;
        }

        internal bool SetBinningMode(EnumBinningMode binningMode)
        {
            cameraCmd.BinMode = binningMode == EnumBinningMode.HORIZONTAL_BINNING ? 1 : 0;
            return true;
        }

        internal bool GetAutoExposureTimeUpperLimit(out uint maxTime, out uint minTime, out uint timeUpperLimit)
        {
            cameraCmd.GetExpoTimeRange(out minTime, out maxTime, out _);
            // Only the second output of the auto-exposure query is the time upper limit. The rest
            // are discarded.
            cameraCmd.GetAutoExposure(out _, out timeUpperLimit, out _, out _, out _, out _, out _, out _, out _);
            return true;
        }

        internal bool SetAutoExposureTimeUpperLimit(uint autoExposureTimeUpperLimit)
        {
            cameraCmd.GetExpoTimeRange(out _, out uint maxTime, out _);
            // Reads all current auto-exposure parameters first so that writing them back changes
            // only the time limit. The limit is capped at the maximum exposure; for example, a
            // request of 2,000,000 with a maximum of 1,000,000 writes 1,000,000.
            cameraCmd.GetAutoExposure(out var targetBrightness, out var _, out var loopStep, out var offsetStep, out var powerlineFreq, out var tolerance, out var minExpoTime, out var maxExpoGain, out var minExpoGain);
            autoExposureTimeUpperLimit = Math.Min(maxTime, autoExposureTimeUpperLimit);
            return cameraCmd.SetAutoExposure(targetBrightness, autoExposureTimeUpperLimit, loopStep, offsetStep, powerlineFreq, tolerance, minExpoTime, maxExpoGain, minExpoGain);
        }

        internal bool GetMechanicalShutter(out EnumMechanicalShutter mechanicalShutter, out System.Collections.Generic.List<EnumMechanicalShutter> supportedShutters)
        {
            // Without shutter support only On is offered. Setting On succeeds and setting Off
            // returns false without touching the camera.
            mechanicalShutter = EnumMechanicalShutter.On;
            supportedShutters = new System.Collections.Generic.List<EnumMechanicalShutter> { EnumMechanicalShutter.On };

            if (cameraCmd.IsSupportShutter)
            {
                mechanicalShutter = cameraCmd.Shutter == 1 ? EnumMechanicalShutter.On : EnumMechanicalShutter.Off;
                supportedShutters.Add(EnumMechanicalShutter.Off);
            }
            return true;
        }

        internal bool SetMechanicalShutter(EnumMechanicalShutter mechanicalShutter)
        {
            bool ret = mechanicalShutter == EnumMechanicalShutter.On;
            if (cameraCmd.IsSupportShutter)
            {
                cameraCmd.Shutter = mechanicalShutter == EnumMechanicalShutter.On ? 1 : 0;
                // Reads the shutter back and succeeds only if the camera reports the requested
                // state.
                ret = cameraCmd.Shutter == (mechanicalShutter == EnumMechanicalShutter.On ? 1 : 0);
            }
            return ret;
        }

        internal Cameras.Parms.UserSet GetUserSetSelector()
        {
            // Offers Default and UserSet1 and marks the locally held selection.
            return new Cameras.Parms.UserSet(new System.Collections.Generic.List<EnumUserSet> { EnumUserSet.Default, EnumUserSet.UserSet1 }, userSet);
        }

        internal bool SetUserSetSelector(EnumUserSet userSet)
        {
            this.userSet = userSet;
            return true;
        }

        internal bool SetUsetSetSave()
        {
            // The Default set cannot be saved. Selecting it makes the save return false without
            // contacting the camera.
            if (userSet == EnumUserSet.Default)
            {
                return false;
            }
            cameraCmd.SaveParameterToCamera();
            return true;
        }

        internal bool GetUsetSetLoad()
        {
            // Default restores factory settings. Any other selection loads the parameters stored
            // in the camera. Neither call's result is checked.
            if (userSet == EnumUserSet.Default)
            {
                cameraCmd.FactorySettingParameter();
            }
            else
            {
                cameraCmd.LoadParameterFromCamera();
            }
            return true;
        }

    }
}
