using Mafi;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.ElectricPower;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Maintenance;
using Mafi.Core.Prototypes;
using Mafi.Core.Vehicles;
using Mafi.Serialization;
using Mafi.Base;
using Mafi.Base.Prototypes.Machines;

namespace QuavaVik.Entities {
  /// <summary>
  /// Ocean water pump that also acts as an electricity generator.
  /// 
  /// Features:
  /// - Consumes pumped Seawater from its output buffers as fuel (100 per generation call)
  /// - Generates up to 15 MW while enabled
  /// </summary>
  [GenerateSerializer(false, null, 0)]
  public class EnhancedOceanPump : OceanWaterPump, IElectricityGeneratingEntity {
    // Reference to the generated electricity
    [DoNotSave(0, null)]
    private IElectricityGeneratorRegistrator m_electricityGenerator;

    /// <summary>
    /// Pump that can itself be registered as a generator.
    /// </summary>
    public EnhancedOceanPump(
      EntityId id,
      OceanWaterPumpProto proto,
      TileTransform transform,
      EntityContext context,
      VirtualBuffersMap virtualBuffersMap,
      UnlockedProtosDb unlockedProtosDb,
      IVehicleBuffersRegistry vehicleBuffersRegistry,
      IEntityMaintenanceProvidersFactory maintenanceProvidersFactory,
      IAnimationStateFactory animationStateFactory,
      StaticEntityOceanReservationManagerV2 reservationManager)
      : base(
          id,
          proto,
          transform,
          context,
          virtualBuffersMap,
          unlockedProtosDb,
          vehicleBuffersRegistry,
          maintenanceProvidersFactory,
          animationStateFactory,
          reservationManager) {}

    /// <summary>
    /// Registers this pump as a power generator.
    /// </summary>
    public void RegisterGenerator(IElectricityGeneratorRegistratorFactory factory) {
      // Registers at most once; a null factory leaves the pump unregistered, and the registrator
      // is not saved, so registration must be repeated after load.
      if (m_electricityGenerator == null && factory != null) {
        // Register this generator as an electricity generator
        m_electricityGenerator = factory.CreateAndRegisterFor(this, 5);
        Log.Info("[QuavaVik] Generator registered for EnhancedOceanPump");
      }
    }

    // IElectricityGeneratingEntity implementation
    public IElectricityGeneratorRegistrator ElectricityGenerator => m_electricityGenerator;

    /// <summary>
    /// Capacity is 15 MW while enabled and zero when disabled.
    /// </summary>
    public Electricity MaxGenerationCapacity =>
      this.IsEnabled ? 15.Mw() : Electricity.Zero;

    public Electricity GetCurrentMaxGeneration(out bool canGenerate) {
      // Readiness needs only 10 seawater in any output buffer, while generating needs 100 in one
      // buffer.
      canGenerate = this.IsEnabled && HasEnoughSeawater();
      return canGenerate ? MaxGenerationCapacity : Electricity.Zero;
    }

    public Electricity GenerateAsMuchAs(Electricity freeCapacity, Electricity currentMaxGeneration) {
      if (!this.IsEnabled || freeCapacity.IsNotPositive) return Electricity.Zero;

      // Get the output buffers via IEntityWithOutputBuffersForUi
      var storageEntity = this as IEntityWithOutputBuffersForUi;
      if (storageEntity == null) return Electricity.Zero;

      // Find the first buffer with enough seawater
      foreach (var bufferReadonly in storageEntity.OutputBuffers) {
        // Takes the first buffer with at least 100; e.g. buffers of 60 and 150 draw from the
        // second.
        if (bufferReadonly.Quantity >= 100.Quantity()) {
          // Get writable buffer. IProductBufferReadOnly is implemented by ProductBuffer.
          if (bufferReadonly is ProductBuffer buffer) {
            buffer.RemoveAsMuchAs(100.Quantity());
          }
          
          // Generate from consumed fuel
          return freeCapacity.Min(currentMaxGeneration);
        }
      }

      return Electricity.Zero;
    }

    private bool HasEnoughSeawater() {
      var storageEntity = this as IEntityWithOutputBuffersForUi;
      if (storageEntity == null) return false;

      foreach (var buffer in storageEntity.OutputBuffers) {
        if (buffer.Quantity >= 10.Quantity()) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Registration is not persisted, so only base state is written.
    /// </summary>
    protected override void SerializeData(BlobWriter writer) {
      base.SerializeData(writer);
      // No additional data to save
    }

    protected override void DeserializeData(BlobReader reader) {
      base.DeserializeData(reader);
      // No additional data to load
    }
  }
}
