// Plays the game's part for the mod on the stand-in in stubs/: loads it as the game does and holds
// the game's services.
using System;
using System.IO;
using System.Linq;
using Mafi;
using Mafi.Core.Entities;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Serialization;
using Mafi.Unity.Ui;
using QuavaVik.Entities;

namespace QuavaVik.Example {
  public sealed class ExampleGame : IDisposable {
    /// <summary>The save version that the game writes now.</summary>
    public const int SaveVersion = 263;

    public ModDefinition Mod { get; }
    public ProtosDb Protos { get; }
    public DependencyResolver Resolver { get; }
    public InspectorsManager Inspectors { get; }
    public EntitiesManager Entities => Resolver.Resolve<EntitiesManager>();
    public Simulation Simulation => Resolver.Resolve<Simulation>();
    public SeawaterPowerGeneratorProto GeneratorProto => Protos.GetOrThrow<SeawaterPowerGeneratorProto>(new MachineProto.ID("EVVANOR_SeawaterPowerGenerator"));

    /// <summary>Loads the mod, with any other mods, from the folder that holds the built mod.</summary>
    public ExampleGame(params IMod[] otherMods) {
      Mod = new ModDefinition(new ModManifest(Path.GetDirectoryName(typeof(ModDefinition).Assembly.Location)));
      var registrator = new ProtoRegistrator(new ProtosDb());
      Mod.RegisterPrototypes(registrator);
      Protos = registrator.PrototypesDb;
      var builder = new DependencyResolverBuilder();
      builder.RegisterInstance(Protos);
      builder.RegisterInstance(new AllImplementationsOf<IMod>(otherMods.Prepend(Mod)));
      Mod.RegisterDependencies(builder, Protos, false);
      Resolver = builder.Build();
      Mod.EarlyInit(Resolver);
      Mod.Initialize(Resolver, false);
      Inspectors = GameUi.Build(Resolver);
    }

    public SeawaterPowerGenerator BuildGenerator(TileTransform transform) => (SeawaterPowerGenerator)Entities.TryAdd(GeneratorProto, transform);

    public static BlobWriter Save(object entity) {
      var writer = new BlobWriter();
      writer.WriteObject(entity);
      return writer;
    }

    public T Load<T>(BlobWriter save, int saveVersion = SaveVersion) {
      var reader = new BlobReader(save, saveVersion, Resolver);
      var loaded = reader.ReadObject<T>();
      reader.FinishLoading();
      return loaded;
    }

    public void Dispose() => Mod.Dispose();
  }
}
