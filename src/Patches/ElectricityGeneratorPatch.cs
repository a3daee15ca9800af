/*
 * Attaches a seawater generator to each machine whose prototype id contains
 * "EVVANOR_EnhancedOceanPump". Initialize must run first, because it stores the registrator
 * factory and prototype database in static fields that Postfix reads. Postfix resolves the
 * seawater product and builds a SeawaterPowerGenerator over the machine. It then wraps that
 * generator in SeawaterGeneratorEntity and registers the wrapper. The wrapper forwards entity
 * members to the machine and generation calls to the generator, so grid queries reach the
 * generator through it.
 */
using System;
using HarmonyLib;
using Mafi;
using Mafi.Core;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.ElectricPower;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using QuavaVik.Components;

namespace QuavaVik.Patches {
  public class ElectricityGeneratorPatch {
    /// <summary>
    /// Shared by every Postfix call; this stays null until Initialize resolves it.
    /// </summary>
    private static IElectricityGeneratorRegistratorFactory s_registratorFactory;
    private static ProtosDb s_protosDb;

    public static void Initialize(DependencyResolver resolver, ProtosDb protosDb) {
      s_registratorFactory = resolver.Resolve<IElectricityGeneratorRegistratorFactory>();
      s_protosDb = protosDb;
    }

    public static void Postfix(Machine __instance) {
      // This is a substring test, so any prototype id that contains this text also gets a
      // generator.
      if (__instance.Prototype.Id.Value.Contains("EVVANOR_EnhancedOceanPump")) {
        // Create SeawaterPowerGenerator for the pump
        ProductProto seawaterProto = null;
        // Exact lookup by the game's seawater id, "Product_Seawater", first; on any exception fall
        // back to a case-insensitive scan for that id. If neither finds it, no generator is created.
        try {
          seawaterProto = s_protosDb.GetOrThrow<ProductProto>(Mafi.Base.Ids.Products.Seawater);
        } catch {
          foreach (var product in s_protosDb.All<ProductProto>()) {
            if (product.Id.Value.Equals(Mafi.Base.Ids.Products.Seawater.Value, StringComparison.OrdinalIgnoreCase)) {
              seawaterProto = product;
              break;
            }
          }
        }

        // The returned registrator is handed to the wrapper through its ElectricityGenerator
        // setter.
        if (seawaterProto != null) {
          // The machine is the entity whose enabled state and output buffers the generator checks
          // on each call.
          var generator = new SeawaterPowerGenerator(__instance, seawaterProto);

          // Wrap the generator in an entity
          var wrapper = new SeawaterGeneratorEntity(__instance, generator);

          // Register wrapper entity instead of the pump itself
          wrapper.ElectricityGenerator = s_registratorFactory.CreateAndRegisterFor(wrapper, 5);
        }
      }
    }

    // IElectricityGeneratingEntity wrapper for SeawaterPowerGenerator
    private class SeawaterGeneratorEntity : IElectricityGeneratingEntity {
      private readonly Machine m_machine;
      private readonly IElectricityGenerator m_generator;
      /// <summary>
      /// This stays null until Postfix assigns the registrator through the setter.
      /// </summary>
      private IElectricityGeneratorRegistrator m_registrator;

      public SeawaterGeneratorEntity(Machine machine, IElectricityGenerator generator) {
        m_machine = machine;
        m_generator = generator;
      }

      /// <summary>
      /// The setter exists because CreateAndRegisterFor needs the finished wrapper before its
      /// registrator can be stored back on it.
      /// </summary>
      public IElectricityGeneratorRegistrator ElectricityGenerator {
        get => m_registrator;
        set => m_registrator = value;
      }

      // IEntity delegation
      public EntityId Id => m_machine.Id;
      /// <summary>
      /// Identity and state come from the machine, so disabling or pausing the machine is reflected
      /// here.
      /// </summary>
      public Mafi.Core.Entities.EntityProto Prototype => m_machine.Prototype;
      public Mafi.Core.Entities.EntityContext Context => m_machine.Context;
      /// <summary>
      /// The name comes from the prototype's strings, not from the machine instance.
      /// </summary>
      public Mafi.Localization.LocStr Name => m_machine.Prototype.Strings.Name;
      public bool IsEnabled => m_machine.IsEnabled;
      public bool IsPaused => m_machine.IsPaused;
      public bool CanBePaused => m_machine.CanBePaused;
      public bool IsDestroyed => m_machine.IsDestroyed;
      public Mafi.Localization.LocStrFormatted DefaultTitle => m_machine.DefaultTitle;

      public void UpdateIsEnabled() => m_machine.UpdateIsEnabled();
      public void UpdateIsBroken() => m_machine.UpdateIsBroken();
      public void UpdateProperties() => m_machine.UpdateProperties();
      public void SetPaused(bool paused) => m_machine.SetPaused(paused);
      public void AddObserver(Mafi.Core.Entities.IEntityObserver observer) => m_machine.AddObserver(observer);
      public void RemoveObserver(Mafi.Core.Entities.IEntityObserver observer) => m_machine.RemoveObserver(observer);

      // IElectricityGenerator delegation
      public Mafi.Electricity MaxGenerationCapacity => m_generator.MaxGenerationCapacity;

      public Mafi.Electricity GetCurrentMaxGeneration(out bool canGenerate) {
        return m_generator.GetCurrentMaxGeneration(out canGenerate);
      }

      /// <summary>
      /// Arguments pass through unchanged, so the 10-unit seawater check and the min of free and
      /// maximum capacity decide the result.
      /// </summary>
      public Mafi.Electricity GenerateAsMuchAs(Mafi.Electricity freeCapacity, Mafi.Electricity currentMaxGeneration) {
        return m_generator.GenerateAsMuchAs(freeCapacity, currentMaxGeneration);
      }
    }
  }
}
