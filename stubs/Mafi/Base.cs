// Stand-in for the game's API (Mafi.Base*: base ids and costs, the ocean pump, the generator that
// burns a product): only what the mod calls, with plain bodies. Not the game's code.
using System;
using System.Runtime.CompilerServices;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Factory.ElectricPower;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Maintenance;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Stats;
using Mafi.Core.Vehicles;
using Mafi.Serialization;

namespace Mafi.Base {
  public static class Ids {
    public static class Products {
      public static readonly ProductProto.ID Seawater = new ProductProto.ID("Product_Seawater");
    }
    public static class ToolbarCategories {
      public static readonly Proto.ID Water = new Proto.ID("ToolbarCategory_Water");
    }
  }

  public static class Costs {
    public static class Machines {
      public static readonly EntityCostsTpl DieselGenerator = new EntityCostsTpl("DieselGenerator");
    }
  }
}

namespace Mafi.Base.Prototypes.Machines {
  public class OceanWaterPumpProto : MachineProto {
    public OceanWaterPumpProto(Proto.ID id, Str strings, EntityLayout layout, EntityCosts costs)
      : base(id, strings, layout, costs, ImmutableArray<RecipeProto>.Empty) { }
  }

  public class OceanWaterPump : Machine {
    public OceanWaterPump(EntityId id, OceanWaterPumpProto proto, TileTransform transform, EntityContext context,
      VirtualBuffersMap virtualBuffersMap, UnlockedProtosDb unlockedProtosDb, IVehicleBuffersRegistry vehicleBuffersRegistry,
      IEntityMaintenanceProvidersFactory maintenanceProvidersFactory, IAnimationStateFactory animationStateFactory,
      StaticEntityOceanReservationManagerV2 reservationManager)
      : base(id, proto, transform, context) { }
  }
}

namespace Mafi.Base.Prototypes.Machines.PowerGenerators {
  public class ElectricityGeneratorFromProductProto : MachineProto {
    public sealed record Gfx(string PrefabPath, ImmutableArray<ParticlesParams> Particles, Option<string> SoundPath,
      ImmutableArray<ToolbarCategoryProto> Categories, string IconPath, bool HideInToolbar);

    public Electricity OutputElectricity { get; }
    public int GenerationPriority { get; }
    public ProductQuantity InputProduct { get; }
    public int BufferCapacityMultiplier { get; }
    public Duration Duration { get; }
    public Gfx Graphics { get; }

    public ElectricityGeneratorFromProductProto(StaticEntityProto.ID id, Str strings, EntityLayout layout, EntityCosts costs,
      Electricity outputElectricity, int generationPriority, ProductQuantity inputProduct, ProductQuantity? outputProduct,
      ProductProto electricityProto, int bufferCapacityMultiplier, Duration duration, DestroyReason productDestroyReason,
      ImmutableArray<AnimationParams> animationParams, Gfx graphics)
      : base(id, strings, layout, costs, ImmutableArray<RecipeProto>.Empty) {
      // The stub keeps only these values and drops outputProduct, electricityProto,
      // productDestroyReason and animationParams, whereas the game's proto keeps what it is built
      // with.
      OutputElectricity = outputElectricity;
      GenerationPriority = generationPriority;
      InputProduct = inputProduct;
      BufferCapacityMultiplier = bufferCapacityMultiplier;
      Duration = duration;
      Graphics = graphics;
    }

    public override Type EntityType => typeof(ElectricityGeneratorFromProduct);
  }

  /// <summary>
  /// A machine that burns its input product into electricity: registered as a generator when built,
  /// it generates while its input buffer holds the proto's input quantity and reports the fuel burnt.
  /// </summary>
  public class ElectricityGeneratorFromProduct : Machine, IElectricityGeneratingEntity {
    private ElectricityGeneratorFromProductProto m_proto;
    private ProductBuffer m_inputBuffer;
    private IProductsManager m_productsManager;
    private IFuelStatsCollector m_fuelStatsCollector;

    public IElectricityGeneratorRegistrator ElectricityGenerator { get; }
    public IProductBufferReadOnly InputBuffer => m_inputBuffer;
    public Electricity MaxGenerationCapacity => m_proto.OutputElectricity;
    private bool HasInput => m_inputBuffer.Quantity >= m_proto.InputProduct.Quantity;

    private static ProductBuffer NewInputBuffer(ElectricityGeneratorFromProductProto proto) =>
      new ProductBuffer(proto.InputProduct.Quantity * proto.BufferCapacityMultiplier, proto.InputProduct.Product);

    public ElectricityGeneratorFromProduct(EntityId id, ElectricityGeneratorFromProductProto proto, TileTransform transform,
      EntityContext context, IElectricityGeneratorRegistratorFactory generatorRegistratorFactory, IVirtualBuffersMap virtualBuffersMap,
      IProductsManager productsManager, IVehicleBuffersRegistry vehicleBuffersRegistry, IEntityMaintenanceProvidersFactory maintenanceProvidersFactory,
      IAnimationStateFactory animationStateFactory, IFuelStatsCollector fuelStatsCollector)
      : base(id, proto, transform, context) {
      m_proto = proto;
      m_productsManager = productsManager;
      m_fuelStatsCollector = fuelStatsCollector;
      m_inputBuffer = NewInputBuffer(proto);
      ElectricityGenerator = generatorRegistratorFactory.CreateAndRegisterFor(this, proto.GenerationPriority);
    }

    /// <summary>Takes the machine's identity; nothing is registered.</summary>
    public ElectricityGeneratorFromProduct(Machine machine, ProductProto product)
      : base(machine.Id, machine.Prototype, machine.Transform, machine.Context) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void SimUpdate() {
      CurrentState = HasInput ? State.Working : State.NoInputProducts;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Electricity GetCurrentMaxGeneration(out bool canGenerate) {
      canGenerate = IsEnabled && HasInput;
      return canGenerate ? m_proto.OutputElectricity : Electricity.Zero;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Electricity GenerateAsMuchAs(Electricity freeCapacity, Electricity currentMaxGeneration) {
      if (!IsEnabled || !HasInput) return Electricity.Zero;
      var burnt = m_inputBuffer.RemoveAsMuchAs(m_proto.InputProduct.Quantity);
      m_fuelStatsCollector.ReportFuelUseAndDestroy(m_proto.InputProduct.Product, burnt, FuelUsedBy.PowerGenerator);
      return freeCapacity.Min(currentMaxGeneration);
    }

    protected override void SerializeData(BlobWriter writer) {
      base.SerializeData(writer);
      writer.Write(m_proto);
      writer.Write(m_inputBuffer.Quantity);
    }

    protected override void DeserializeData(BlobReader reader) {
      base.DeserializeData(reader);
      m_proto = reader.Read<ElectricityGeneratorFromProductProto>();
      m_inputBuffer = NewInputBuffer(m_proto);
      m_inputBuffer.StoreAsMuchAs(reader.Read<Quantity>());
      reader.RegisterResolvedMember(this, nameof(m_productsManager), typeof(IProductsManager), true);
      reader.RegisterResolvedMember(this, nameof(m_fuelStatsCollector), typeof(IFuelStatsCollector), true);
    }
  }
}
