// The start: plays the game's part with the mod. Loads it, builds its generator, runs, saves, loads
// and inspects it, then unloads the mod.
using System;
using HarmonyLib;
using Mafi;
using Mafi.Base;
using Mafi.Core.Entities.Static;
using Mafi.Core.Products;
using Mafi.Core.Stats;
using Mafi.Numerics;
using QuavaVik.Entities;
using QuavaVik.Example;

// The constructor loads and initializes the mod before anything else runs, so every later line
// depends on the services it resolves.
var game = new ExampleGame();
// TryAdd passes a new generator to the ocean reservation manager, which sets up its ocean area
// data before OceanAreaRequired is printed below.
var generator = game.BuildGenerator(new TileTransform(new Tile3i(100, 40, 2)));
Console.WriteLine($"Built #{generator.Id.Value} {generator.DefaultTitle}: ocean area {generator.OceanAreaRequired}, unique: {game.GeneratorProto.IsUnique}");

// Each of the three ticks asks the grid for the same 12 MW, and prints what the generators
// supplied and how much seawater is buffered.
var demand = 12.Mw();
for (int tick = 1; tick <= 3; tick++)
  Console.WriteLine($"Tick {tick}: generated {game.Simulation.Tick(demand)} of {demand}, seawater in buffer {generator.InputBuffer.Quantity}");

var seawater = game.Protos.GetOrThrow<ProductProto>(Ids.Products.Seawater);
var products = game.Resolver.Resolve<ProductsManager>();
var stats = products.GetStats(seawater);
Console.WriteLine($"Seawater: fuel used {game.Resolver.Resolve<FuelStatsCollector>().FuelUsedTotal(seawater)}, destroyed {stats.DestroyedTotal}, used {stats.UsedTotal}, created {products.CreatedTotal(seawater)}");

// TryAdd refuses the second building and returns null only when the generator proto reports
// IsUnique, and otherwise builds it.
var second = game.BuildGenerator(new TileTransform(new Tile3i(200, 40, 2)));
Console.WriteLine(second == null ? "A second generator was refused" : "A second generator was built");

// Move only reaches SetTransform through Machine.MoveTo, so the printed reservation shows whether
// the new rotated area reached the manager.
game.Entities.Move(generator, new TileTransform(new Tile3i(120, 60, 2), 1));
var reservations = game.Resolver.Resolve<StaticEntityOceanReservationManagerV2>();
Console.WriteLine($"Moved: ocean area {generator.OceanAreaRequired}, reserved {reservations.Reserved[generator]}");

// Pausing makes IsEnabled false for this one tick, and the generator is unpaused again before it
// is saved.
generator.SetPaused(true);
Console.WriteLine($"Paused: generated {game.Simulation.Tick(demand)}");
generator.SetPaused(false);

// The round trip writes the generator to a blob and reads it back, at the current save version and
// with the game's resolver, into a separate object.
var loaded = game.Load<SeawaterPowerGenerator>(ExampleGame.Save(generator));
var state = loaded.ReservedOceanAreaStateV2;
Console.WriteLine($"Loaded a new object: {loaded != generator}; ocean area {loaded.OceanAreaRequired}, desired {loaded.OceanAreaDesired}, blocked {loaded.OceanAreaBlocked}");
// m_reservationManager is private, so Harmony's AccessTools reads it by reflection to check that
// loading filled it in.
Console.WriteLine($"Loaded ocean state: {state.HasValue}, points at the loaded one: {state.HasValue && state.Value.Entity == loaded}, reservation manager: {AccessTools.Field(typeof(SeawaterPowerGenerator), "m_reservationManager").GetValue(loaded) != null}");

Console.WriteLine(game.Inspectors.Open(generator).RenderText());
game.Dispose();
