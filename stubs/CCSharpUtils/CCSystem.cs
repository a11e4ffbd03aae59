// Stand-in for the maker's CCSharpUtils library (CCSharpUtils.CCSystem): argument checks, enum
// parsing and enum formatting.
using System;

namespace CCSharpUtils.CCSystem.Validator
{
    public static class GenericArgumentValidator<T> where T : struct, Enum
    {
        /// <summary>
        /// The member named name, or defaultValue when name names no member.
        /// </summary>
        public static T CastNameToEnumWithDefault(string name, T defaultValue, bool ignoreCase)
        {
            return Enum.TryParse(name, ignoreCase, out T value) && Enum.IsDefined(value) ? value : defaultValue;
        }
    }

    public static class ArgumentValidator
    {
        public static void NotNull(object value, string name, string message)
        {
            if (value is null)
            {
                throw new ArgumentNullException(name, message);
            }
        }
    }
}

namespace CCSharpUtils.CCSystem.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The value in hexadecimal, zero-padded to digits: 3 with 8 digits gives "00000003".
        /// </summary>
        public static string EnumToHexString(this Enum value, int digits)
        {
            return Convert.ToInt64(value).ToString("X" + digits);
        }
    }
}
