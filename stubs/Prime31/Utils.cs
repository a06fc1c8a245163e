// Stands in for Prime31.Utils: logObject logs the object as JSON.
using System.Text.Json;

namespace Prime31
{
    public static class Utils
    {
        public static void logObject(object obj)
        {
            UnityEngine.Debug.Log(JsonSerializer.Serialize(obj));
        }
    }
}
