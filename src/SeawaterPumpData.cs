/*
 * Registers one machine prototype: a shoreline generator that takes seawater as input and produces
 * electricity. It builds localized strings and parses a text layout whose custom tokens set
 * per-tile height spans and ocean requirements. It then looks up the seawater and electricity
 * products and reuses the diesel generator's costs. All of this is passed to a
 * SeawaterPowerGeneratorProto, which is added to the prototype database.
 */
using Mafi;
using Mafi.Base;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Maintenance;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Products;
using Mafi.Core.Terrain;
using Mafi.Base.Prototypes.Machines.PowerGenerators;
using QuavaVik.Entities;
using Ids = Mafi.Core.IdsCore;
using BaseIds = Mafi.Base.Ids;

namespace QuavaVik {
    /// <summary>
    /// Seawater Power Generator - generates electricity by pumping seawater.
    /// Based on official OceanWaterPump structure.
    /// </summary>
    internal class SeawaterPumpData : IModData {
        const string DefaultName = "Seawater Power Generator";
        const string DefaultDesc = "Generates electricity by pumping seawater from the ocean.";
        
        public void RegisterData(ProtoRegistrator registrator) {
            ProtosDb protosDb = registrator.PrototypesDb;
            // The prototype is stored in the database under this ID.
            MachineProto.ID id = new MachineProto.ID("EVVANOR_SeawaterPowerGenerator");
            // The English defaults go through ModTranslation, which ModDefinition initializes in
            // its constructor before prototypes are registered.
            string name = Localization.ModTranslation.Get(DefaultName);
            string desc = Localization.ModTranslation.Get(DefaultDesc);
            
            var strings = Proto.CreateStr(id, name, desc, "Seawater power generator");
            
            // Only tiles with no constraint or with an Ocean constraint are accepted. The fixed
            // "~~~" token spans heights -13 to -10 over ocean, and "{P}" spans -5 to 2 with no
            // constraint.
            var layout = registrator.LayoutParser.ParseLayoutOrThrow(new EntityLayoutParams(
                x => x.Constraint == LayoutTileConstraint.None || x.Constraint.HasAnyConstraints(LayoutTileConstraint.Ocean),
                new[]
                {
                    new CustomLayoutToken("-0~",
                        delegate(EntityLayoutParams _, int h) {
                            // For height h the span is -h-1 to -h+2; for example, h = 6 gives -7
                            // to -4, and the tile must be ocean.
                            return new LayoutTokenSpec(-h - 1, -h + 2, LayoutTileConstraint.Ocean);
                        }
                    ),
                    new CustomLayoutToken("-0}",
                        delegate(EntityLayoutParams _, int h) {
                            // Uses the same height span as the ocean token but adds no tile
                            // constraint.
                            return new LayoutTokenSpec(-h - 1, -h + 2, LayoutTileConstraint.None);
                        }
                    ),
                    new CustomLayoutToken("~~~",
                        (EntityLayoutParams _, int __) => new LayoutTokenSpec(-13, -10, LayoutTileConstraint.Ocean)
                    ),
                    new CustomLayoutToken("{P}",
                        (EntityLayoutParams _, int __) => new LayoutTokenSpec(-5, 2, LayoutTileConstraint.None, null, null, 0)
                    )
                }
            ),
            new string[]
            {
                "                                    [2][2]         ",
                "-6~-5}-4}-3}-2}-1}-1}{P}{2}{2}{P}{2}[2][2][2][2]   ",
                "-6~-5}-4}-3}-2}-1}-1}{P}{2}{2}{P}{2}[2][2][2][2]   ",
                "                                 {1}[2][2][2][2]   "
            });
            
            // GetOrThrow throws if the product is not yet registered, which is why
            // RegisterPrototypes calls RegisterAllProducts before this data is registered.
            var water = protosDb.GetOrThrow<ProductProto>(BaseIds.Products.Seawater);
            var electricity = protosDb.GetOrThrow<ProductProto>(Ids.Products.Electricity);
            // Building costs are copied from the diesel generator's cost definition.
            var costs = Mafi.Base.Costs.Machines.DieselGenerator.MapToEntityCosts(registrator);
            var animations = ImmutableArray.Create<AnimationParams>(AnimationParams.Loop(50.Percent()));
            // The terrain rectangle is given relative to the entity, starting at tile (-17, -2).
            var terrainArea = new RectangleTerrainArea2iRelative(new RelTile2i(-17, -2), new RelTile2i(3, 4));
            
            var gfx = new ElectricityGeneratorFromProductProto.Gfx(
                "Assets/Base/Machines/Pump/OceanWaterPumpT1.prefab",
                ImmutableArray<ParticlesParams>.Empty,
                default(Option<string>),
                registrator.GetCategoriesProtos(new Proto.ID[] { BaseIds.ToolbarCategories.Water }),
                "Assets/EVVANOR_dx/QuavaVik/20260521-152158.png",
                false
            );
            
            // Arguments are positional, so their meaning follows the SeawaterPowerGeneratorProto
            // constructor's parameter order. This call passes 15 MW, 10 seawater, the electricity
            // product, a 20 second duration, and heights 1, 7 and -2.
            protosDb.Add(new SeawaterPowerGeneratorProto(
                id, strings, layout, costs,
                15.Mw(),
                10,
                water.WithQuantity(10),
                null,
                electricity,
                10,
                20.Seconds(),
                Mafi.Core.Products.DestroyReason.Crafted,
                animations,
                terrainArea,
                new HeightTilesI(1),
                new HeightTilesI(7),
                new HeightTilesF(-2),
                new ThicknessTilesI(0),
                gfx
            ));
            
            Log.Info("QuavaVik: Seawater power generator registered successfully!");
        }
    }
}
