// Stand-in for nopCommerce's Nop.Core.CommonHelper: small string and conversion helpers.
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Nop.Core;

public static partial class CommonHelper
{
    private static readonly Regex _emailRegex = new(@"^[^@\s""<>()\[\]\\,;:]+@[^@\s""<>()\[\]\\,;:]+\.[^@\s""<>()\[\]\\,;:.]{2,}$",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public static bool IsValidEmail(string email)
    {
        return !string.IsNullOrWhiteSpace(email) && email.Length <= 254 && _emailRegex.IsMatch(email.Trim());
    }

    public static string EnsureMaximumLength(string str, int maxLength, string postfix = null)
    {
        if (string.IsNullOrEmpty(str) || str.Length <= maxLength)
            return str;

        var take = string.IsNullOrEmpty(postfix) ? maxLength : Math.Max(maxLength - postfix.Length, 0);
        return str[..take] + (postfix ?? string.Empty);
    }

    /// <summary>Converts a value (usually a stored string) to the given type; invariant culture.</summary>
    public static object To(object value, Type destinationType)
    {
        // Null, or an empty string for a non-string type, gives the type's default here, while
        // nopCommerce's helper returns null for a null value.
        if (value == null || value is string { Length: 0 } && destinationType != typeof(string))
            return destinationType.IsValueType ? Activator.CreateInstance(destinationType) : null;
        if (destinationType.IsInstanceOfType(value))
            return value;

        var target = Nullable.GetUnderlyingType(destinationType) ?? destinationType;
        if (target.IsEnum)
            return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
        if (target == typeof(DateTime) && value is string d)
            return DateTime.Parse(d, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

        var converter = TypeDescriptor.GetConverter(target);
        if (converter.CanConvertFrom(value.GetType()))
            return converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);

        return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
    }

    public static T To<T>(object value) => (T)To(value, typeof(T));
}
