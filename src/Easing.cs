/*
 * Easing curves that map progress k, normally from 0 to 1, to eased progress. Each family has In
 * (slow start), Out (slow end) and InOut, which runs In over the first half and Out over the
 * second, each scaled to half the output range. Most curves return exactly 0 at k=0 and 1 at k=1.
 * Back and Elastic go outside that range in between.
 */
using UnityEngine;

public class Easing {

    public static float Linear(float k)
    {
        return k;
    }

    public class Quadratic
    {
        public static float In(float k)
        {
            return k * k;
        }

        public static float Out(float k)
        {
            return k * (2f - k);
        }

        /// <summary>
        /// Doubling k picks the half. Example: k=0.75 gives k=1.5, then k-1=0.5, then 0.5*(0.5-2)-1
        /// = -1.75, and -0.5 times that gives 0.875.
        /// </summary>
        public static float InOut(float k)
        {
            if ((k *= 2f) < 1f)
            {
                return 0.5f * k * k;
            }

            return -0.5f * (((k -= 1f) * (k - 2f)) - 1f);
        }
    }

    public class Cubic
    {
        public static float In(float k)
        {
            return k * k * k;
        }

        public static float Out(float k)
        {
            // (k -= 1f) runs before the other factors are read, so the result is 1 + (k-1)^3. For
            // example, k=0.5 gives 0.875.
            return 1f + ((k -= 1f) * k * k);
        }

        public static float InOut(float k)
        {
            if ((k *= 2f) < 1f)
            {
                return 0.5f * k * k * k;
            }

            return 0.5f * (((k -= 2f) * k * k) + 2);
        }
    }

    public class Quartic
    {
        public static float In(float k)
        {
            return k * k * k * k;
        }

        public static float Out(float k)
        {
            // The fourth power is never negative, so Out subtracts it from 1 instead of adding it
            // as the odd-power curves do.
            return 1f - ((k -= 1f) * k * k * k);
        }

        public static float InOut(float k)
        {
            if ((k *= 2f) < 1f)
            {
                return 0.5f * k * k * k * k;
            }

            return -0.5f * (((k -= 2f) * k * k * k) - 2f);
        }
    }

    public class Quintic
    {
        public static float In(float k)
        {
            return k * k * k * k * k;
        }

        public static float Out(float k)
        {
            return 1f + ((k -= 1f) * k * k * k * k);
        }

        public static float InOut(float k)
        {
            if ((k *= 2f) < 1f)
            {
                return 0.5f * k * k * k * k * k;
            }

            return 0.5f * (((k -= 2f) * k * k * k * k) + 2f);
        }
    }

    public class Sinusoidal
    {
        public static float In(float k)
        {
            return 1f - Mathf.Cos(k * Mathf.PI / 2f);
        }

        public static float Out(float k)
        {
            return Mathf.Sin(k * Mathf.PI / 2);
        }

        public static float InOut(float k)
        {
            return 0.5f * (1f - Mathf.Cos(Mathf.PI * k));
        }
    }

    public class Exponential
    {
        public static float In(float k)
        {
            // 1024^(k-1) equals 2^(10(k-1)), which is about 0.001 at k=0, so that case returns 0
            // explicitly.
            return k == 0f ? 0f : Mathf.Pow(1024f, k - 1f);
        }

        public static float Out(float k)
        {
            // 1 - 2^(-10k) is 1 - 1/1024 at k=1, so that case returns 1 explicitly.
            return k == 1f ? 1f : 1f - Mathf.Pow(2f, -10f * k);
        }

        public static float InOut(float k)
        {
            if (k == 0f) return 0f;
            if (k == 1f) return 1f;
            if ((k *= 2f) < 1f)
            {
                return 0.5f * Mathf.Pow(1024f, k - 1f);
            }

            return 0.5f * (-Mathf.Pow(2f, -10f * (k - 1f)) + 2f);
        }
    }

    public class Circular
    {
        public static float In(float k)
        {
            // Mathf.Sqrt of a negative number gives NaN, so k outside -1 to 1 returns NaN.
            return 1f - Mathf.Sqrt(1f - (k * k));
        }

        public static float Out(float k)
        {
            return Mathf.Sqrt(1f - ((k -= 1f) * k));
        }

        public static float InOut(float k)
        {
            if ((k *= 2f) < 1f)
            {
                return -0.5f * (Mathf.Sqrt(1f - (k * k)) - 1f);
            }

            return 0.5f * (Mathf.Sqrt(1f - ((k -= 2f) * k)) + 1f);
        }
    }

    public class Elastic
    {
        public static float In(float k)
        {
            if (k == 0f)
            {
                return 0f;
            }

            if (k == 1f)
            {
                return 1f;
            }

            // After this shift, k is at most 0. The 2^(10k) envelope grows toward 1 as k nears 0,
            // and the sine repeats every 0.4, so the oscillations swell toward the end.
            k = k - 1f;
            return -Mathf.Pow(2f, 10f * k) * Mathf.Sin((k - 0.1f) * Mathf.PI * 2f / 0.4f);
        }

        public static float Out(float k)
        {
            if (k == 0f)
            {
                return 0f;
            }

            if (k == 1f)
            {
                return 1f;
            }

            // Here the envelope 2^(-10k) decays from 1, so the oscillations around 1 die out as k
            // grows.
            return Mathf.Pow(2f, -10f * k) * Mathf.Sin((k - 0.1f) * Mathf.PI * 2f / 0.4f) + 1f;
        }

        public static float InOut(float k)
        {
            if ((k *= 2f) < 1f)
            {
                k = k - 1f;
                return -0.5f * Mathf.Pow(2f, 10f * k) * Mathf.Sin((k - 0.1f) * Mathf.PI * 2f / 0.4f);
            }

            k = k - 1f;
            return Mathf.Pow(2f, -10f * k) * Mathf.Sin((k - 0.1f) * Mathf.PI * 2f / 0.4f) * 0.5f + 1f;
        }
    }

    public class Back
    {
        /// <summary>
        /// s sets how far In dips below 0 and Out overshoots past 1. s2 is the larger constant used
        /// by the two InOut halves.
        /// </summary>
        private static float s = 1.70158f;
        private static float s2 = 2.5949094f;

        public static float In(float k)
        {
            return k * k * ((s + 1f) * k - s);
        }

        public static float Out(float k)
        {
            // Example: k=0.5 gives k=-0.5, so 0.25*(2.70158*-0.5 + 1.70158) + 1 ≈ 1.088, which is
            // already past 1.
            return (k -= 1f) * k * ((s + 1f) * k + s) + 1f;
        }

        public static float InOut(float k)
        {
            if ((k *= 2f) < 1)
            {
                return 0.5f * (k * k * ((s2 + 1f) * k - s2));
            }

            return 0.5f * ((k -= 2f) * k * ((s2 + 1f) * k + s2) + 2f);
        }
    }

    public class Bounce
    {
        public static float In(float k)
        {
            // In mirrors Out in both time and value, so its bounces come at the start.
            return 1f - Out(1f - k);
        }

        public static float Out(float k)
        {
            // Four parabolas split at about 0.364, 0.727 and 0.909. The first rises to 1, and each
            // later one dips to a higher floor (0.75, 0.9375, 0.984375) before returning to 1.
            // Example: k=0.5 falls in the second segment, so 7.5625*(0.5-0.54545)^2 + 0.75 ≈
            // 0.766.
            if (k < 0.36363637f)
            {
                return 7.5625f * k * k;
            }

            if (k < 0.72727275f)
            {
                return 7.5625f * (k -= 0.54545456f) * k + 0.75f;
            }

            if (k < 0.90909094f)
            {
                return 7.5625f * (k -= 0.8181818f) * k + 0.9375f;
            }

            return 7.5625f * (k -= 0.95454544f) * k + 0.984375f;
        }

        public static float InOut(float k)
        {
            // Each half squeezes the full In or Out curve into half the time and half the range.
            if (k < 0.5f)
            {
                return In(k * 2f) * 0.5f;
            }

            return Out(k * 2f - 1f) * 0.5f + 0.5f;
        }
    }

}
