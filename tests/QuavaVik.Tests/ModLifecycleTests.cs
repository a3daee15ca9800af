/*
 * Checks that loading the example game registers a seawater generator proto with the expected
 * numbers, layout and placement limits. It also checks that the mod's Harmony patches last only
 * until the game is disposed. A second Harmony instance patches the same getter, so the test can
 * prove that Dispose removes only the mod's own prefix and leaves foreign patches alone.
 */
using HarmonyLib;
using Mafi;
using Mafi.Base;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Terrain;
using QuavaVik.Example;

namespace QuavaVik.Tests {
  public class ModLifecycleTests {
    /// <summary>
    /// This is the getter of StaticEntityProto.IsUnique, which the mod prefixes while loaded. The
    /// test watches it to observe patching.
    /// </summary>
    private static readonly System.Reflection.MethodInfo s_isUnique = AccessTools.PropertyGetter(typeof(StaticEntityProto), "IsUnique");

    [Fact]
    public void LoadingRegistersTheGeneratorAndPatchesUntilDisposed() {
      var game = new ExampleGame();
      var proto = game.GeneratorProto;
      // The proto produces 15 MW at priority 10 and consumes 10 seawater every 20 seconds.
      Assert.Equal(15.Mw(), proto.OutputElectricity);
      Assert.Equal(10, proto.GenerationPriority);
      Assert.Equal(Ids.Products.Seawater.Value, proto.InputProduct.Product.Id.Value);
      Assert.Equal(10.Quantity(), proto.InputProduct.Quantity);
      Assert.Equal(20.Seconds(), proto.Duration);
      Assert.Same(Costs.Machines.DieselGenerator, proto.Costs.Template);
      Assert.Equal(Ids.ToolbarCategories.Water, Assert.Single(proto.Graphics.Categories).Id);
      // The reserved ocean area is a rectangle given relative to the entity's origin.
      Assert.Equal(new RectangleTerrainArea2iRelative(new RelTile2i(-17, -2), new RelTile2i(3, 4)), proto.ReservedOceanArea);
      Assert.Equal((1, 7, -2f, 0), (proto.MinGroundHeight.Value, proto.MaxGroundHeight.Value, proto.MinDepthOverride.Value.Value, proto.MaxHeightOverride.Value.Value));
      var tiles = proto.Layout.Tiles;
      Assert.Contains(new LayoutTile(new RelTile2i(0, 1), new LayoutTokenSpec(-7, -4, LayoutTileConstraint.Ocean)), tiles);
      Assert.Contains(new LayoutTile(new RelTile2i(1, 2), new LayoutTokenSpec(-6, -3, LayoutTileConstraint.None)), tiles);
      Assert.Contains(new LayoutTile(new RelTile2i(7, 1), new LayoutTokenSpec(-5, 2, LayoutTileConstraint.None, null, null, 0)), tiles);

      var other = new Harmony("tests.other");
      other.Patch(s_isUnique, prefix: new HarmonyMethod(typeof(ModLifecycleTests), nameof(OtherPrefix)));
      Assert.Contains(Harmony.GetPatchInfo(s_isUnique).Prefixes, p => p.owner == "com.evvanor.seawaterpower");

      game.Dispose();
      var left = Harmony.GetPatchInfo(s_isUnique).Prefixes;
      // The patch list is read before the foreign patch is removed, and removing it keeps that
      // patch from leaking into other tests.
      other.UnpatchAll(other.Id);
      Assert.Equal("tests.other", Assert.Single(left).owner);
      // No patched method in the process may still list the mod's Harmony id as an owner.
      Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains("com.evvanor.seawaterpower"));
    }

    /// <summary>
    /// The body is empty because only the presence of a second owner's prefix matters.
    /// </summary>
    private static void OtherPrefix() { }
  }
}
