using System.Text.Json;
using Valvidor.Utilidades;

var order = JsonDocument.Parse("{\"quantity\": \"3\", \"price\": 19.99, \"shipped\": \"2024-03-04\"}").RootElement;

// ConvertValue turns each value into the type the caller asks for
Console.WriteLine($"quantity as int: {TypeConverterUtil.ConvertValue(order.GetProperty("quantity"), typeof(int))}");
Console.WriteLine($"price as double: {TypeConverterUtil.ConvertValue(order.GetProperty("price"), typeof(double))}");

// ConvertToPrimitive picks the primitive type from the JSON value itself
foreach (var name in new[] { "quantity", "price", "shipped" })
{
    var primitive = TypeConverterUtil.ConvertToPrimitive(order.GetProperty(name));
    Console.WriteLine($"{name} as primitive: {primitive} ({primitive.GetType().Name})");
}
