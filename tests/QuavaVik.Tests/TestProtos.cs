/*
 * Builds bare prototypes for tests that need buildings or products other than the mod's. Every
 * proto reuses one parsed Layout and takes its strings from its id.
 */
using Mafi;
using Mafi.Base.Prototypes.Machines.PowerGenerators;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;

namespace QuavaVik.Tests {
  /// <summary>Protos of other buildings and products, for the cases beside the mod's own.</summary>
  internal static class TestProtos {
    /// <summary>
    /// Parses a single "[1]" row, with a predicate that accepts every token and no custom tokens.
    /// </summary>
    public static readonly EntityLayout Layout = new EntityLayoutParser().ParseLayoutOrThrow(new EntityLayoutParams(_ => true, new CustomLayoutToken[0]), new[] { "[1]" });

    /// <summary>
    /// The id serves as the name, and the other two strings are left empty.
    /// </summary>
    public static Proto.Str Strings(string id) => Proto.CreateStr(new Proto.ID(id), id, "", "");
    public static ProductProto Product(string id) => new ProductProto(new Proto.ID(id), Strings(id));

    public static MachineProto Machine(string id, params RecipeProto[] recipes) =>
      new MachineProto(new Proto.ID(id), Strings(id), Layout, null, new ImmutableArray<RecipeProto>(recipes));

    /// <summary>
    /// Makes a 1 MW generator whose fuel quantity is 2 of the given product; the pause test depends
    /// on both numbers.
    /// </summary>
    public static ElectricityGeneratorFromProductProto Generator(string id, ProductProto fuel) =>
      new ElectricityGeneratorFromProductProto(new MachineProto.ID(id), Strings(id), Layout, null, 1.Mw(), 5, fuel.WithQuantity(2), null,
        null, 5, 10.Seconds(), DestroyReason.Crafted, ImmutableArray<AnimationParams>.Empty, null);
  }
}
