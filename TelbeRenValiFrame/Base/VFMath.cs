using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TelbeRen.ValiFrame.Base
{
    public static class VFMath
    {
        /// <summary>
        /// True when the two values differ by at most one part in a million of the larger one.
        /// </summary>
        public static bool AlmostEqual(double a, double b)
        {
            return Math.Abs(a - b) <= 1e-6 * Math.Max(Math.Abs(a), Math.Abs(b));
        }
    }

    public enum UnitType
    {
        Samples,
        SamplesPerSecond
    }

    /// <summary>
    /// A value with its unit, written in engineering notation such as "1.33 MSa".
    /// </summary>
    public class VFValue
    {
        private static readonly string[] s_Prefixes = { "p", "n", "µ", "m", "", "k", "M", "G", "T" };

        public VFValue(double value, UnitType unit)
        {
            Value = value;
            Unit = unit;
        }

        public double Value { get; }
        public UnitType Unit { get; }

        public string StringValue
        {
            get
            {
                string unit = Unit == UnitType.Samples ? "Sa" : "Sa/s";
                int exponent = Value == 0 ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(Value)) / 3);
                exponent = Math.Max(-4, Math.Min(4, exponent));
                double scaled = Value / Math.Pow(1000, exponent);
                return scaled.ToString("0.###", CultureInfo.InvariantCulture) + " " + s_Prefixes[exponent + 4] + unit;
            }
        }
    }

    public static class VFEnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }
    }
}
