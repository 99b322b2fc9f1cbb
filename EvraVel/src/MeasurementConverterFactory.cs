using System;

namespace EvraVel
{
    public static class MeasurementConverterFactory
    {
        /// <summary>
        /// The next float after x in the direction of y; y itself when both are equal.
        /// </summary>
        public static float NextAfter(float x, float y)
        {
            if (float.IsNaN(x) || float.IsNaN(y))
                return float.NaN;
            if (x == y)
                return y;
            return y > x ? MathF.BitIncrement(x) : MathF.BitDecrement(x);
        }
    }
}
