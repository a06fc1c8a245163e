// Stands in for Prime31.Utils: logObject prints the object as JSON.
using System;
using System.Text.Json;

namespace Prime31
{
    public static class Utils
    {
        public static void logObject(object obj)
        {
            Console.WriteLine(JsonSerializer.Serialize(obj));
        }
    }
}
