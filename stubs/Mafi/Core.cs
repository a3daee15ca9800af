// Stand-in for the game's API (Mafi.Core and its small namespaces: game setup, mods, prototypes,
// products, statistics, terrain, vehicles, maintenance): only what the mod calls, plus the game's
// side that runs it, with plain bodies. Not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Factory.ElectricPower;
using Mafi.Core.Maintenance;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Stats;
using Mafi.Core.Vehicles;
using Mafi.Localization;
using Mafi.Numerics;
using Mafi.Serialization;
using Mafi.Unity;

namespace Mafi.Core {
  public static class IdsCore {
    public static class Products {
      public static readonly ProductProto.ID Electricity = new ProductProto.ID("Product_Electricity");
    }
    public static class Notifications {
      public static readonly Proto.ID OceanAccessBlocked = new Proto.ID("Notification_OceanAccessBlocked");
      public static readonly Proto.ID OceanAccessPartlyBlocked = new Proto.ID("Notification_OceanAccessPartlyBlocked");
    }
  }

  public sealed class ProtoBuilderException : Exception {
    public ProtoBuilderException(string message) : base(message) { }
  }

  public readonly record struct EntityId(int Value);

  public interface IVirtualBuffersMap { }
  public sealed class VirtualBuffersMap : IVirtualBuffersMap { }
}

namespace Mafi.Core.Prototypes {
  public interface IProto { }
  public interface IProtoWithIcon { }

  public abstract class Proto : IProto {
    public readonly record struct ID(string Value) {
      public override string ToString() => Value;
    }
    public sealed record Str(LocStr Name, LocStr DescShort);

    public ID Id { get; }
    public Str Strings { get; }
    protected Proto(ID id, Str strings) { Id = id; Strings = strings; }
    public static Str CreateStr(ID id, string name, string desc, string translationComment) => new Str(new LocStr(name), new LocStr(desc));
  }

  public sealed class ToolbarCategoryProto : Proto {
    public ToolbarCategoryProto(ID id, Str strings) : base(id, strings) { }
  }

  public sealed class ProtosDb {
    private readonly Dictionary<Proto.ID, Proto> m_protos = new Dictionary<Proto.ID, Proto>();
    public T Add<T>(T proto) where T : Proto {
      if (!m_protos.TryAdd(proto.Id, proto)) throw new ProtoBuilderException("Proto already added: " + proto.Id);
      return proto;
    }
    public bool TryGet<T>(Proto.ID id, out T proto) where T : Proto {
      proto = m_protos.GetValueOrDefault(id) as T;
      return proto != null;
    }
    public T GetOrThrow<T>(Proto.ID id) where T : Proto => TryGet(id, out T proto) ? proto : throw new KeyNotFoundException("No proto " + id);
    public IEnumerable<T> All<T>() where T : Proto => m_protos.Values.OfType<T>();
  }

  public sealed class UnlockedProtosDb { }
}

namespace Mafi.Core.Mods {
  public interface IMod {
    string Name { get; }
    void RegisterPrototypes(ProtoRegistrator registrator);
    void RegisterDependencies(Mafi.Core.Game.DependencyResolverBuilder depBuilder, ProtosDb protosDb, bool gameWasLoaded);
    void EarlyInit(DependencyResolver resolver);
    void Initialize(DependencyResolver resolver, bool gameWasLoaded);
  }
  public interface IModData {
    void RegisterData(ProtoRegistrator registrator);
  }
  public sealed record ModManifest(string RootDirectoryPath);
  public sealed class ModJsonConfig {
    public ModJsonConfig(IMod mod) { }
  }

  /// <summary>Hands the mods the prototypes database, which starts with the base game's protos they look up.</summary>
  public sealed class ProtoRegistrator {
    public ProtosDb PrototypesDb { get; }
    public EntityLayoutParser LayoutParser { get; } = new EntityLayoutParser();

    public ProtoRegistrator(ProtosDb db) {
      PrototypesDb = db;
      db.Add(new ProductProto(Mafi.Base.Ids.Products.Seawater, Proto.CreateStr(Mafi.Base.Ids.Products.Seawater, "Seawater", "", "")));
      db.Add(new ProductProto(IdsCore.Products.Electricity, Proto.CreateStr(IdsCore.Products.Electricity, "Electricity", "", "")));
      db.Add(new ToolbarCategoryProto(Mafi.Base.Ids.ToolbarCategories.Water, Proto.CreateStr(Mafi.Base.Ids.ToolbarCategories.Water, "Water", "", "")));
    }

    /// <summary>The base products are in the database from the start.</summary>
    public void RegisterAllProducts() { }
    public void RegisterData<T>() where T : IModData, new() => new T().RegisterData(this);
    public ImmutableArray<ToolbarCategoryProto> GetCategoriesProtos(Proto.ID[] ids) => new ImmutableArray<ToolbarCategoryProto>(ids.Select(PrototypesDb.GetOrThrow<ToolbarCategoryProto>));
  }
}

namespace Mafi.Core.Game {
  /// <summary>Collects instances and classes for the resolver; starts with the game's own services.</summary>
  public sealed class DependencyResolverBuilder {
    private readonly Dictionary<Type, object> m_instances = new Dictionary<Type, object>();
    private readonly List<Type> m_classes = new List<Type> {
      typeof(ProductsManager), typeof(FuelStatsCollector), typeof(ElectricityManager), typeof(VirtualBuffersMap),
      typeof(VehicleBuffersRegistry), typeof(EntityMaintenanceProvidersFactory), typeof(AnimationStateFactory), typeof(UnityInputMgr),
    };
    public void RegisterInstance<T>(T instance) => m_instances[typeof(T)] = instance;
    public DependencyResolver Build() => new DependencyResolver(m_instances, m_classes);
  }

  /// <summary>One tick: every entity's SimUpdate, then the electricity grid against a demand.</summary>
  public sealed class Simulation {
    private readonly EntitiesManager m_entities;
    private readonly ElectricityManager m_grid;
    public Simulation(EntitiesManager entities, ElectricityManager grid) { m_entities = entities; m_grid = grid; }
    public Electricity Tick(Electricity demand) {
      foreach (var machine in m_entities.Entities.OfType<Mafi.Core.Factory.Machines.Machine>().ToList()) machine.SimUpdate();
      return m_grid.Update(demand);
    }
  }
}

namespace Mafi.Core.Products {
  public enum DestroyReason { Crafted, DestroyedByMachine, Cleared }
  public enum CreateReason { MachineOutput }

  public sealed class ProductProto : Proto, IProtoWithIcon {
    public new readonly record struct ID(string Value) {
      public static implicit operator Proto.ID(ID id) => new Proto.ID(id.Value);
    }
    public ProductProto(Proto.ID id, Str strings) : base(id, strings) { }
    public ProductQuantity WithQuantity(int quantity) => new ProductQuantity(this, new Quantity(quantity));
  }

  public readonly record struct ProductQuantity(ProductProto Product, Quantity Quantity) {
    public override string ToString() => $"{Quantity} {Product.Strings.Name}";
  }

  public interface IProductBufferReadOnly {
    ProductProto Product { get; }
    Quantity Quantity { get; }
    Quantity Capacity { get; }
  }

  public interface IProductsManager {
    void ProductCreated(ProductProto product, Quantity quantity, CreateReason reason);
  }

  /// <summary>Keeps what was created per product and tells each product's stats what was destroyed.</summary>
  public class ProductsManager : IProductsManager {
    private readonly Dictionary<ProductProto, Quantity> m_created = new Dictionary<ProductProto, Quantity>();
    private readonly Dictionary<ProductProto, ProductStats> m_stats = new Dictionary<ProductProto, ProductStats>();

    public Quantity CreatedTotal(ProductProto product) => m_created.GetValueOrDefault(product);
    public ProductStats GetStats(ProductProto product) => m_stats.TryGetValue(product, out var s) ? s : m_stats[product] = new ProductStats(product);

    public void ProductCreated(ProductProto product, Quantity quantity, CreateReason reason) => m_created[product] = CreatedTotal(product) + quantity;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ProductDestroyed(ProductProto product, Quantity quantity, DestroyReason reason) {
      var stats = GetStats(product);
      stats.ProductDestroyed(quantity, reason);
      stats.Ϝ_RecordUsage(quantity, reason);
    }
  }

  public class ProductStats {
    private readonly ProductProto m_product;
    public Quantity DestroyedTotal { get; private set; }
    public Quantity UsedTotal { get; private set; }
    public ProductStats(ProductProto product) { m_product = product; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ProductDestroyed(Quantity quantity, DestroyReason reason) => DestroyedTotal += quantity;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Ϝ_RecordUsage(Quantity quantity, DestroyReason reason) => UsedTotal += quantity;
  }
}

namespace Mafi.Core.Stats {
  public enum FuelUsedBy { PowerGenerator }
  public interface IFuelStatsCollector {
    void ReportFuelUseAndDestroy(ProductProto product, Quantity quantity, FuelUsedBy reason);
  }

  /// <summary>Counts fuel per product, then has the products manager destroy it.</summary>
  public class FuelStatsCollector : IFuelStatsCollector {
    private readonly ProductsManager m_productsManager;
    private readonly Dictionary<ProductProto, Quantity> m_fuelUsed = new Dictionary<ProductProto, Quantity>();
    public FuelStatsCollector(ProductsManager productsManager) { m_productsManager = productsManager; }
    public Quantity FuelUsedTotal(ProductProto product) => m_fuelUsed.GetValueOrDefault(product);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ReportFuelUseAndDestroy(ProductProto product, Quantity quantity, FuelUsedBy reason) {
      m_fuelUsed[product] = FuelUsedTotal(product) + quantity;
      m_productsManager.ProductDestroyed(product, quantity, DestroyReason.DestroyedByMachine);
    }
  }
}

namespace Mafi.Core.Terrain {
  public readonly record struct RectangleTerrainArea2iRelative(RelTile2i Origin, RelTile2i Size);
  public readonly record struct RectangleTerrainArea2i(Tile2i Origin, RelTile2i Size) {
    public static void Serialize(RectangleTerrainArea2i value, BlobWriter writer) => writer.Write(value);
    public static RectangleTerrainArea2i Deserialize(BlobReader reader) => reader.Read<RectangleTerrainArea2i>();
    public override string ToString() => $"({Origin.X}, {Origin.Y}) size ({Size.X}, {Size.Y})";
  }
}

namespace Mafi.Core.PathFinding {
  public enum ShipHeightClass { }
}

namespace Mafi.Core.Vehicles {
  public interface IVehicleBuffersRegistry { }
  public sealed class VehicleBuffersRegistry : IVehicleBuffersRegistry { }
  public static class VehiclesManager {
    public static readonly Upoints VEHICLE_RECOVERY_COST = new Upoints(5);
  }
}

namespace Mafi.Core.Maintenance {
  public interface IEntityMaintenanceProvidersFactory { }
  public sealed class EntityMaintenanceProvidersFactory : IEntityMaintenanceProvidersFactory { }
  public interface IMaintenanceBufferReadonly { }
  public class MaintenanceDepot : Mafi.Core.Factory.Machines.Machine {
    public MaintenanceDepot(EntityId id, Mafi.Core.Factory.Machines.MachineProto proto, TileTransform transform, EntityContext context) : base(id, proto, transform, context) { }
  }
}

namespace Mafi.Core.Buildings.Storages {
  // The mod imports this namespace and names nothing in it.
  internal static class NamespaceAnchor { }
}
