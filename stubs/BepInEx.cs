// Stand-in for BepInEx: the plugin base class and attribute, the config file and the logger.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public string GUID, Name;
        /// <summary>
        /// Version is ignored here; BepInEx keeps it on the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public ConfigFile Config;
        public ManualLogSource Logger;

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;
        public ManualLogSource(string source) => _source = source;
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description;
        public AcceptableValueBase AcceptableValues;
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) => (Description, AcceptableValues) = (description, acceptableValues);
    }

    public abstract class AcceptableValueBase { }

    public class AcceptableValueRange<T> : AcceptableValueBase
    {
        public T MinValue, MaxValue;
        /// <summary>
        /// The range is only stored in this stub, so values outside it are kept as read or set,
        /// while BepInEx clamps them into the range.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) => (MinValue, MaxValue) = (minValue, maxValue);
    }

    public class ConfigEntry<T>
    {
        internal ConfigFile _file;
        internal T _value;
        public ConfigDescription Description;
        public T Value { get => _value; set { _value = value; _file.Save(); } }
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _read = new();
        private readonly List<(string section, string description, string key, Func<object> value)> _entries = new();

        public ConfigFile(string path)
        {
            _path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (line.Contains(" = ")) _read[section + "." + line.Split('=')[0].Trim()] = line.Split('=')[1].Trim();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T> { _file = this, _value = defaultValue, Description = configDescription };
            if (_read.TryGetValue(section + "." + key, out string text))
                entry._value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            _entries.Add((section, configDescription.Description, key, () => entry._value));
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, _entries.GroupBy(e => e.section).SelectMany(g => new[] { $"[{g.Key}]" }
                .Concat(g.SelectMany(e => new[] { "", "## " + e.description, e.key + " = " + Convert.ToString(e.value(), CultureInfo.InvariantCulture) })).Append("")));
        }
    }
}
