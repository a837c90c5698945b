using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Utility.Json
{
    public static class Serializer
    {
        /// <summary>
        /// Changes the process-wide Json.NET defaults the first time this class is used. Calls made
        /// before that use the library defaults.
        /// </summary>
        static Serializer()
        {
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
                                                {
                                                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                                                    DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffZ"
                                                };
        }

        public static string ToJson(object data, JsonConverter jsonConverter)
        {
            return JsonConvert.SerializeObject(data, jsonConverter);
        }

        public static string ToJson(object data)
        {
            return JsonConvert.SerializeObject(data);
        }

        public static T ToObject<T>(string jsonString, JsonConverter jsonConverter = null)
        {
            try
            {
                // Replace makes collections and objects in the JSON replace default values set by
                // constructors, rather than being added to them.
                var settings = new JsonSerializerSettings
                               {
                                   ObjectCreationHandling = ObjectCreationHandling.Replace
                               };

                if (jsonConverter != null)
                {
                    settings.Converters = new List<JsonConverter> {jsonConverter};
                }

                return JsonConvert.DeserializeObject<T>(jsonString, settings);
            }
            catch (JsonException e)
            {
                // The whole input is put into the message, so large or sensitive payloads end up
                // wherever it is logged.
                throw new FormatException("Json not formatted correctly '" + jsonString + "'", e);
            }
        }

        public static object ToObjectFromType(string jsonString, Type type)
        {
            return JsonConvert.DeserializeObject(jsonString, type);
        }

        // Converts a JContainer type to an arbitrary type. The container could eg be a JObject.
        public static T ToTypeFromObject<T>(JContainer container)
        {
            return container.ToObject<T>();
        }

        /// <summary>
        /// send_types and allow_base_types are in some cases sent as strings and sometimes as arrays or even nested arrays
        /// when there is multiple in a JSON RPC call. This converts the weirdness into something that can be handled by
        /// ChoosePreferredTypes(). Yes, might sound confusing but see the tests for more details.
        /// </summary>
        /// <param name="s">The object</param>
        /// <returns>Possibly an array of strings</returns>
        public static object SingleOrArrayHack(object s)
        {
            // ReSharper disable once MergeIntoPattern
            if (s is JArray jArray)
            {
                // Turns only the outer array into object[]. Nested arrays stay as JArray elements.
                return jArray.ToObject<object[]>();
            }
            return s;
        }

        /// <summary>
        /// Gets the property identified by 'propertyName' from the object. It also handles some naming conventions where the API might use '-' instead of '_' in
        /// some rare circumstances.
        /// </summary>
        /// <param name="s">Possibly a JObject</param>
        /// <param name="propertyName">Name of property to get</param>
        /// <returns>The value of the property</returns>
        public static object GetPropertyValue(object s, string propertyName)
        {
            // Returns null for inputs that are not JObjects, and for missing properties.
            var jObject = s as JObject;

            object propertyValue = null;
            if (jObject != null)
            {
                propertyValue = jObject.GetValue(propertyName);
                // Falls back to a dash-separated name, e.g. "is_locked" becomes "is-locked".
                if (propertyValue == null && propertyName.Contains("_"))
                {
                    // Yes, thats how the MAC-OSCriptEditionLocked, IsServiceInstalled and IsOSSupported comes.
                    var dashPropertyName = propertyName.Replace("_", "-");
                    propertyValue = jObject.GetValue(dashPropertyName);
                }

                // Primitive tokens are unwrapped to their CLR values. Objects and arrays are
                // returned as tokens.
                if (propertyValue is JValue value)
                {
                    propertyValue = value.Value;
                }
            }

            return propertyValue;
        }
        
        public static List<T> ToArray<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<List<T>>(jsonString);
        }
    }
}
