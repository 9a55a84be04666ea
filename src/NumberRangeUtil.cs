using System;

namespace FSG.Util
{
    public static class NumberRangeUtil
    {
        /// <summary>
        /// The next step of a button that cycles a 0..max value: steps are a tenth of max, at
        /// least 1 (volume 0-100 goes 10, 20 ... 100; an AI count goes up by one), and the step past
        /// max wraps to 0. A value between steps moves to the next step.
        /// </summary>
        public static float GetNextValue(float current, float max)
        {
            float step = (float)Math.Max(1, Math.Ceiling(max / 10));
            float next = (float)Math.Floor(current / step) * step + step;
            return next > max ? 0 : next;
        }
    }
}
