/*
 * Writes one startup message to the game log.
 */
using Mafi;
using HarmonyLib;
using Mafi.Core.Factory.ElectricPower;

namespace QuavaVik.Patches {
  // Simple initializer for the mod
  public class SimplePatch {
    public static void Initialize(IElectricityGeneratorRegistratorFactory factory) {
      Log.Info("[QuavaVik] Seawater power generator mod initialized!");
    }
  }
}
