/*
 * Before the InspectorsManager constructor runs, this replaces the mod collection it receives. The
 * new collection leaves out each mod whose runtime type is exactly ModDefinition.
 */
using System;
using System.Linq;
using HarmonyLib;
using Mafi;
using Mafi.Core.Mods;
using Mafi.Unity.Ui;

namespace QuavaVik.Patches {
  // Hides this mod from the mods passed to the inspectors manager
  [HarmonyPatch]
  public class InspectorsManagerPatch {
    /// <summary> Constructor of InspectorsManager. </summary>
    [HarmonyPatch(
      typeof(InspectorsManager),
      MethodType.Constructor,
      new Type[] {
        typeof(AllImplementationsOf<IMod>),
        typeof(Mafi.Unity.Audio.AudioDb),
        typeof(Mafi.Unity.InputControl.CursorPickingManager),
        typeof(DependencyResolver),
        typeof(Mafi.Unity.UiStatic.Cursors.CursorManager),
        typeof(Mafi.Unity.IUnityInputMgr)
      }
    )]
    [HarmonyPrefix]
    public static void Prefix(ref AllImplementationsOf<IMod> allMods) {
      // A null collection is passed through unchanged.
      if (allMods == null) { return; }

      // The comparison is on exact type, so subclasses of ModDefinition stay in the list.
      IMod[] filteredMods = allMods.Implementations.Where(mod => mod.GetType() != typeof(ModDefinition)).ToArray();
      // Builds a fresh collection from the filtered array through its constructor and hands that
      // to the original constructor.
      allMods = Activator.CreateInstance(typeof(AllImplementationsOf<IMod>), new object[] { filteredMods }) as AllImplementationsOf<IMod>;
    }
  }
}
