// Stand-in for BepInEx, the game's plug-in loader, which cannot be had here: the plug-in
// attributes, the config folder and cfg files, and the chainloader's part that loads plug-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
  [AttributeUsage(AttributeTargets.Class)]
  public class BepInPlugin : Attribute
  {
    public string GUID { get; }
    public string Name { get; }
    public string Version { get; }

    public BepInPlugin(string guid, string name, string version)
    {
      GUID = guid;
      Name = name;
      Version = version;
    }
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class BepInDependency : Attribute
  {
    public string DependencyGUID { get; }

    public BepInDependency(string guid) => DependencyGUID = guid;
  }

  public static class Paths
  {
    /// <summary>
    /// The BepInEx/config folder; the host sets it.
    /// </summary>
    public static string ConfigPath { get; set; }
  }

  public class PluginInfo
  {
    public BepInPlugin Metadata { get; set; }
    public BaseUnityPlugin Instance { get; set; }
  }

  public abstract class BaseUnityPlugin : MonoBehaviour
  {
    /// <summary>
    /// &lt;ConfigPath&gt;/&lt;GUID&gt;.cfg
    /// </summary>
    public ConfigFile Config { get; }

    protected BaseUnityPlugin()
    {
      BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
      Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
    }
  }
}

namespace BepInEx.Bootstrap
{
  public static class Chainloader
  {
    /// <summary>
    /// Every loaded plug-in by GUID.
    /// </summary>
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

    /// <summary>
    /// Registers every plug-in class of the assembly and adds it to a GameObject, which runs its
    /// Awake, as at game start.
    /// </summary>
    public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
    {
      var manager = new GameObject("BepInEx_Manager");
      var loaded = new List<BaseUnityPlugin>();
      foreach (Type type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)))
      {
        BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
        if (metadata == null) continue;
        var info = new PluginInfo { Metadata = metadata };
        PluginInfos[metadata.GUID] = info;
        info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
        loaded.Add(info.Instance);
      }
      return loaded;
    }
  }
}

namespace BepInEx.Configuration
{
  /// <summary>
  /// An ini-like file: [Section], "## description", "Key = Value". Values found in the file win over
  /// the defaults; the file is written again with every bound entry whenever one is bound or set.
  /// </summary>
  public class ConfigFile
  {
    readonly string path;
    readonly Dictionary<string, string> fileValues = new Dictionary<string, string>();
    readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

    public event EventHandler SettingChanged;

    public ConfigFile(string path)
    {
      this.path = path;
      if (!File.Exists(path)) return;
      string section = "";
      foreach (string raw in File.ReadAllLines(path))
      {
        string line = raw.Trim();
        int eq = line.IndexOf('=');
        if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
        else if (!line.StartsWith("#") && eq > 0) fileValues[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
      }
    }

    /// <summary>
    /// Binding a key that is bound already gives that entry.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
      ConfigEntry<T> bound = entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key);
      if (bound != null) return bound;
      var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
      if (fileValues.TryGetValue(section + "\n" + key, out string text))
      {
        // A value that can't be read keeps the default.
        try { entry.BoxedValue = typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException) { }
      }
      entries.Add(entry);
      Save();
      return entry;
    }

    internal void Changed()
    {
      Save();
      SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    void Save()
    {
      var text = new StringBuilder();
      foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section))
      {
        text.AppendLine("[" + section.Key + "]");
        foreach (ConfigEntryBase e in section)
        {
          text.AppendLine().AppendLine("## " + e.Description);
          text.AppendLine("# Setting type: " + e.DefaultValue.GetType().Name);
          text.AppendLine("# Default value: " + e.DefaultValue);
          text.AppendLine(e.Key + " = " + e.BoxedValue);
        }
        text.AppendLine();
      }
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllText(path, text.ToString());
    }
  }

  public abstract class ConfigEntryBase
  {
    internal string Section, Key, Description;
    internal object DefaultValue;

    internal abstract object BoxedValue { get; set; }
  }

  public sealed class ConfigEntry<T> : ConfigEntryBase
  {
    readonly ConfigFile file;
    T value;

    internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
    {
      this.file = file;
      Section = section;
      Key = key;
      Description = description;
      DefaultValue = defaultValue;
      value = defaultValue;
    }

    /// <summary>
    /// Setting a new value saves the file and raises its SettingChanged.
    /// </summary>
    public T Value
    {
      get => value;
      set
      {
        if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
        this.value = value;
        file.Changed();
      }
    }

    internal override object BoxedValue { get => value; set => this.value = (T)value; }
  }
}
