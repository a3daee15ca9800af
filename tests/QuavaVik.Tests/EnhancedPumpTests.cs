/*
 * Tests a pump entity that burns seawater for electricity inside an ExampleGame, whose resolver
 * supplies the electricity manager and the seawater proto. The tests attach seawater buffers to a
 * machine, tick the simulation with a power demand, and check the output and the remaining buffer
 * quantities. They also cover how pausing stops generation and the ten-unit readiness threshold.
 * The last test drives ElectricityGeneratorPatch, which gives a generator only to machines with a
 * matching proto id.
 */
using System;
using System.Linq;
using Mafi;
using Mafi.Base;
using Mafi.Base.Prototypes.Machines;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.ElectricPower;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using QuavaVik.Entities;
using QuavaVik.Example;
using QuavaVik.Patches;

namespace QuavaVik.Tests {
  public class EnhancedPumpTests : IDisposable {
    /// <summary>
    /// The override of EntityType to EnhancedOceanPump is what the casts after TryAdd rely on.
    /// </summary>
    private sealed class EnhancedPumpProto : OceanWaterPumpProto {
      public EnhancedPumpProto() : base(new Proto.ID("EVVANOR_EnhancedOceanPump"), TestProtos.Strings("Pump"), TestProtos.Layout, null) { }
      public override Type EntityType => typeof(EnhancedOceanPump);
    }

    private readonly ExampleGame m_game = new ExampleGame();
    private readonly ElectricityManager m_grid;
    private readonly ProductProto m_seawater;

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own game, which Dispose
    /// releases.
    /// </summary>
    public EnhancedPumpTests() {
      m_grid = m_game.Resolver.Resolve<ElectricityManager>();
      m_seawater = m_game.Protos.GetOrThrow<ProductProto>(Ids.Products.Seawater);
    }

    public void Dispose() => m_game.Dispose();

    /// <summary>
    /// Each buffer holds up to 1000 seawater. It is returned so the test can read or refill it
    /// after ticks.
    /// </summary>
    private ProductBuffer AddBuffer(Machine machine, int quantity) {
      var buffer = new ProductBuffer(1000.Quantity(), m_seawater);
      buffer.StoreAsMuchAs(quantity.Quantity());
      machine.Buffers.Add(buffer);
      return buffer;
    }

    [Fact]
    public void PumpRegistersOnceAndBurns100FromTheFirstFullBuffer() {
      var pump = (EnhancedOceanPump)m_game.Entities.TryAdd(new EnhancedPumpProto(), default);
      // A null grid leaves no generator. Registering twice with the same grid must still yield
      // exactly one grid generator.
      pump.RegisterGenerator(null);
      Assert.Null(pump.ElectricityGenerator);
      pump.RegisterGenerator(m_grid);
      pump.RegisterGenerator(m_grid);
      Assert.Same(pump, Assert.Single(m_grid.Generators).Entity);

      var first = AddBuffer(pump, 60);
      var second = AddBuffer(pump, 150);
      // A 20 MW demand yields only 15 MW. The 60-unit buffer is left alone, and 100 is taken from
      // the 150-unit one, leaving 50.
      Assert.Equal(15.Mw(), m_game.Simulation.Tick(20.Mw()));
      Assert.Equal((60, 50), (first.Quantity.Value, second.Quantity.Value));
      // With 60 and 50 left in the buffers, the next tick produces nothing.
      Assert.Equal(Electricity.Zero, m_game.Simulation.Tick(20.Mw()));
      // The refill brings the second buffer back to 100. Pausing must still zero both the tick
      // output and the maximum capacity, leaving the 100 unspent.
      second.StoreAsMuchAs(50.Quantity());
      pump.SetPaused(true);
      Assert.Equal(Electricity.Zero, m_game.Simulation.Tick(20.Mw()));
      Assert.Equal(Electricity.Zero, pump.MaxGenerationCapacity);
      Assert.Equal(100.Quantity(), second.Quantity);
    }

    [Fact]
    public void PumpIsNotReadyBelowTenSeawater() {
      var pump = (EnhancedOceanPump)m_game.Entities.TryAdd(new EnhancedPumpProto(), default);
      // Nine units is one short of the ten needed, so the pump reports zero generation and cannot
      // generate.
      AddBuffer(pump, 9);
      Assert.Equal(Electricity.Zero, pump.GetCurrentMaxGeneration(out bool canGenerate));
      Assert.False(canGenerate);
    }

    [Fact]
    public void PatchGivesEnhancedPumpMachinesA500KwSeawaterGenerator() {
      // The patch must be initialized with the resolver and protos before Postfix runs. The
      // Assembler gets no generator, so Single sees only the T2 pump's generator, with priority 5.
      ElectricityGeneratorPatch.Initialize(m_game.Resolver, m_game.Protos);
      var machine = (Machine)m_game.Entities.TryAdd(TestProtos.Machine("EVVANOR_EnhancedOceanPump_T2"), default);
      ElectricityGeneratorPatch.Postfix((Machine)m_game.Entities.TryAdd(TestProtos.Machine("Assembler"), default));
      ElectricityGeneratorPatch.Postfix(machine);
      var registrator = Assert.Single(m_grid.Generators);
      Assert.Equal(5, registrator.Priority);
      Assert.Same(registrator, registrator.Entity.ElectricityGenerator);
      Assert.Equal(machine.Id, registrator.Entity.Id);

      // Nine units give nothing. Adding one to reach ten gives 500 kW under a 1 MW demand, and
      // pausing drops the output back to zero.
      var buffer = AddBuffer(machine, 9);
      Assert.Equal(Electricity.Zero, m_game.Simulation.Tick(1.Mw()));
      buffer.StoreAsMuchAs(1.Quantity());
      Assert.Equal(500.Kw(), m_game.Simulation.Tick(1.Mw()));
      machine.SetPaused(true);
      Assert.Equal(Electricity.Zero, m_game.Simulation.Tick(1.Mw()));
    }
  }
}
