using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Instruments
{
    public static class VFUtilities
    {
        /// <summary>
        /// Parses the name of an enum member.
        /// </summary>
        public static T ParseEnum<T>(string name) where T : struct, Enum
        {
            return Enum.Parse<T>(name);
        }

        /// <summary>
        /// Parses an instrument reply into an enum member: the member's EnumMember value, its name,
        /// or the SCPI short form of its name (SINGle is read from "SING" and from "SINGLE").
        /// </summary>
        public static T ParseScpiStringToEnum<T>(string reply) where T : struct, Enum
        {
            return (T)ParseScpiStringToEnum(typeof(T), reply);
        }

        private static object ParseScpiStringToEnum(Type type, string reply)
        {
            string text = reply.Trim().Trim('"');
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                string scpiName = field.GetCustomAttribute<EnumMemberAttribute>()?.Value;
                if (string.Equals(scpiName, text, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(field.Name, text, StringComparison.OrdinalIgnoreCase))
                    return field.GetValue(null);
            }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (ScpiShortForm(field.Name) == ScpiShortForm(text))
                    return field.GetValue(null);
            }
            throw new VFInstrumentException($"'{text}' is no {type.Name}.");
        }

        /// <summary>
        /// The SCPI short form of a mnemonic: its first four letters, or three when the fourth is a
        /// vowel, followed by its numeric suffix; CHANnel1 and CHAN1 both give CHAN1.
        /// </summary>
        internal static string ScpiShortForm(string mnemonic)
        {
            string upper = mnemonic.ToUpperInvariant();
            int end = upper.Length;
            while (end > 0 && char.IsDigit(upper[end - 1]))
                end--;
            string letters = upper.Substring(0, end);
            if (letters.Length >= 4)
                letters = letters.Substring(0, "AEIOU".IndexOf(letters[3]) >= 0 ? 3 : 4);
            return letters + upper.Substring(end);
        }

        internal static bool ParseScpiBool(string reply)
        {
            string text = reply.Trim();
            if (text.Equals("ON", StringComparison.OrdinalIgnoreCase))
                return true;
            if (text.Equals("OFF", StringComparison.OrdinalIgnoreCase))
                return false;
            return ParseScpiDouble(text) != 0;
        }

        internal static double ParseScpiDouble(string reply)
        {
            if (!double.TryParse(reply.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw new VFInstrumentException($"'{reply.Trim()}' is no number.");
            return value;
        }

        internal static T ParseScpiString<T>(string reply)
        {
            Type type = typeof(T);
            if (type == typeof(bool))
                return (T)(object)ParseScpiBool(reply);
            if (type == typeof(double))
                return (T)(object)ParseScpiDouble(reply);
            return (T)ParseScpiStringToEnum(type, reply);
        }
    }

    /// <summary>
    /// Values written as SCPI arguments.
    /// </summary>
    public static class ScpiExtensions
    {
        public static string ToScpiString(this bool value)
        {
            return value ? "ON" : "OFF";
        }

        public static string ToScpiString(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// With a decimal point, whatever the current culture.
        /// </summary>
        public static string ToScpiString(this double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A SCPI string: the text in double quotes, with each quote inside doubled.
        /// </summary>
        public static string ToScpiString(this string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The member's EnumMember value where it has one, otherwise its name.
        /// </summary>
        public static string ToScpiString(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? value.ToString();
        }

        internal static string ToScpiArgument(object value)
        {
            switch (value)
            {
                case bool b: return b.ToScpiString();
                case string s: return s.ToScpiString();
                case Enum e: return e.ToScpiString();
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value?.ToString() ?? "";
            }
        }
    }
}
