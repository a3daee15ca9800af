// Stand-in for the game's API (Mafi.Core.Factory.*: machines, recipes, electricity, well pumps):
// only what the mod calls, plus the game's side that runs it, with plain bodies. Not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi.Collections;
using Mafi.Collections.ImmutableCollections;
using Mafi.Collections.ReadonlyCollections;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Localization;
using Mafi.Serialization;

namespace Mafi.Core.Factory.Recipes {
  public interface IRecipeForUi {
    Proto.ID Id { get; }
  }
  public interface IRecipeExecutorForUi { }

  public sealed class RecipeProto : Proto, IRecipeForUi {
    public new readonly record struct ID(string Value);
    public ImmutableArray<ProductQuantity> Inputs { get; }
    public ImmutableArray<ProductQuantity> Outputs { get; }
    public RecipeProto(string id, ProductQuantity[] inputs, ProductQuantity[] outputs) : base(new Proto.ID(id), CreateStr(new Proto.ID(id), id, "", "")) {
      Inputs = new ImmutableArray<ProductQuantity>(inputs);
      Outputs = new ImmutableArray<ProductQuantity>(outputs);
    }
  }

  public sealed record ReorderRecipeCmd(EntityId EntityId, int OldIndex, int NewIndex);
}

namespace Mafi.Core.Factory.Machines {
  public sealed record MachineToggleRecipeActiveCmd(EntityId MachineId, RecipeProto.ID RecipeId);
  public sealed record MachineBoostToggleCmd(EntityId MachineId);
  public sealed record ClearUnusedMachineBuffersCmd(EntityId MachineId);
  public static class MachineCommandsProcessor {
    public static readonly Upoints COST_TO_DISCARD_PRODUCTS = new Upoints(1);
  }

  public class MachineProto : StaticEntityProto {
    public new readonly record struct ID(string Value) {
      public static implicit operator Proto.ID(ID id) => new Proto.ID(id.Value);
      public static implicit operator StaticEntityProto.ID(ID id) => new StaticEntityProto.ID(id.Value);
    }
    public ImmutableArray<RecipeProto> Recipes { get; }
    public MachineProto(Proto.ID id, Str strings, Entities.Static.Layout.EntityLayout layout, EntityCosts costs, ImmutableArray<RecipeProto> recipes)
      : base(id, strings, layout, costs) { Recipes = recipes; }
    public override Type EntityType => typeof(Machine);
  }

  /// <summary>
  /// The game's machine. Its state, utilization, speed and boost are set by the game's side; the
  /// buffers hold the machine's products.
  /// </summary>
  public class Machine : IEntity, IEntityWithOutputBuffersForUi, IRecipeExecutorForUi {
    public enum State {
      IdleNoRecipeAssigned, Broken, PausedByUser, NoWorkers, NoPower, MissingEntityForResearch,
      NoInputProducts, InvalidFootprint, FullOutput, NoRecipe, Working,
    }

    private EntityContext m_context;
    private State m_state;

    public EntityId Id { get; private set; }
    public MachineProto Prototype { get; protected set; }
    public TileTransform Transform { get; private set; }
    public EntityContext Context => m_context;
    public bool IsPaused { get; private set; }
    public bool IsEnabled => !IsPaused;
    public bool CanBePaused => true;
    /// <summary>
    /// This stub reports false for every machine, whereas a game entity reports true once it has
    /// been destroyed.
    /// </summary>
    public bool IsDestroyed => false;
    public LocStrFormatted DefaultTitle => Prototype.Strings.Name;
    public State CurrentState { get => IsPaused ? State.PausedByUser : m_state; set => m_state = value; }
    public Percent Utilization { get; set; } = Percent.Hundred;
    public Percent SpeedFactor { get; set; } = Percent.Hundred;
    public Upoints? BoostCost { get; set; }
    public bool IsBoostRequested { get; set; }
    public Lyst<RecipeProto> RecipesAssigned { get; private set; } = new Lyst<RecipeProto>();
    public Lyst<ProductBuffer> Buffers { get; private set; } = new Lyst<ProductBuffer>();
    public IEnumerable<IProductBufferReadOnly> OutputBuffers => Buffers;

    public Machine(EntityId id, MachineProto proto, TileTransform transform, EntityContext context) {
      Id = id;
      Prototype = proto;
      Transform = transform;
      m_context = context;
    }

    public void UpdateIsEnabled() { }
    public void UpdateIsBroken() { }
    public void UpdateProperties() { }
    public void SetPaused(bool paused) => IsPaused = paused;
    /// <summary>
    /// This stub ignores the observer, so no observer is ever called, unlike the game, whose
    /// entities notify the observers added to them.
    /// </summary>
    public void AddObserver(IEntityObserver observer) { }
    public void RemoveObserver(IEntityObserver observer) { }

    /// <summary>Adds to the set each input of an assigned recipe that no buffer holds enough of.</summary>
    public void GetAllMissingInputs(Set<ProductProto> missing) {
      missing.Clear();
      foreach (var input in RecipesAssigned.SelectMany(r => r.Inputs))
        if (!Buffers.Any(b => b.Product == input.Product && b.Quantity >= input.Quantity)) missing.Add(input.Product);
    }

    public LocStrFormatted GetSlowDownMessageForUi() =>
      SpeedFactor.IsNearHundred ? LocStrFormatted.Empty : new LocStrFormatted("Slowed down to " + SpeedFactor.ToStringRounded());

    /// <summary>Adds the products held in buffers that no assigned recipe uses.</summary>
    public void GetUnusedBuffersToClear(Lyst<ProductQuantity> products) {
      foreach (var buffer in Buffers.Where(b => b.Quantity.IsPositive))
        if (!RecipesAssigned.Any(r => r.Inputs.Concat(r.Outputs).Any(p => p.Product == buffer.Product)))
          products.Add(new ProductQuantity(buffer.Product, buffer.Quantity));
    }

    /// <summary>Called by the game on every tick.</summary>
    public virtual void SimUpdate() { }

    protected virtual void SetTransform(TileTransform transform) => Transform = transform;
    internal void MoveTo(TileTransform transform) => SetTransform(transform);

    protected virtual void SerializeData(BlobWriter writer) {
      writer.Write(Id);
      writer.Write(Prototype);
      writer.Write(Transform);
      writer.Write(IsPaused);
    }

    protected virtual void DeserializeData(BlobReader reader) {
      Id = reader.Read<EntityId>();
      Prototype = reader.Read<MachineProto>();
      Transform = reader.Read<TileTransform>();
      IsPaused = reader.Read<bool>();
      // This stub does not read recipes or buffers from the save and starts them empty, whereas
      // the game restores a machine's assigned recipes and buffer contents on load.
      RecipesAssigned = new Lyst<RecipeProto>();
      Buffers = new Lyst<ProductBuffer>();
      Utilization = SpeedFactor = Percent.Hundred;
      reader.RegisterResolvedMember(this, nameof(m_context), typeof(EntityContext), true);
    }
  }
}

namespace Mafi.Core.Factory.ElectricPower {
  public interface IElectricityGenerator {
    Electricity MaxGenerationCapacity { get; }
    Electricity GetCurrentMaxGeneration(out bool canGenerate);
    Electricity GenerateAsMuchAs(Electricity freeCapacity, Electricity currentMaxGeneration);
  }
  public interface IElectricityGeneratingEntity : IElectricityGenerator, IEntity {
    IElectricityGeneratorRegistrator ElectricityGenerator { get; }
  }
  public interface IElectricityGeneratorRegistrator {
    IElectricityGeneratingEntity Entity { get; }
    int Priority { get; }
  }
  public interface IElectricityGeneratorRegistratorFactory {
    IElectricityGeneratorRegistrator CreateAndRegisterFor(IElectricityGeneratingEntity entity, int priority);
  }

  public sealed record ElectricityGeneratorRegistrator(IElectricityGeneratingEntity Entity, int Priority) : IElectricityGeneratorRegistrator;

  /// <summary>The grid: asks its generators, by priority, for their maximum, then to generate within the demand.</summary>
  public sealed class ElectricityManager : IElectricityGeneratorRegistratorFactory {
    private readonly List<IElectricityGeneratorRegistrator> m_generators = new List<IElectricityGeneratorRegistrator>();
    public IReadOnlyList<IElectricityGeneratorRegistrator> Generators => m_generators;

    public IElectricityGeneratorRegistrator CreateAndRegisterFor(IElectricityGeneratingEntity entity, int priority) {
      var registrator = new ElectricityGeneratorRegistrator(entity, priority);
      m_generators.Add(registrator);
      return registrator;
    }

    public Electricity Update(Electricity demand) {
      var generated = Electricity.Zero;
      foreach (var generator in m_generators.OrderBy(g => g.Priority)) {
        var max = generator.Entity.GetCurrentMaxGeneration(out bool canGenerate);
        if (canGenerate) generated += generator.Entity.GenerateAsMuchAs(demand - generated, max);
      }
      return generated;
    }
  }
}

namespace Mafi.Core.Factory.WellPumps {
  public interface IVirtualResourceMiningEntity {
    string Description { get; }
    bool NotifyOnLowReserve { get; }
    ProductProto ProductToMine { get; }
    Quantity QuantityLeftToMine { get; }
    Quantity CapacityOfMine { get; }
  }
  public sealed record WellPumpAlertSetEnabledCmd(EntityId EntityId, bool IsEnabled);
}
