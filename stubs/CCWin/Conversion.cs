// Stand-in for CCWin.SkinClass.Conversion of the CSkin skin library (not served by any registry).
// ToInt32 is called statically, as an extension (byte, string) and bare through
// `using static CCWin.SkinClass.Conversion`, which does not bring extension methods in as
// simple names: hence a plain overload on object beside the extension on IConvertible.
using System;
using System.Globalization;

namespace CCWin.SkinClass
{
    public static class Conversion
    {
        /// <summary>
        /// Value to int: null (also a JSON null) gives 0; text is read as a decimal integer, 0 when it is
        /// not one; numbers and enums convert as System.Convert does.
        /// </summary>
        public static int ToInt32(object value)
        {
            if (value == null || value is DBNull)
            {
                return 0;
            }
            var convertible = value as IConvertible;
            TypeCode code = convertible?.GetTypeCode() ?? TypeCode.Object;
            if (code == TypeCode.Empty || code == TypeCode.DBNull)
            {
                return 0;
            }
            if (convertible == null || code == TypeCode.String || code == TypeCode.Char)
            {
                string text = convertible?.ToString(CultureInfo.InvariantCulture) ?? value.ToString();
                return int.TryParse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : 0;
            }
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Extension form of <see cref="ToInt32(object)"/>.</summary>
        public static int ToInt32(this IConvertible value)
        {
            return ToInt32((object)value);
        }
    }
}
