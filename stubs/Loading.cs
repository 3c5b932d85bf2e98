// Stand-in for the game: loading mod folders (assemblies, Def XML, Keyed strings), mods and their
// settings, saving values, translation and the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using RimWorld;
using Verse;

namespace Verse
{
    public static class Log
    {
        private static readonly HashSet<int> usedKeys = new HashSet<int>();

        /// <summary>
        /// Goes to the console, where the game keeps messages in its own log.
        /// </summary>
        public static void Message(string text) => Console.WriteLine(text);

        public static void Warning(string text) => Console.WriteLine("Warning: " + text);

        public static void WarningOnce(string text, int key)
        {
            if (usedKeys.Add(key))
            {
                Warning(text);
            }
        }
    }

    public static class GenText
    {
        public static bool NullOrEmpty(this string text) => string.IsNullOrEmpty(text);

        public static string ToStringPercent(this float value) => (value * 100f).ToString("0", CultureInfo.InvariantCulture) + "%";
    }

    public struct TaggedString
    {
        private readonly string text;

        public TaggedString(string text)
        {
            this.text = text;
        }

        public static implicit operator string(TaggedString tagged) => tagged.text;

        public override string ToString() => text;
    }

    public static class Translator
    {
        internal static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        /// <summary>The loaded Keyed text with {0}, {1}… filled in; an unknown key comes back as itself.</summary>
        public static TaggedString Translate(this string key, params object[] args)
        {
            string text = keyed.TryGetValue(key, out string found) ? found : key;
            return new TaggedString(args.Length == 0 ? text : string.Format(CultureInfo.InvariantCulture, text, args));
        }
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    /// <summary>Keeps saved values in memory, one set of labelled values a key.</summary>
    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static Dictionary<string, string> values;
        private static readonly Dictionary<string, Dictionary<string, string>> saved = new Dictionary<string, Dictionary<string, string>>();

        public static void Save(IExposable obj, string key)
        {
            values = new Dictionary<string, string>();
            mode = LoadSaveMode.Saving;
            obj.ExposeData();
            saved[key] = values;
            mode = LoadSaveMode.Inactive;
        }

        public static void Load(IExposable obj, string key)
        {
            if (saved.TryGetValue(key, out values))
            {
                mode = LoadSaveMode.LoadingVars;
                obj.ExposeData();
                mode = LoadSaveMode.Inactive;
            }
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            // Every value is written here whatever forceSave says. The game leaves out a value
            // equal to defaultValue unless forceSave is set.
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.values[label] = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                value = Scribe.values.TryGetValue(label, out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            }
        }
    }

    public class ModContentPack
    {
        public readonly string RootDir;
        public readonly string Name;
        public readonly string PackageId;
        public readonly List<Assembly> assemblies = new List<Assembly>();

        public ModContentPack(string rootDir)
        {
            RootDir = rootDir;
            XmlDocument about = new XmlDocument();
            about.Load(Path.Combine(rootDir, "About", "About.xml"));
            Name = about.DocumentElement["name"].InnerText;
            PackageId = about.DocumentElement["packageId"].InnerText;
        }
    }

    public abstract class Mod
    {
        private ModSettings modSettings;

        protected Mod(ModContentPack content)
        {
            Content = content;
        }

        public ModContentPack Content { get; }

        internal string SettingsKey => Content.PackageId + "_" + modSettings.GetType().Name;

        /// <summary>Makes the settings object once and loads any values saved for it.</summary>
        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T { Mod = this };
                Scribe.Load(modSettings, SettingsKey);
            }

            // A later call with a different T throws InvalidCastException here, where the game
            // logs an error and returns null.
            return (T)modSettings;
        }
    }

    public abstract class ModSettings : IExposable
    {
        public Mod Mod;

        public virtual void ExposeData()
        {
        }

        /// <summary>
        /// Kept in memory for this process only, where the game writes the settings to a file.
        /// </summary>
        public void Write() => Scribe.Save(this, Mod.SettingsKey);
    }

    /// <summary>
    /// Starts the game's content: the game's own data in Core/ beside this assembly, then each mod
    /// folder. Assemblies are loaded and each Mod subclass is made with its pack, then the Def XML and
    /// Keyed strings are read and the [DefOf] fields filled.
    /// </summary>
    public static class ModLoader
    {
        private static readonly List<Action> pendingReferences = new List<Action>();

        public static List<Mod> LoadGame(params string[] modFolders)
        {
            string core = Path.Combine(AppContext.BaseDirectory, "Core");
            List<ModContentPack> packs = new[] { core }.Concat(modFolders).Select(f => new ModContentPack(f)).ToList();
            List<Mod> mods = new List<Mod>();
            foreach (ModContentPack pack in packs)
            {
                LoadAssemblies(pack);
                foreach (Type type in pack.assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
                {
                    mods.Add((Mod)Activator.CreateInstance(type, pack));
                }
            }

            foreach (ModContentPack pack in packs)
            {
                foreach (string file in XmlFiles(pack.RootDir, "Defs"))
                {
                    foreach (XmlElement node in Elements(LoadXml(file)))
                    {
                        Def def = (Def)ReadObject(node, TypeNamed(node.Name));
                        typeof(DefDatabase<>).MakeGenericType(def.GetType()).GetMethod("Add").Invoke(null, new object[] { def });
                    }
                }

                foreach (string file in XmlFiles(pack.RootDir, Path.Combine("Languages", "English", "Keyed")))
                {
                    foreach (XmlElement node in Elements(LoadXml(file)))
                    {
                        Translator.keyed[node.Name] = node.InnerText;
                    }
                }
            }

            pendingReferences.ForEach(resolve => resolve());
            pendingReferences.Clear();
            foreach (Type defOf in packs.SelectMany(p => p.assemblies).Append(typeof(Def).Assembly).SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(DefOf))))
            {
                foreach (FieldInfo field in defOf.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    // A [DefOf] field with no def of its name throws here, where the game logs an
                    // error instead.
                    field.SetValue(null, DefNamed(field.FieldType, field.Name));
                }
            }

            return mods;
        }

        /// <summary>An assembly already known by name is used as it is; otherwise it is read from the folder.</summary>
        private static void LoadAssemblies(ModContentPack pack)
        {
            string folder = Path.Combine(pack.RootDir, "Assemblies");
            foreach (string path in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.dll") : new string[0])
            {
                try
                {
                    pack.assemblies.Add(Assembly.Load(AssemblyName.GetAssemblyName(path)));
                }
                catch (FileNotFoundException)
                {
                    pack.assemblies.Add(Assembly.LoadFrom(path));
                }
            }
        }

        private static IEnumerable<string> XmlFiles(string root, string folder)
        {
            string path = Path.Combine(root, folder);
            return Directory.Exists(path) ? Directory.GetFiles(path, "*.xml", SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>();
        }

        private static XmlElement LoadXml(string file)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            return document.DocumentElement;
        }

        private static IEnumerable<XmlElement> Elements(XmlNode node) => node.ChildNodes.OfType<XmlElement>();

        private static Def DefNamed(Type defType, string defName)
        {
            return (Def)typeof(DefDatabase<>).MakeGenericType(defType).GetMethod("GetNamed").Invoke(null, new object[] { defName, true });
        }

        /// <summary>Finds a class by full name, or by short name in the game's namespaces.</summary>
        private static Type TypeNamed(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (string prefix in new[] { "", "Verse.", "RimWorld.", "Verse.AI." })
                {
                    Type type = assembly.GetType(prefix + name);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }

            throw new InvalidDataException("No class named " + name);
        }

        /// <summary>Makes the node's object (its Class attribute overriding the type) and fills its fields from the child elements.</summary>
        private static object ReadObject(XmlElement node, Type type)
        {
            if (node.HasAttribute("Class"))
            {
                type = TypeNamed(node.GetAttribute("Class"));
            }

            object obj = Activator.CreateInstance(type);
            foreach (XmlElement child in Elements(node))
            {
                FieldInfo field = type.GetField(child.Name, BindingFlags.Public | BindingFlags.Instance)
                    ?? throw new InvalidDataException(type.Name + " has no field " + child.Name);
                ReadValue(child, field.FieldType, value => field.SetValue(obj, value));
            }

            return obj;
        }

        /// <summary>Hands the node's value to set: def references once every def is loaded, the rest at once.</summary>
        private static void ReadValue(XmlElement node, Type type, Action<object> set)
        {
            string text = node.InnerText.Trim();
            if (typeof(Def).IsAssignableFrom(type))
            {
                pendingReferences.Add(() => set(DefNamed(type, text)));
            }
            else if (type == typeof(List<StatModifier>))
            {
                // Stats are written as <StatName>value</StatName>.
                set(Elements(node).Select(child => ReadStatModifier(child)).ToList());
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
                Type itemType = type.GetGenericArguments()[0];
                foreach (XmlElement item in Elements(node))
                {
                    int index = list.Add(null);
                    ReadValue(item, itemType, value => list[index] = value);
                }

                set(list);
            }
            else if (type == typeof(string))
            {
                set(text);
            }
            else if (type == typeof(Type))
            {
                set(TypeNamed(text));
            }
            else if (type == typeof(IntVec3))
            {
                set(IntVec3.FromString(text));
            }
            else if (type.IsEnum)
            {
                set(Enum.Parse(type, text));
            }
            else if (type.IsPrimitive)
            {
                set(Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
            }
            else
            {
                set(ReadObject(node, type));
            }
        }

        private static StatModifier ReadStatModifier(XmlElement node)
        {
            StatModifier modifier = new StatModifier { value = float.Parse(node.InnerText, CultureInfo.InvariantCulture) };
            pendingReferences.Add(() => modifier.stat = (StatDef)DefNamed(typeof(StatDef), node.Name));
            return modifier;
        }
    }
}
