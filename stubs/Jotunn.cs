// Stand-in for Jotunn, the modding library the mod is built on, which cannot be had here: its log,
// the network-compatibility attribute, PNG loading and the mod's translations.
using System;
using System.Text.Json;
using UnityEngine;

namespace Jotunn
{
  public static class Main
  {
    public const string ModGuid = "com.jotunn.jotunn";
  }

  /// <summary>
  /// Writes to the console with the level, as the BepInEx console shows it.
  /// </summary>
  public static class Logger
  {
    public static void LogInfo(object data) => Console.WriteLine("[Info   : Jotunn] " + data);

    public static void LogWarning(object data) => Console.WriteLine("[Warning: Jotunn] " + data);
  }
}

namespace Jotunn.Utils
{
  public enum CompatibilityLevel { NotEnforced }

  public enum VersionStrictness { None }

  [AttributeUsage(AttributeTargets.Class)]
  public class NetworkCompatibilityAttribute : Attribute
  {
    public CompatibilityLevel EnforceModOnClients { get; }
    public VersionStrictness EnforceSameVersion { get; }

    public NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness)
    {
      EnforceModOnClients = level;
      EnforceSameVersion = strictness;
    }
  }

  public static class AssetUtils
  {
    static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

    /// <summary>
    /// A texture sized from the PNG's IHDR chunk; null for bytes that are no PNG.
    /// </summary>
    public static Texture2D LoadImage(byte[] data)
    {
      if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(PngSignature)
          || System.Text.Encoding.ASCII.GetString(data, 12, 4) != "IHDR") return null;
      return new Texture2D(BigEndian(data, 16), BigEndian(data, 20));
    }

    static int BigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
  }
}

namespace Jotunn.Entities
{
  public class CustomLocalization
  {
    /// <summary>
    /// A flat JSON object of token (without $) to text, added to the game's words of that language.
    /// </summary>
    public void AddJsonFile(string language, string content)
    {
      using (JsonDocument json = JsonDocument.Parse(content))
        foreach (JsonProperty word in json.RootElement.EnumerateObject())
          Localization.instance.AddWord(language, word.Name, word.Value.GetString());
    }
  }
}

namespace Jotunn.Managers
{
  public class LocalizationManager
  {
    readonly Entities.CustomLocalization localization = new Entities.CustomLocalization();

    public static LocalizationManager Instance { get; } = new LocalizationManager();

    public Entities.CustomLocalization GetLocalization() => localization;
  }
}
