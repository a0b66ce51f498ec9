/*
 * Stand-in for MelonLoader, the mod loader that hosts the mod: the mod base class, its logger, the
 * MelonInfo attribute the loader looks for, and preferences kept in a plain text file under
 * UserData/ in the current folder ("[Category]" lines, then "Identifier = value" lines).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        /// <summary>
        /// Version and author are taken but not kept, whereas MelonLoader's attribute exposes them
        /// as Version and Author.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
        }

        public Type SystemType { get; }
        public string Name { get; }
    }

    public abstract class MelonMod
    {
        protected MelonMod()
        {
            // The name comes from the assembly's MelonInfo, as the loader tags the mod's lines with it.
            string name = GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>()?.Name ?? GetType().Name;
            LoggerInstance = new MelonLogger.Instance(name);
            HarmonyInstance = new HarmonyLib.Harmony(GetType().Assembly.GetName().Name);
        }

        public MelonLogger.Instance LoggerInstance { get; }
        public HarmonyLib.Harmony HarmonyInstance { get; }

        public virtual void OnInitializeMelon()
        {
        }
    }

    public static class MelonLogger
    {
        public sealed class Instance
        {
            private readonly string _name;

            public Instance(string name)
            {
                _name = name;
            }

            public void Msg(string text)
            {
                Console.WriteLine("[" + _name + "] " + text);
            }

            public void Warning(string text)
            {
                Console.WriteLine("[" + _name + "] [Warning] " + text);
            }
        }
    }

    /// <summary>
    /// MelonLoader keeps this file as TOML, with strings quoted; this stub writes bare values and
    /// reads back only section headers and key = value lines, skipping anything else.
    /// </summary>
    public static class MelonPreferences
    {
        private static readonly string FilePath = Path.Combine("UserData", "MelonPreferences.cfg");
        private static readonly List<MelonPreferences_Category> _categories = new List<MelonPreferences_Category>();

        public static MelonPreferences_Category GetCategory(string identifier)
        {
            return _categories.Find(c => c.Identifier == identifier);
        }

        public static MelonPreferences_Category CreateCategory(string identifier, string displayName)
        {
            MelonPreferences_Category category = new MelonPreferences_Category(identifier);
            _categories.Add(category);
            return category;
        }

        // Writes every category over what the file held, keeping the file's other categories.
        public static void Save()
        {
            Dictionary<string, Dictionary<string, string>> saved = Load();
            foreach (MelonPreferences_Category category in _categories)
            {
                if (!saved.TryGetValue(category.Identifier, out Dictionary<string, string> values))
                {
                    saved[category.Identifier] = values = new Dictionary<string, string>();
                }
                foreach (KeyValuePair<string, Func<string>> entry in category.Entries)
                {
                    values[entry.Key] = entry.Value();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using StreamWriter writer = new StreamWriter(FilePath);
            foreach (KeyValuePair<string, Dictionary<string, string>> category in saved)
            {
                writer.WriteLine("[" + category.Key + "]");
                foreach (KeyValuePair<string, string> value in category.Value)
                {
                    writer.WriteLine(value.Key + " = " + value.Value);
                }
            }
        }

        internal static Dictionary<string, Dictionary<string, string>> Load()
        {
            Dictionary<string, Dictionary<string, string>> saved = new Dictionary<string, Dictionary<string, string>>();
            if (!File.Exists(FilePath))
            {
                return saved;
            }
            Dictionary<string, string> values = null;
            foreach (string raw in File.ReadAllLines(FilePath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    saved[line.Substring(1, line.Length - 2)] = values = new Dictionary<string, string>();
                }
                else if (values != null && eq > 0)
                {
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return saved;
        }
    }

    public sealed class MelonPreferences_Category
    {
        // Each entry's current value as the file writes it, by identifier.
        internal readonly Dictionary<string, Func<string>> Entries = new Dictionary<string, Func<string>>();

        internal MelonPreferences_Category(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }

        // Starts from the saved value when the file holds one for this identifier.
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName, string description)
        {
            MelonPreferences_Entry<T> entry = new MelonPreferences_Entry<T> { Value = defaultValue };
            if (MelonPreferences.Load().TryGetValue(Identifier, out Dictionary<string, string> values)
                && values.TryGetValue(identifier, out string text))
            {
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            Entries[identifier] = () => entry.Value is bool b
                ? (b ? "true" : "false")
                : Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
            return entry;
        }
    }

    public sealed class MelonPreferences_Entry<T>
    {
        public T Value { get; set; }
    }
}
