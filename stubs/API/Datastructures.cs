// Stand-in of the game's attribute trees and JSON wrapper: only what the mods call.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Vintagestory.API.Datastructures
{
    public interface IAttribute
    {
        object GetValue();
    }

    public class ValueAttribute<T>(T value) : IAttribute
    {
        public T value = value;
        public object GetValue() => value;
    }

    public interface ITreeAttribute : IAttribute
    {
        IAttribute GetAttribute(string key);
        void SetAttribute(string key, IAttribute value);
        ITreeAttribute GetTreeAttribute(string key) => GetAttribute(key) as ITreeAttribute;
        T Get<T>(string key, T defaultValue) => GetAttribute(key)?.GetValue() is T value ? value : defaultValue;
        void Set<T>(string key, T value) => SetAttribute(key, new ValueAttribute<T>(value));
        int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        void SetInt(string key, int value) => Set(key, value);
        float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        void SetFloat(string key, float value) => Set(key, value);
        bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue);
        void SetBool(string key, bool value) => Set(key, value);
        double GetDouble(string key, double defaultValue = 0) => Get(key, defaultValue);
        float? TryGetFloat(string key) => GetAttribute(key)?.GetValue() as float?;
        /// <summary>
        /// Does nothing in this stub; in the game it marks that path of a watched tree so the
        /// change is sent to clients.
        /// </summary>
        void MarkPathDirty(string path) { }
    }

    public class TreeAttribute : Dictionary<string, IAttribute>, ITreeAttribute
    {
        public IAttribute GetAttribute(string key) => this.GetValueOrDefault(key);
        public void SetAttribute(string key, IAttribute value) => this[key] = value;
        public object GetValue() => this;
    }

    public class JsonObject(JToken token)
    {
        public JToken Token => token;
        public JsonObject this[string key] => new(token?[key]);
        public float AsFloat(float defaultValue = 0) => token == null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<float>();
    }
}
