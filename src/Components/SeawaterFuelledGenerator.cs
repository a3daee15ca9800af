using Mafi;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Products;
using Mafi.Serialization;
using Mafi.Base;
using Mafi.Base.Prototypes.Machines.PowerGenerators;

namespace QuavaVik.Components {
  /// <summary>
  /// Custom power generator component that uses Seawater as fuel.
  /// </summary>
  [GenerateSerializer(false, null, 0)]
  [SerializableExternally(typeof(ElectricityGeneratorFromProductProto))]
  public class SeawaterFuelledGenerator : ElectricityGeneratorFromProduct {
    /// <summary>
    /// Passes seawater as the product, so the base class uses it as this generator's fuel.
    /// </summary>
    public SeawaterFuelledGenerator(Machine machine, ProductProto seawaterProduct) 
      : base(machine, seawaterProduct) {
      // Base class handles all initialization
    }
  }
}
