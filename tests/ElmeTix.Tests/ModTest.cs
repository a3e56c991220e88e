using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ElmeTix;
using TalveBex;
using Xunit;

// The mod keeps static state, and Harmony patches are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElmeTix.Tests
{
  /// <summary>
  /// A fresh game for each test: the mod loaded by the chainloader with its config in a folder of
  /// its own, the example's world, and the inventory window. Disposing quits the game.
  /// </summary>
  public abstract class ModTest : IDisposable
  {
    protected readonly string ConfigPath = Path.Combine(Path.GetTempPath(), "elmetix-" + Guid.NewGuid().ToString("N"));
    protected readonly CraftingStation Workbench, Forge;

    protected ModTest()
    {
      // What a game restart forgets: the remembered tabs and the measured settings.
      ((Dictionary<string, int>)typeof(CraftTabs).GetField("remembered", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
      BiomeTabs.ResetSettings();
      Localization.instance.SetLanguage("English");
      ZInput.GamepadActive = false;
      Host.Start(ConfigPath);
      (Workbench, Forge) = Host.BuildWorld();
      Host.NewGui();
    }

    public void Dispose()
    {
      Host.Stop();
      Directory.Delete(ConfigPath, true);
    }

    /// <summary>
    /// What the action writes to the console (the mod's log).
    /// </summary>
    internal static string Log(Action action)
    {
      TextWriter console = Console.Out;
      var log = new StringWriter();
      Console.SetOut(log);
      try { action(); }
      finally { Console.SetOut(console); }
      return log.ToString();
    }
  }
}
