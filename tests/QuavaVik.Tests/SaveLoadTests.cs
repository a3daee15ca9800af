/*
 * Round-trips a seawater generator through save and load in the example game. SaveAndLoad builds
 * one, saves it, loads it under a given save version and asserts what every version must keep, and
 * each fact then adds its own checks for that version.
 */
using HarmonyLib;
using Mafi;
using Mafi.Core.Entities.Static;
using Mafi.Numerics;
using QuavaVik.Entities;
using QuavaVik.Example;

namespace QuavaVik.Tests {
  public class SaveLoadTests {
    private static SeawaterPowerGenerator SaveAndLoad(int saveVersion, out SeawaterPowerGenerator saved) {
      using var game = new ExampleGame();
      saved = game.BuildGenerator(new TileTransform(new Tile3i(100, 40, 2), 1));
      var loaded = game.Load<SeawaterPowerGenerator>(ExampleGame.Save(saved), saveVersion);
      Assert.NotSame(saved, loaded);
      // Reads the private field by reflection, because the loaded generator must hold the
      // resolver's own reservation manager.
      Assert.Same(game.Resolver.Resolve<StaticEntityOceanReservationManagerV2>(), AccessTools.Field(typeof(SeawaterPowerGenerator), "m_reservationManager").GetValue(loaded));
      Assert.Equal(saved.OceanAreaRequired, loaded.OceanAreaRequired);
      Assert.Equal(saved.OceanAreaDesired, loaded.OceanAreaDesired);
      // The reservation state must point back at the loaded copy, not the saved one.
      Assert.Same(loaded, loaded.ReservedOceanAreaStateV2.Value.Entity);
      return loaded;
    }

    [Fact]
    public void LoadedGeneratorKeepsItsOceanDataAndPrototype() {
      var loaded = SaveAndLoad(ExampleGame.SaveVersion, out var saved);
      Assert.Equal(saved.OceanAreaBlocked, loaded.OceanAreaBlocked);
      Assert.NotSame(saved.ReservedOceanAreaStateV2.Value, loaded.ReservedOceanAreaStateV2.Value);
      Assert.Equal(saved.ReservedOceanAreaStateV2.Value.Area, loaded.ReservedOceanAreaStateV2.Value.Area);
      Assert.Equal(-2f, loaded.MinDepthOverride.Value.Value);
    }

    [Fact]
    public void SaveOlderThan263LoadsWithoutTheOceanFields() {
      var loaded = SaveAndLoad(262, out _);
      Assert.Equal(1, loaded.ReservedOceanAreaStateV2.Value.ReinitializedCount);
    }
  }
}
