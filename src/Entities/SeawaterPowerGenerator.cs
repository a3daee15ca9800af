/*
 * A generator that burns a product for electricity and also reserves a rectangle of ocean next to
 * it. The constructor stores the typed prototype and the ocean reservation manager. After a load,
 * InitSelf restores the typed prototype from the base copy, recomputes the required and desired
 * ocean rectangles from the prototype and the current transform, and creates or reinitializes the
 * reservation state. SetTransform repeats that work when a reservation state exists and tells the
 * manager the area changed. Saving writes the base data, then the blocked ocean area and the
 * reservation state; loads from save versions before 263 skip those two values.
 */
using Mafi;
using Mafi.Base;
using Mafi.Base.Prototypes.Machines.PowerGenerators;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Factory.ElectricPower;
using Mafi.Core.PathFinding;
using Mafi.Core.Prototypes;
using Mafi.Core.Stats;
using Mafi.Core.Terrain;
using Mafi.Core.Vehicles;
using Mafi.Core.Maintenance;
using Mafi.Core.Products;
using Mafi.Localization;
using Mafi.Numerics;
using Mafi.Serialization;
using System;

namespace QuavaVik.Entities
{
    [GenerateSerializer(false, null, 0)]
    public class SeawaterPowerGenerator : ElectricityGeneratorFromProduct, IStaticEntityWithReservedOcean,
    ILayoutEntity, IStaticEntity, IEntityWithPosition, IAreaSelectableEntity, IRenderedEntity, IEntity,
    IObjectWithTitle, IIsSafeAsHashKey, IStaticEntityWithReservedOceanV2
    {
        /// <summary>
        /// Typed copy of the base prototype, kept in step by the Prototype setter; it is not saved,
        /// so InitSelf sets it again after every load.
        /// </summary>
        private SeawaterPowerGeneratorProto m_proto;

        /// <summary>
        /// Not written to saves; after a load the reader fills it through the
        /// RegisterResolvedMember call in DeserializeData.
        /// </summary>
        [DoNotSave(0, typeof(StaticEntityOceanReservationManagerV2))]
        private readonly StaticEntityOceanReservationManagerV2 m_reservationManager;
        private readonly IProductsManager m_productsManager;

        /// <summary>
        /// Built once in the static constructor and shared by every instance, so that field writing
        /// and reading can be queued and run later for this object.
        /// </summary>
        private static readonly Action<object, BlobWriter> s_serializeDataDelayedAction;
        private static readonly Action<object, BlobReader> s_deserializeDataDelayedAction;

        static SeawaterPowerGenerator()
        {
            s_serializeDataDelayedAction = (obj, writer) => (obj as SeawaterPowerGenerator).SerializeData(writer);
            s_deserializeDataDelayedAction = (obj, reader) => (obj as SeawaterPowerGenerator).DeserializeData(reader);
        }

        new public static void Serialize(SeawaterPowerGenerator value, BlobWriter writer)
        {
            // Field data is queued only when the start call succeeds; SerializeData then runs
            // later through the cached delegate.
            if (writer.TryStartClassSerialization<SeawaterPowerGenerator>(value))
            {
                writer.EnqueueDataSerialization(value, s_serializeDataDelayedAction);
            }
        }

        protected override void SerializeData(BlobWriter writer)
        {
            // Base fields are written first and DeserializeData reads them in the same order, so
            // the field lists in the two methods must change together.
            base.SerializeData(writer);
            RectangleTerrainArea2i.Serialize(this.OceanAreaBlocked, writer);
            Option<ReservedOceanAreaStateV2>.Serialize(this.ReservedOceanAreaStateV2, writer);
        }

        new public static SeawaterPowerGenerator Deserialize(BlobReader reader)
        {
            SeawaterPowerGenerator obj;
            if (reader.TryStartClassDeserialization<SeawaterPowerGenerator>(out obj))
            {
                reader.EnqueueDataDeserialization(obj, s_deserializeDataDelayedAction, null);
            }
            return obj;
        }

        protected override void DeserializeData(BlobReader reader)
        {
            base.DeserializeData(reader);
            // Saves older than version 263 lack these two values, so they keep their defaults and
            // InitializeOceanAreaData creates a new reservation state during InitSelf.
            if (reader.LoadedSaveVersion >= 263)
            {
                this.OceanAreaBlocked = RectangleTerrainArea2i.Deserialize(reader);
                this.ReservedOceanAreaStateV2 = Option<ReservedOceanAreaStateV2>.Deserialize(reader);
            }
            // The loader fills the field named by this string, so the string must match the field
            // name exactly.
            reader.RegisterResolvedMember<SeawaterPowerGenerator>(this, "m_reservationManager", typeof(StaticEntityOceanReservationManagerV2), true);
            // The loader looks members up by this string, so it must be the method's exact name.
            reader.RegisterInitAfterLoad<SeawaterPowerGenerator>(this, "InitSelf", InitPriority.High);
        }

        [DoNotSave(0, null)]
        new public SeawaterPowerGeneratorProto Prototype
        {
            get { return m_proto; }
            // Setting both keeps the typed field and the base prototype pointing at the same
            // object.
            protected set
            {
                m_proto = value;
                base.Prototype = value;
            }
        }

        [DoNotSave(263, null)]
        [Obsolete]
        public ReservedOceanAreaState ReservedOceanAreaState { get; private set; }

        [NewInSaveVersion(263, null, null, null, null)]
        public Option<ReservedOceanAreaStateV2> ReservedOceanAreaStateV2 { get; private set; }

        [DoNotSave(0, null)]
        public RectangleTerrainArea2i OceanAreaRequired { get; private set; }

        [DoNotSave(0, null)]
        public RectangleTerrainArea2i OceanAreaDesired { get; private set; }

        /// <summary>
        /// Fixed values: no ship height class, no dock offset and a narrow ratio of 1, which
        /// matches the ratio ComputeOceanAreaData reports.
        /// </summary>
        public ShipHeightClass? ShipHeightClass => null;

        public RelTile2i DockDirection => RelTile2i.Zero;

        public float NarrowRatio => 1f;

        /// <summary>
        /// Null when no prototype is set; otherwise the prototype's override, which may itself be
        /// null.
        /// </summary>
        public HeightTilesF? MinDepthOverride => Prototype?.MinDepthOverride;

        public ThicknessTilesI? MaxHeightOverride => Prototype?.MaxHeightOverride;

        [NewInSaveVersion(263, null, null, null, null)]
        public RectangleTerrainArea2i OceanAreaBlocked { get; private set; }

        public SeawaterPowerGenerator(
            EntityId id,
            SeawaterPowerGeneratorProto proto,
            TileTransform transform,
            EntityContext context,
            IElectricityGeneratorRegistratorFactory generatorRegistratorFactory,
            IVirtualBuffersMap virtualBuffersMap,
            IProductsManager productsManager,
            IVehicleBuffersRegistry vehicleBuffersRegistry,
            IEntityMaintenanceProvidersFactory maintenanceProvidersFactory,
            IAnimationStateFactory animationStateFactory,
            IFuelStatsCollector fuelStatsCollector,
            StaticEntityOceanReservationManagerV2 reservationManager)
            : base(id, proto, transform, context, generatorRegistratorFactory, virtualBuffersMap,
                   productsManager, vehicleBuffersRegistry, maintenanceProvidersFactory,
                   animationStateFactory, fuelStatsCollector)
        {
            // Goes through the setter, so the base prototype is set as well as the typed field.
            Prototype = proto;
            m_reservationManager = reservationManager;
            m_productsManager = productsManager;
        }

        /// <summary>
        /// Runs after every load at high priority. The typed prototype is not saved, so it is
        /// taken from the base copy when the type matches.
        /// </summary>
        [InitAfterLoad(InitPriority.High)]
        private void InitSelf(int saveVersion)
        {
            if (base.Prototype is SeawaterPowerGeneratorProto specificProto)
            {
                Prototype = specificProto;
            }
            // The ocean rectangles are not saved, so they are recomputed here before the
            // reservation state is reinitialized.
            InitializeOceanAreaData();
            if (ReservedOceanAreaStateV2.HasValue)
                ReservedOceanAreaStateV2.Value.Reinitialize();
        }

        protected override void SetTransform(TileTransform transform)
        {
            base.SetTransform(transform);
            // Only a generator whose reservation state already exists gets new rectangles and a
            // manager notice; before that point, InitSelf or a direct InitializeOceanAreaData call
            // sets them up.
            if (ReservedOceanAreaStateV2.HasValue)
            {
                this.InitializeOceanAreaData();
                m_reservationManager.NotifyEntityAreaChanged(this);
            }
        }

        public void InitializeOceanAreaData()
        {
            // Without a prototype, both rectangles fall back to one tile at the entity's position;
            // for example, position (10, 4) gives a 1x1 area at (10, 4).
            if (Prototype == null)
            {
                var area = new RectangleTerrainArea2i(base.Transform.Position.Xy, RelTile2i.One);
                OceanAreaRequired = area;
                OceanAreaDesired = area;
            }
            else
            {
                // The third output, the narrow ratio, is discarded; the NarrowRatio property is
                // fixed at 1 instead.
                Prototype.ComputeOceanAreaData(base.Transform, out var oceanAreaRequired, out var oceanAreaDesired, out _);
                OceanAreaRequired = oceanAreaRequired;
                OceanAreaDesired = oceanAreaDesired;
            }
            // The state object is created only once; later calls reinitialize it instead of
            // replacing it.
            if (!ReservedOceanAreaStateV2.HasValue)
                ReservedOceanAreaStateV2 = new ReservedOceanAreaStateV2(this, IdsCore.Notifications.OceanAccessBlocked, IdsCore.Notifications.OceanAccessPartlyBlocked, base.Context.NotificationsManager);
            else ReservedOceanAreaStateV2.Value.Reinitialize();
        }
    }
}
