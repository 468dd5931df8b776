// Stand-in for the Parse SDK (Parse.Unity, namespace Parse): the JSON encoding between the client
// and the server, and the value conversion behind TryGetValue<T> / CallFunctionAsync<T>.
// Decoded values look like the real SDK's: strings, bool, long, double, DateTime,
// Dictionary<string, object>, List<object>, ParseObject / ParseUser.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Parse
{
    internal static class ParseCodec
    {
        public static JToken Encode(object value)
        {
            if (value == null)
                return JValue.CreateNull();
            if (value is JToken token)
                return token.DeepClone();
            if (value is string s)
                return new JValue(s);
            if (value is bool b)
                return new JValue(b);
            if (value is DateTime date)
                return new JObject { ["__type"] = "Date", ["iso"] = date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) };
            // No check for a missing ObjectId: an unsaved object becomes a pointer with a null
            // objectId, where the Parse SDK throws an ArgumentException.
            if (value is ParseObject obj)
                return new JObject { ["__type"] = "Pointer", ["className"] = obj.ClassName, ["objectId"] = obj.ObjectId };
            if (value is float f)
                return new JValue((double)f);
            if (value is double || value is decimal)
                return new JValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            if (value is Enum)
                return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long)
                return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is ulong ul)
                return new JValue(ul);
            if (value is IDictionary dict)
            {
                var o = new JObject();
                foreach (DictionaryEntry entry in dict)
                    o[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Encode(entry.Value);
                return o;
            }
            // A byte[] falls here and becomes an array of numbers, where the Parse SDK writes a
            // Bytes object holding base64.
            if (value is IEnumerable list)
            {
                var a = new JArray();
                foreach (object item in list)
                    a.Add(Encode(item));
                return a;
            }
            throw new ArgumentException("Invalid type for value: " + value.GetType());
        }

        public static JObject EncodeDictionary(IDictionary<string, object> values)
        {
            var o = new JObject();
            if (values != null)
                foreach (var pair in values)
                    o[pair.Key] = Encode(pair.Value);
            return o;
        }

        public static object Decode(JToken token)
        {
            if (token == null)
                return null;
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.String:
                    return (string)token;
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Integer:
                    return (long)token;
                case JTokenType.Float:
                    return (double)token;
                case JTokenType.Date:
                    return ((DateTime)token).ToUniversalTime();
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken item in (JArray)token)
                        list.Add(Decode(item));
                    return list;
                case JTokenType.Object:
                    var o = (JObject)token;
                    // Only Date, Object and Pointer are recognized; Bytes, File, GeoPoint and
                    // Relation objects come back as plain dictionaries, where the Parse SDK builds
                    // the matching types.
                    string type = (string)o["__type"];
                    if (type == "Date")
                        return DateTime.Parse((string)o["iso"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    if (type == "Object")
                    {
                        ParseObject result = ParseObject.Create((string)o["className"]);
                        result.MergeFromServer(o);
                        return result;
                    }
                    if (type == "Pointer")
                    {
                        ParseObject result = ParseObject.Create((string)o["className"]);
                        result.ObjectId = (string)o["objectId"];
                        return result;
                    }
                    var dict = new Dictionary<string, object>();
                    foreach (var property in o.Properties())
                        dict[property.Name] = Decode(property.Value);
                    return dict;
                default:
                    return token.ToString();
            }
        }

        /// <summary>
        /// The SDK's conversion: the value itself when it is a T, numbers between numeric types,
        /// lists and dictionaries element by element; otherwise InvalidCastException.
        /// </summary>
        public static T ConvertTo<T>(object value)
        {
            return (T)ConvertTo(value, typeof(T));
        }

        /// <summary>The value under key converted to T, as the SDK's TryGetValue answers.</summary>
        public static bool TryGetValue<T>(IDictionary<string, object> values, string key, out T result)
        {
            object value;
            if (values.TryGetValue(key, out value))
            {
                try
                {
                    result = ConvertTo<T>(value);
                    return true;
                }
                catch (InvalidCastException)
                {
                }
            }
            result = default(T);
            return false;
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null)
            {
                if (!type.IsValueType || Nullable.GetUnderlyingType(type) != null)
                    return null;
                throw new InvalidCastException("Cannot convert null to " + type);
            }
            if (type.IsInstanceOfType(value))
                return value;

            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (IsNumber(value) && (target.IsPrimitive && target != typeof(bool) && target != typeof(char) || target == typeof(decimal)))
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);

            if (target.IsGenericType)
            {
                Type definition = target.GetGenericTypeDefinition();
                Type[] args = target.GetGenericArguments();
                if ((definition == typeof(IList<>) || definition == typeof(ICollection<>) || definition == typeof(IEnumerable<>) || definition == typeof(List<>)) && value is IList source)
                {
                    var result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(args[0]));
                    foreach (object item in source)
                        result.Add(ConvertTo(item, args[0]));
                    return result;
                }
                if ((definition == typeof(IDictionary<,>) || definition == typeof(Dictionary<,>)) && args[0] == typeof(string) && value is IDictionary<string, object> map)
                {
                    var result = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args));
                    foreach (var pair in map)
                        result[pair.Key] = ConvertTo(pair.Value, args[1]);
                    return result;
                }
            }
            if (target.IsArray && value is IList items)
            {
                Type element = target.GetElementType();
                Array result = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                    result.SetValue(ConvertTo(items[i], element), i);
                return result;
            }
            throw new InvalidCastException("Cannot convert " + value.GetType() + " to " + type);
        }

        private static bool IsNumber(object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal;
        }
    }
}
