/*
 * Prototype for the seawater generator. On top of the base generator prototype, it adds an ocean
 * rectangle given relative to the layout, ground height limits and optional depth and height
 * overrides, and it names SeawaterPowerGenerator as the entity type it builds.
 * ComputeOceanAreaData maps the relative rectangle through the layout and a placement transform to
 * world tiles; the entity calls it after a load and when it is moved. The required and desired
 * areas it returns are the same rectangle.
 */
using System;
using Mafi;
using Mafi.Base;
using Mafi.Base.Prototypes.Machines.PowerGenerators;
using Mafi.Collections;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.PathFinding;
using Mafi.Core.Prototypes;
using Mafi.Core.Products;
using Mafi.Core.Terrain;
using Mafi.Localization;
using Mafi.Numerics;

namespace QuavaVik.Entities
{
    public class SeawaterPowerGeneratorProto : ElectricityGeneratorFromProductProto, IProtoWithReservedOcean, ILayoutEntityProto, IStaticEntityProto, IEntityProto, IProto, IProtoWithReservedOceanV2
    {
        public override Type EntityType
        {
            get { return (typeof(SeawaterPowerGenerator)); }
        }

        /// <summary>
        /// Given relative to the layout; ComputeOceanAreaData turns it into world tile coordinates
        /// for a given placement.
        /// </summary>
        public RectangleTerrainArea2iRelative ReservedOceanArea { get; }

        public HeightTilesI MinGroundHeight { get; }

        public HeightTilesI MaxGroundHeight { get; }

        public UInt128 PathabilityQueryMask => UInt128.Zero;

        public ShipHeightClass? ShipHeightClass => null;

        public HeightTilesF? MinDepthOverride { get; }

        public ThicknessTilesI? MaxHeightOverride { get; }

        public SeawaterPowerGeneratorProto(
            StaticEntityProto.ID id,
            Proto.Str strings,
            EntityLayout layout,
            EntityCosts costs,
            Electricity outputElectricity,
            int generationPriority,
            ProductQuantity inputProduct,
            ProductQuantity? outputProduct,
            ProductProto electricityProto,
            int bufferCapacityMultiplier,
            Duration duration,
            DestroyReason productDestroyReason,
            ImmutableArray<AnimationParams> animationParams,
            RectangleTerrainArea2iRelative reservedOceanArea,
            HeightTilesI minGroundHeight,
            HeightTilesI maxGroundHeight,
            HeightTilesF? minDepthOverride,
            ThicknessTilesI? maxHeightOverride,
            Gfx graphics)
            : base(id, strings, layout, costs, outputElectricity, generationPriority, inputProduct,
                   outputProduct, electricityProto, bufferCapacityMultiplier, duration,
                   productDestroyReason, animationParams, graphics)
        {
            ReservedOceanArea = reservedOceanArea;
            MinGroundHeight = minGroundHeight;
            MaxGroundHeight = maxGroundHeight;
            // A positive minimum depth is rejected when the prototype is built, while null, zero
            // and negative values are accepted; for example, -2 is stored but 0.5 throws.
            if (minDepthOverride != null && minDepthOverride > HeightTilesF.Zero)
            {
                throw new Mafi.Core.ProtoBuilderException("minDepthOverride must be <= 0");
            }
            MinDepthOverride = minDepthOverride;
            MaxHeightOverride = maxHeightOverride;
        }

        public void ComputeOceanAreaData(TileTransform transform, out RectangleTerrainArea2i oceanAreaRequired, out RectangleTerrainArea2i oceanAreaDesired, out float narrowRatio)
        {
            // The layout maps the relative rectangle through the placement transform into world
            // tile coordinates.
            oceanAreaRequired = base.Layout.Transform(this.ReservedOceanArea, transform);
            // Desired equals required and the ratio is 1, so nothing beyond the required rectangle
            // is asked for.
            oceanAreaDesired = oceanAreaRequired;
            narrowRatio = 1f;
        }
    }
}
