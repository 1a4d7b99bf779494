/*
 * Turns loosely typed values, mainly System.Text.Json JsonElement payloads, into plain .NET
 * values. ConvertValue aims at a requested type: it first unwraps a JsonElement into a string,
 * long, double, bool or null, then picks a string, date, enum, bool, numeric or ChangeType
 * conversion, and wraps any failure in an InvalidCastException. ConvertToPrimitive has no target
 * type: JsonElements go through ConvertJsonElement, and other values go through ConvertBasicType,
 * which returns a fixed set of types unchanged. The methods are static and share no state.
 */
using System.Text.Json;

namespace Valvidor.Utilidades;

public static class TypeConverterUtil
{
    // Helper to extract value from JsonElement based on its ValueKind
    private static object ExtractJsonElementValue(JsonElement jsonElement)
    {
        // Numbers try Int64 first so whole JSON numbers stay exact, e.g. 42 becomes long 42 while
        // 4.5 falls back to double 4.5; objects and arrays throw.
        return jsonElement.ValueKind switch
        {
            JsonValueKind.String => jsonElement.GetString(),
            JsonValueKind.Number => jsonElement.TryGetInt64(out var longValue) ? longValue : jsonElement.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            JsonValueKind.Object => throw new InvalidCastException(
                $"Cannot convert JsonElement of type {jsonElement.ValueKind} to a .NET type."),
            JsonValueKind.Array => throw new InvalidCastException(
                $"Cannot convert JsonElement of type {jsonElement.ValueKind} to a .NET type."),
            _ => throw new InvalidCastException(
                $"Cannot convert JsonElement of type {jsonElement.ValueKind} to a .NET type.")
        };
    }

    public static object? ConvertValue(object? value, Type targetType)
    {
        // Handle JsonElement specifically
        if (value is JsonElement jsonElement)
        {
            // Extract raw value from JsonElement
            value = ExtractJsonElementValue(jsonElement);
        }

        // This check comes after unwrapping, so a JSON null also returns null, for any target type
        // including non-nullable value types.
        if (value == null) return null;

        // Get underlying type if target is nullable
        var effectiveType = Nullable.GetUnderlyingType(targetType) ?? targetType;

        try
        {
            // Handle common type conversions

            // Any value to string
            if (effectiveType == typeof(string))
            {
                // Uses the value's own ToString, so a double unwrapped from JSON is formatted with
                // the current culture.
                return value.ToString();
            }

            // Date conversions
            if (effectiveType == typeof(DateTime))
            {
                // Parses the value's text with the current culture; a failed parse throws here and
                // is wrapped again by the catch below.
                if (DateTime.TryParse(value.ToString(), out var dateTime))
                    return dateTime;

                throw new InvalidCastException($"Cannot convert '{value}' to {effectiveType.Name}.");
            }
            if (effectiveType == typeof(DateTimeOffset))
            {
                if (DateTimeOffset.TryParse(value.ToString(), out var dateTimeOffset))
                    return dateTimeOffset;

                throw new InvalidCastException($"Cannot convert '{value}' to {effectiveType.Name}.");
            }

            if (effectiveType.IsEnum)
            {
                // Names match case-insensitively, and numeric text such as "2" also parses, even
                // when no member has that value.
                if (Enum.TryParse(effectiveType, value.ToString(), ignoreCase: true, out var enumValue))
                {
                    return enumValue;
                }
                throw new InvalidCastException($"Cannot convert '{value}' to Enum '{effectiveType.Name}'.");
            }

            if (effectiveType == typeof(bool))
            {
                // Only "true" or "false" text, in any case, is accepted, so 1 or "yes" fail.
                if (bool.TryParse(value.ToString(), out var boolValue))
                    return boolValue;

                throw new InvalidCastException($"Cannot convert '{value}' to Boolean.");
            }

            // Numeric conversions
            if (effectiveType == typeof(long))
                return Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);

            // Invariant culture keeps "4.5" parsing with a dot in every locale; a double like 2.5
            // rounds to even (2), and out-of-range values throw OverflowException, which the catch
            // wraps.
            if (effectiveType == typeof(int))
                return Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);

            if (effectiveType == typeof(decimal))
                return Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture);

            if (effectiveType == typeof(double))
                return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);

            // Final fallback to basic type conversion
            return Convert.ChangeType(value, effectiveType);
        }
        catch (Exception ex)
        {
            // Also catches the InvalidCastExceptions thrown above, so callers get an outer
            // exception whose InnerException holds the original.
            throw new InvalidCastException($"Unable to convert '{value}' to {effectiveType.Name}.", ex);
        }
    }

    public static object ConvertToPrimitive(object value)
    {
        // First, check if the value is a JsonElement
        if (value is JsonElement jsonElement)
        {
            return ConvertJsonElement(jsonElement);
        }

        // If not a JsonElement, use the basic type conversion
        return ConvertBasicType(value);
    }

    private static object ConvertJsonElement(JsonElement jsonElement)
    {
        switch (jsonElement.ValueKind)
        {
            // Any text that DateTime.TryParse accepts under the current culture comes back as a
            // DateTime instead of a string.
            case JsonValueKind.String:
                // Try to parse as DateTime if it matches a date format
                if (DateTime.TryParse(jsonElement.GetString(), out var dateTimeValue))
                {
                    return dateTimeValue;
                }

                return jsonElement.GetString();

            // Decimal is tried first, so 42 returns decimal 42 rather than int; values beyond
            // decimal range, such as 1e300, end in the exception below.
            case JsonValueKind.Number:
                // Try to parse different numeric types
                if (jsonElement.TryGetDecimal(out decimal decimalValue))
                    return decimalValue;
                if (jsonElement.TryGetInt32(out int intValue))
                    return intValue;
                if (jsonElement.TryGetInt64(out long longValue))
                    return longValue;
                throw new InvalidOperationException("Unsupported numeric type: " + jsonElement.GetRawText());

            case JsonValueKind.True:
                return true;

            case JsonValueKind.False:
                return false;

            case JsonValueKind.Null:
                // Unlike ConvertValue, a JSON null here throws instead of returning null.
                throw new InvalidOperationException("Null values are not supported");

            case JsonValueKind.Object:
                throw new InvalidOperationException($"Unsupported JsonElement ValueKind: {jsonElement.ValueKind}");

            case JsonValueKind.Array:
                throw new InvalidOperationException($"Unsupported JsonElement ValueKind: {jsonElement.ValueKind}");

            default:
                throw new InvalidOperationException($"Unsupported JsonElement ValueKind: {jsonElement.ValueKind}");
        }
    }

    // Convert basic .NET types to a primitive type
    private static object ConvertBasicType(object value)
    {
        // Only these six runtime types pass through unchanged; anything else, such as double or
        // float, throws.
        switch (value)
        {
            case decimal decimalValue:
                return decimalValue;

            case DateTime dateTimeValue:
                return dateTimeValue;

            case bool boolValue:
                return boolValue;

            case string stringValue:
                return stringValue;

            case int intValue:
                return intValue;

            case long longValue:
                return longValue;

            default:
                throw new InvalidOperationException($"Unsupported type: {value.GetType()}");
        }
    }
}
