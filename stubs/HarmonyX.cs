// Stand-in for the one call of BepInEx's Harmony fork (HarmonyX) that the mod makes, which is not
// served here: UnpatchSelf, handed on to Lib.Harmony's UnpatchAll for the instance's own id.
namespace HarmonyLib
{
  public static class HarmonyXExtensions
  {
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
  }
}
