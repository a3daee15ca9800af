using HarmonyLib;
using Mafi.Core.Entities.Static;
using QuavaVik.Entities;

namespace QuavaVik.Patches {
  /// <summary>
  /// Harmony patch to make SeawaterPowerGeneratorProto unique (singleton).
  /// Overrides IsUnique to return true for our proto type.
  /// </summary>
  [HarmonyPatch(typeof(StaticEntityProto), "IsUnique", MethodType.Getter)]
  public static class StaticEntityProto_IsUnique_Patch {
    /// <summary>
    /// Returning false skips the original getter so the forced true is what callers see; every
    /// other proto keeps its own value.
    /// </summary>
    public static bool Prefix(StaticEntityProto __instance, ref bool __result) {
      if (__instance is SeawaterPowerGeneratorProto) {
        __result = true;
        return false; // Skip original implementation
      }
      return true; // Continue with original
    }
  }
}
