// Stand-in for the game's API (Mafi.Core.Entities*: entities, static entities, layouts, ocean
// reservation): only what the mod calls, plus the game's side that runs it, with plain bodies.
// Not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Terrain;
using Mafi.Serialization;

namespace Mafi.Core.Entities {
  public interface IEntity {
    EntityId Id { get; }
    bool IsEnabled { get; }
  }
  public interface IEntityProto { }
  public interface IEntityWithPosition { }
  public interface IAreaSelectableEntity { }
  public interface IRenderedEntity { }
  public interface IObjectWithTitle { }
  public interface IEntityObserver { }
  public interface IEntityWithOutputBuffersForUi {
    IEnumerable<IProductBufferReadOnly> OutputBuffers { get; }
  }

  public abstract class EntityProto : Proto, IEntityProto {
    protected EntityProto(ID id, Str strings) : base(id, strings) { }
    /// <summary>The class the game builds for this proto.</summary>
    public abstract Type EntityType { get; }
  }

  public sealed class NotificationsManager { }
  public sealed class EntityContext {
    public NotificationsManager NotificationsManager { get; }
    public EntityContext(NotificationsManager notificationsManager) { NotificationsManager = notificationsManager; }
  }

  public sealed record EntityCostsTpl(string Name) {
    public EntityCosts MapToEntityCosts(ProtoRegistrator registrator) => new EntityCosts(this);
  }
  public sealed record EntityCosts(EntityCostsTpl Template);

  /// <summary>
  /// Builds entities from their proto's EntityType constructor (id, proto, transform, and the
  /// resolver's services), refuses a second one of a unique proto, and moves buildings.
  /// </summary>
  public sealed class EntitiesManager {
    private readonly DependencyResolver m_resolver;
    private readonly StaticEntityOceanReservationManagerV2 m_reservationManager;
    private readonly List<(IEntity entity, EntityProto proto)> m_entities = new List<(IEntity, EntityProto)>();
    private int m_nextId = 1;

    public IEnumerable<IEntity> Entities => m_entities.Select(e => e.entity);

    public EntitiesManager(DependencyResolver resolver, StaticEntityOceanReservationManagerV2 reservationManager) {
      m_resolver = resolver;
      m_reservationManager = reservationManager;
    }

    /// <summary>Returns null when the game refuses to build the entity.</summary>
    public IEntity TryAdd(EntityProto proto, TileTransform transform) {
      if (proto is StaticEntityProto staticProto && staticProto.IsUnique && m_entities.Any(e => e.proto == proto)) {
        Log.Warning($"Cannot build {proto.Id}: only one is allowed");
        return null;
      }
      var ctor = proto.EntityType.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
      var args = ctor.GetParameters().Select(p =>
        p.ParameterType == typeof(EntityId) ? new EntityId(m_nextId++)
        : p.ParameterType == typeof(TileTransform) ? transform
        : p.ParameterType.IsInstanceOfType(proto) ? proto
        : m_resolver.Resolve(p.ParameterType)).ToArray();
      var entity = (IEntity)ctor.Invoke(args);
      m_entities.Add((entity, proto));
      if (entity is IStaticEntityWithReservedOceanV2 oceanEntity) m_reservationManager.AddEntity(oceanEntity);
      return entity;
    }

    public void Move(Machine machine, TileTransform transform) => machine.MoveTo(transform);
  }
}

namespace Mafi.Core.Entities.Animations {
  public readonly record struct AnimationParams(Percent Speed) {
    public static AnimationParams Loop(Percent speed) => new AnimationParams(speed);
  }
  public readonly record struct ParticlesParams(string Name);
  public interface IAnimationStateFactory { }
  public sealed class AnimationStateFactory : IAnimationStateFactory { }
}

namespace Mafi.Core.Entities.Static {
  public interface IStaticEntity { }
  public interface IStaticEntityProto { }
  public interface ILayoutEntity { }
  public interface ILayoutEntityProto { }
  public interface IProtoWithReservedOcean { }
  public interface IProtoWithReservedOceanV2 { }
  public interface IStaticEntityWithReservedOcean { }
  public interface IStaticEntityWithReservedOceanV2 : IEntity {
    RectangleTerrainArea2i OceanAreaRequired { get; }
    void InitializeOceanAreaData();
  }

  public abstract class StaticEntityProto : EntityProto {
    public new readonly record struct ID(string Value) {
      public static implicit operator Proto.ID(ID id) => new Proto.ID(id.Value);
    }
    public EntityLayout Layout { get; }
    public EntityCosts Costs { get; }
    protected StaticEntityProto(Proto.ID id, Str strings, EntityLayout layout, EntityCosts costs) : base(id, strings) {
      Layout = layout;
      Costs = costs;
    }
    /// <summary>A unique building may be built only once.</summary>
    public bool IsUnique {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return false; }
    }
  }

  /// <summary>A product store with a capacity.</summary>
  public sealed class ProductBuffer : IProductBufferReadOnly {
    public ProductProto Product { get; }
    public Quantity Quantity { get; private set; }
    public Quantity Capacity { get; }
    public bool IsEmpty => Quantity.IsZero;
    public ProductBuffer(Quantity capacity, ProductProto product) { Capacity = capacity; Product = product; }
    public Quantity StoreAsMuchAs(Quantity quantity) {
      var stored = quantity.Min(Capacity - Quantity);
      Quantity += stored;
      return stored;
    }
    public Quantity RemoveAsMuchAs(Quantity quantity) {
      var removed = quantity.Min(Quantity);
      Quantity -= removed;
      return removed;
    }
  }

  [Obsolete]
  public sealed class ReservedOceanAreaState { }

  /// <summary>Watches an entity's reserved ocean area; Reinitialize takes the entity's current area.</summary>
  public sealed class ReservedOceanAreaStateV2 {
    private NotificationsManager m_notificationsManager;
    public IStaticEntityWithReservedOceanV2 Entity { get; private set; }
    public Proto.ID BlockedNotification { get; private set; }
    public Proto.ID PartlyBlockedNotification { get; private set; }
    public RectangleTerrainArea2i Area { get; private set; }
    public int ReinitializedCount { get; private set; }

    public ReservedOceanAreaStateV2(IStaticEntityWithReservedOceanV2 entity, Proto.ID blocked, Proto.ID partlyBlocked, NotificationsManager notificationsManager) {
      Entity = entity;
      BlockedNotification = blocked;
      PartlyBlockedNotification = partlyBlocked;
      m_notificationsManager = notificationsManager;
      Area = entity.OceanAreaRequired;
    }

    public void Reinitialize() {
      Area = Entity.OceanAreaRequired;
      ReinitializedCount++;
    }

    public static void Serialize(ReservedOceanAreaStateV2 value, BlobWriter writer) {
      if (!writer.TryStartClassSerialization(value)) return;
      writer.WriteObject(value.Entity);
      writer.Write(value.BlockedNotification);
      writer.Write(value.PartlyBlockedNotification);
      writer.Write(value.Area);
    }

    public static ReservedOceanAreaStateV2 Deserialize(BlobReader reader) {
      if (reader.TryStartClassDeserialization(out ReservedOceanAreaStateV2 obj)) {
        obj.Entity = reader.ReadObject<IStaticEntityWithReservedOceanV2>();
        obj.BlockedNotification = reader.Read<Proto.ID>();
        obj.PartlyBlockedNotification = reader.Read<Proto.ID>();
        obj.Area = reader.Read<RectangleTerrainArea2i>();
        reader.RegisterResolvedMember(obj, nameof(m_notificationsManager), typeof(NotificationsManager), true);
      }
      return obj;
    }
  }

  /// <summary>Keeps the ocean area reserved by each ocean entity; sets an entity up when it is built.</summary>
  public class StaticEntityOceanReservationManagerV2 {
    private readonly Dictionary<IStaticEntityWithReservedOceanV2, RectangleTerrainArea2i> m_reserved = new Dictionary<IStaticEntityWithReservedOceanV2, RectangleTerrainArea2i>();
    public IReadOnlyDictionary<IStaticEntityWithReservedOceanV2, RectangleTerrainArea2i> Reserved => m_reserved;

    public void AddEntity(IStaticEntityWithReservedOceanV2 entity) {
      entity.InitializeOceanAreaData();
      m_reserved[entity] = entity.OceanAreaRequired;
    }

    public void NotifyEntityAreaChanged(IStaticEntityWithReservedOceanV2 entity) => m_reserved[entity] = entity.OceanAreaRequired;
  }
}

namespace Mafi.Core.Entities.Static.Layout {
  [Flags]
  public enum LayoutTileConstraint { None = 0, Ocean = 1 }
  public static class LayoutTileConstraintExtensions {
    public static bool HasAnyConstraints(this LayoutTileConstraint constraint, LayoutTileConstraint other) => (constraint & other) != 0;
  }

  /// <summary>Heights of one layout tile, from and to, with its constraint.</summary>
  public readonly record struct LayoutTokenSpec(int HeightFrom, int HeightTo, LayoutTileConstraint Constraint,
    int? TerrainHeight = null, int? MinTerrainHeight = null, int? VehicleSurfaceHeight = null);

  /// <summary>A token whose digit stands for any number: "-0~" reads "-6~" with 6.</summary>
  public sealed record CustomLayoutToken(string Pattern, Func<EntityLayoutParams, int, LayoutTokenSpec> Spec);

  public sealed class EntityLayoutParams {
    public Func<LayoutTokenSpec, bool> Predicate { get; }
    public IReadOnlyList<CustomLayoutToken> CustomTokens { get; }
    public EntityLayoutParams(Func<LayoutTokenSpec, bool> predicate, IEnumerable<CustomLayoutToken> customTokens) {
      Predicate = predicate;
      CustomTokens = customTokens.ToArray();
    }
  }

  public readonly record struct LayoutTile(RelTile2i Coord, LayoutTokenSpec Spec);

  public sealed class EntityLayout {
    public IReadOnlyList<LayoutTile> Tiles { get; }
    public EntityLayout(IReadOnlyList<LayoutTile> tiles) { Tiles = tiles; }

    /// <summary>Rotates a relative rectangle by the transform's rotation and moves it to its position.</summary>
    public RectangleTerrainArea2i Transform(RectangleTerrainArea2iRelative area, TileTransform transform) {
      var a = area.Origin.Rotate(transform.Rotation);
      var b = new RelTile2i(area.Origin.X + area.Size.X - 1, area.Origin.Y + area.Size.Y - 1).Rotate(transform.Rotation);
      var min = new RelTile2i(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
      var size = new RelTile2i(Math.Abs(a.X - b.X) + 1, Math.Abs(a.Y - b.Y) + 1);
      return new RectangleTerrainArea2i(transform.Position.Xy + min, size);
    }
  }

  /// <summary>Reads layout rows as 3-character tokens: "   " is empty, "[N]" and "{N}" are building tiles of height N.</summary>
  public sealed class EntityLayoutParser {
    /// <summary>
    /// This stub reads only custom tokens, "[N]" and "{N}", and throws on any other token, whereas
    /// the game's layout parser also reads its other tokens, such as port tokens.
    /// </summary>
    public EntityLayout ParseLayoutOrThrow(EntityLayoutParams layoutParams, string[] rows) {
      var tiles = new List<LayoutTile>();
      for (int y = 0; y < rows.Length; y++) {
        for (int x = 0; x * 3 + 3 <= rows[y].Length; x++) {
          string token = rows[y].Substring(x * 3, 3);
          if (token == "   ") continue;
          var spec = ParseToken(layoutParams, token);
          if (!layoutParams.Predicate(spec)) throw new ProtoBuilderException($"Layout tile '{token}' at ({x}, {y}) is not allowed");
          tiles.Add(new LayoutTile(new RelTile2i(x, y), spec));
        }
      }
      return new EntityLayout(tiles);
    }

    private static LayoutTokenSpec ParseToken(EntityLayoutParams layoutParams, string token) {
      foreach (var custom in layoutParams.CustomTokens) {
        if (custom.Pattern.Length != token.Length) continue;
        string number = "";
        bool matches = true;
        for (int i = 0; i < token.Length && matches; i++) {
          if (char.IsDigit(custom.Pattern[i])) { matches = char.IsDigit(token[i]); number += token[i]; }
          else matches = custom.Pattern[i] == token[i];
        }
        if (matches) return custom.Spec(layoutParams, number.Length > 0 ? int.Parse(number) : 0);
      }
      if ((token[0] == '[' && token[2] == ']' || token[0] == '{' && token[2] == '}') && char.IsDigit(token[1]))
        return new LayoutTokenSpec(0, token[1] - '0', LayoutTileConstraint.None);
      throw new ProtoBuilderException($"Unknown layout token '{token}'");
    }
  }
}
