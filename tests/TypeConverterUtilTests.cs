/*
 * Pins down the behaviour of TypeConverterUtil's two entry points with xUnit facts and theories.
 * ConvertValue maps a JSON value, or null, to a requested target type. ConvertToPrimitive reduces
 * a JSON value to a primitive chosen from the value itself. Parse turns JSON text into root
 * elements, and the theory data tables feed case lists into the parameterised tests.
 */
using System.Text.Json;
using Xunit;

namespace Valvidor.Utilidades.Tests;

public class TypeConverterUtilTests
{
    private static JsonElement Parse(string json) => JsonDocument.Parse(json).RootElement;

    [Fact]
    public void ConvertValue_TurnsJsonValueIntoTargetType()
    {
        var order = Parse("{\"price\": 19.99}");

        Assert.Equal(19.99m, TypeConverterUtil.ConvertValue(order.GetProperty("price"), typeof(decimal)));
    }

    [Fact]
    public void ConvertToPrimitive_ReducesJsonValue()
    {
        var order = Parse("{\"paid\": true}");

        Assert.Equal(true, TypeConverterUtil.ConvertToPrimitive(order.GetProperty("paid")));
    }

    /// <summary>
    /// A nullable target is expected to yield its underlying type (long? gives 42L), an enum name
    /// to match regardless of case ("friday" gives Friday), and a number to become a string.
    /// </summary>
    public static TheoryData<string, Type, object> ValueConversions => new()
    {
        { "42", typeof(int), 42 },
        { "42", typeof(long?), 42L },
        { "\"2024-03-04T10:30:00\"", typeof(DateTime), new DateTime(2024, 3, 4, 10, 30, 0) },
        { "\"friday\"", typeof(DayOfWeek), DayOfWeek.Friday },
        { "false", typeof(bool), false },
        { "42", typeof(string), "42" },
    };

    [Theory]
    [MemberData(nameof(ValueConversions))]
    public void ConvertValue_ConvertsByTargetType(string json, Type targetType, object expected)
    {
        Assert.Equal(expected, TypeConverterUtil.ConvertValue(Parse(json), targetType));
    }

    [Theory]
    [InlineData(null, typeof(int))]
    [InlineData("null", typeof(int?))]
    [InlineData("null", typeof(string))]
    public void ConvertValue_NullGivesNull(string? json, Type targetType)
    {
        // A C# null, and a JSON null aimed at a nullable or string target, are all expected to
        // give null.
        object? value = json == null ? null : Parse(json);

        Assert.Null(TypeConverterUtil.ConvertValue(value, targetType));
    }

    [Fact]
    public void ConvertValue_FailureKeepsOriginalError()
    {
        // The wrapped FormatException from parsing "abc" as int must survive as the inner
        // exception.
        var error = Assert.Throws<InvalidCastException>(() => TypeConverterUtil.ConvertValue(Parse("\"abc\""), typeof(int)));

        Assert.IsType<FormatException>(error.InnerException);
    }

    /// <summary>
    /// Numbers are expected to come back as decimal, and a date-shaped string as a DateTime rather
    /// than a string.
    /// </summary>
    public static TheoryData<string, object> PrimitiveReductions => new()
    {
        { "42", 42m },
        { "\"2024-03-04\"", new DateTime(2024, 3, 4) },
        { "\"hello\"", "hello" },
    };

    [Theory]
    [MemberData(nameof(PrimitiveReductions))]
    public void ConvertToPrimitive_ReducesByKind(string json, object expected)
    {
        Assert.Equal(expected, TypeConverterUtil.ConvertToPrimitive(Parse(json)));
    }

    /// <summary>
    /// Covers a JSON null, an array, and a plain double that is not a JsonElement.
    /// </summary>
    public static TheoryData<object> Unsupported => new()
    {
        Parse("null"),
        Parse("[1]"),
        1.5,
    };

    [Theory]
    [MemberData(nameof(Unsupported))]
    public void ConvertToPrimitive_RejectsUnsupported(object value)
    {
        Assert.Throws<InvalidOperationException>(() => TypeConverterUtil.ConvertToPrimitive(value));
    }
}
