/*
 * Exercises the seawater generator in a fresh example game per test. The facts cover where it
 * reserves ocean area when built and moved, a parameter its prototype refuses, how ticks and
 * direct generation fill its input buffer without touching statistics, that pausing stops it and
 * leaves ordinary generators alone, and that only one may be built.
 */
using System;
using Mafi;
using Mafi.Base;
using Mafi.Base.Prototypes.Machines.PowerGenerators;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Entities.Static;
using Mafi.Core.Products;
using Mafi.Core.Stats;
using Mafi.Core.Terrain;
using Mafi.Numerics;
using QuavaVik.Entities;
using QuavaVik.Example;

namespace QuavaVik.Tests {
  public class SeawaterGeneratorTests : IDisposable {
    /// <summary>
    /// xUnit creates a new instance for each fact, so every fact gets its own game, which Dispose
    /// releases.
    /// </summary>
    private readonly ExampleGame m_game = new ExampleGame();
    private readonly ProductProto m_seawater;
    private readonly ProductsManager m_products;
    private readonly FuelStatsCollector m_fuelStats;

    public SeawaterGeneratorTests() {
      m_seawater = m_game.Protos.GetOrThrow<ProductProto>(Ids.Products.Seawater);
      m_products = m_game.Resolver.Resolve<ProductsManager>();
      m_fuelStats = m_game.Resolver.Resolve<FuelStatsCollector>();
    }

    public void Dispose() => m_game.Dispose();

    /// <summary>
    /// Builds an expected rectangle from its corner tile and its size in tiles.
    /// </summary>
    private static RectangleTerrainArea2i Area(int x, int y, int w, int h) => new RectangleTerrainArea2i(new Tile2i(x, y), new RelTile2i(w, h));

    [Fact]
    public void BuildingSetsOceanAreasOnceAndMovingUpdatesThem() {
      var generator = m_game.BuildGenerator(new TileTransform(new Tile3i(100, 40, 2)));
      var reservations = m_game.Resolver.Resolve<StaticEntityOceanReservationManagerV2>();
      Assert.Equal(Area(83, 38, 3, 4), generator.OceanAreaRequired);
      Assert.Equal(generator.OceanAreaRequired, generator.OceanAreaDesired);
      Assert.Equal(Area(83, 38, 3, 4), reservations.Reserved[generator]);
      var state = generator.ReservedOceanAreaStateV2.Value;
      Assert.Same(generator, state.Entity);

      // Rotation 1 turns the footprint from 3 by 4 into 4 by 3. The generator's area and the
      // manager's record both follow, and the same state object is updated in place.
      m_game.Entities.Move(generator, new TileTransform(new Tile3i(120, 60, 2), 1));
      Assert.Equal(Area(119, 43, 4, 3), generator.OceanAreaRequired);
      Assert.Equal(Area(119, 43, 4, 3), reservations.Reserved[generator]);
      Assert.Same(state, generator.ReservedOceanAreaStateV2.Value);
      Assert.Equal(Area(119, 43, 4, 3), state.Area);
    }

    [Fact]
    public void ProtoRefusesAPositiveMinDepthOverride() {
      // The arguments carry a positive fractional height of 0.5, and construction must throw
      // ProtoBuilderException.
      Assert.Throws<ProtoBuilderException>(() => new SeawaterPowerGeneratorProto(new Mafi.Core.Factory.Machines.MachineProto.ID("Deep"),
        TestProtos.Strings("Deep"), TestProtos.Layout, null, 15.Mw(), 10, m_seawater.WithQuantity(10), null, null, 10, 20.Seconds(),
        DestroyReason.Crafted, ImmutableArray<AnimationParams>.Empty, default, new HeightTilesI(1), new HeightTilesI(7),
        new HeightTilesF(0.5f), new ThicknessTilesI(0), null));
    }

    [Fact]
    public void TicksKeepItFuelledAtFullOutputWithoutStatistics() {
      var generator = m_game.BuildGenerator(new TileTransform(new Tile3i(100, 40, 2)));
      // Each of three ticks asking for 12 MW gets all of it. Afterwards 120 units have been
      // created and 90 remain, so 30 were consumed.
      for (int i = 0; i < 3; i++) Assert.Equal(12.Mw(), m_game.Simulation.Tick(12.Mw()));
      Assert.Equal(90.Quantity(), generator.InputBuffer.Quantity);
      Assert.Equal(120.Quantity(), m_products.CreatedTotal(m_seawater));
      Assert.Equal(15.Mw(), generator.GetCurrentMaxGeneration(out bool canGenerate));
      Assert.True(canGenerate);
      // Even with zero demand, a tick still reports 100 kW.
      Assert.Equal(Electricity.FromKw(100), m_game.Simulation.Tick(Electricity.Zero));

      var stats = m_products.GetStats(m_seawater);
      // Burning seawater must leave fuel use, destroyed and used totals at zero.
      Assert.Equal((0, 0, 0), (m_fuelStats.FuelUsedTotal(m_seawater).Value, stats.DestroyedTotal.Value, stats.UsedTotal.Value));
    }

    [Fact]
    public void GeneratingRefillsToTwiceTheInputFirst() {
      var generator = m_game.BuildGenerator(new TileTransform(new Tile3i(100, 40, 2)));
      // A direct 1 MW request is met in full. With 20 units created and 10 left, the buffer was
      // filled to 20 and then 10 were burned.
      Assert.Equal(1.Mw(), generator.GenerateAsMuchAs(1.Mw(), 15.Mw()));
      Assert.Equal(10.Quantity(), generator.InputBuffer.Quantity);
      Assert.Equal(20.Quantity(), m_products.CreatedTotal(m_seawater));
    }

    [Fact]
    public void PausedGeneratorAndOtherGeneratorsAreLeftAlone() {
      var generator = m_game.BuildGenerator(new TileTransform(new Tile3i(100, 40, 2)));
      generator.SetPaused(true);
      var other = (ElectricityGeneratorFromProduct)m_game.Entities.TryAdd(TestProtos.Generator("Other", m_seawater), default);
      // The seawater generator is paused and the other one is empty, so nothing is generated and
      // no seawater is created for either buffer.
      Assert.Equal(Electricity.Zero, m_game.Simulation.Tick(12.Mw()));
      Assert.Equal((0, 0), (generator.InputBuffer.Quantity.Value, other.InputBuffer.Quantity.Value));
      Assert.Equal(Quantity.Zero, m_products.CreatedTotal(m_seawater));

      ((ProductBuffer)other.InputBuffer).StoreAsMuchAs(3.Quantity());
      // Holding 3 units, the other generator yields its 1 MW rating and keeps 1, so it burned 2. A
      // zero-demand tick then gives nothing.
      Assert.Equal(1.Mw(), m_game.Simulation.Tick(12.Mw()));
      Assert.Equal(Electricity.Zero, m_game.Simulation.Tick(Electricity.Zero));
      Assert.Equal(1.Quantity(), other.InputBuffer.Quantity);
    }

    [Fact]
    public void OtherProductsAndReasonsStillReachTheStatistics() {
      var diesel = TestProtos.Product("Product_Diesel");
      m_fuelStats.ReportFuelUseAndDestroy(diesel, 5.Quantity(), FuelUsedBy.PowerGenerator);
      Assert.Equal((5, 5, 5), (m_fuelStats.FuelUsedTotal(diesel).Value, m_products.GetStats(diesel).DestroyedTotal.Value, m_products.GetStats(diesel).UsedTotal.Value));

      var stats = m_products.GetStats(m_seawater);
      // Seawater destroyed or used by a machine is not counted, while the Cleared reason below
      // reaches both totals.
      stats.ProductDestroyed(4.Quantity(), DestroyReason.DestroyedByMachine);
      stats.Ϝ_RecordUsage(4.Quantity(), DestroyReason.DestroyedByMachine);
      Assert.Equal((0, 0), (stats.DestroyedTotal.Value, stats.UsedTotal.Value));
      m_products.ProductDestroyed(m_seawater, 3.Quantity(), DestroyReason.Cleared);
      Assert.Equal((3, 3), (stats.DestroyedTotal.Value, stats.UsedTotal.Value));
    }

    [Fact]
    public void OnlyOneGeneratorIsAllowed() {
      Assert.NotNull(m_game.BuildGenerator(new TileTransform(new Tile3i(100, 40, 2))));
      // A second seawater generator is refused, while a machine that is not unique can be added
      // twice at the same default transform.
      Assert.Null(m_game.BuildGenerator(new TileTransform(new Tile3i(200, 40, 2))));
      var machine = TestProtos.Machine("Assembler");
      Assert.False(machine.IsUnique);
      Assert.NotNull(m_game.Entities.TryAdd(machine, default));
      Assert.NotNull(m_game.Entities.TryAdd(machine, default));
    }
  }
}
