// Stand-in for PlayFab.Json (the SDK's JSON wrapper, serializer strategies and JsonProperty), handing on to Newtonsoft.Json.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using NS = Newtonsoft.Json.Serialization;

namespace PlayFab.Json {
    /// <summary>Names the JSON key of a field or property.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonProperty : Attribute { public string PropertyName; }

    public interface IJsonSerializerStrategy {
        bool TrySerializeNonPrimitiveObject(object input, out object output);
        object DeserializeObject(object value, Type type);
    }

    /// <summary>Newtonsoft's defaults with JsonWrapper's settings; subclass to change how the top-level object is handled.</summary>
    public class PocoJsonSerializerStrategy : IJsonSerializerStrategy {
        public virtual bool TrySerializeNonPrimitiveObject(object input, out object output) { output = input; return true; }

        public virtual object DeserializeObject(object value, Type type) {
            return value is JToken token ? token.ToObject(type, JsonWrapper.Serializer) : Convert.ChangeType(value, type);
        }
    }

    /// <summary>
    /// Public fields and properties, keys from [JsonProperty(PropertyName)], enums by name (numbers are read too),
    /// lists and objects read into fresh instances (not appended to constructor defaults), date-like strings kept as strings.
    /// </summary>
    public static class JsonWrapper {
        class Resolver : NS.DefaultContractResolver {
            protected override NS.JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
                NS.JsonProperty property = base.CreateProperty(member, memberSerialization);
                JsonProperty named = member.GetCustomAttribute<JsonProperty>();
                if (named != null && named.PropertyName != null) property.PropertyName = named.PropertyName;
                return property;
            }
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings {
            ContractResolver = new Resolver(), ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None, Converters = { new StringEnumConverter() }
        };
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        public static string SerializeObject(object obj, object strategy) {
            if (strategy is IJsonSerializerStrategy s && s.TrySerializeNonPrimitiveObject(obj, out object output)) obj = output;
            return JsonConvert.SerializeObject(obj, Settings);
        }

        public static T DeserializeObject<T>(string json, object strategy) {
            if (strategy is IJsonSerializerStrategy s) return (T)s.DeserializeObject(JsonConvert.DeserializeObject<JToken>(json, Settings), typeof(T));
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }
}
