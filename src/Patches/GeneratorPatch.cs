using System;
using System.Reflection;
using HarmonyLib;
using Mafi;
using Mafi.Core.Products;
using Mafi.Base.Prototypes.Machines.PowerGenerators;
using Mafi.Core.Entities.Static;
using QuavaVik.Entities;

namespace QuavaVik.Patches {
  /// <summary>
  /// Patch to refill the seawater input buffer.
  /// This applies to SeawaterPowerGenerator instances which are infinite sources.
  /// </summary>
  [HarmonyPatch(typeof(ElectricityGeneratorFromProduct), "SimUpdate")]
  public static class ElectricityGeneratorFromProduct_SimUpdate_Patch {
    /// <summary>
    /// Runs after each simulation tick and tops the buffer up, so the fuel never runs out.
    /// </summary>
    public static void Postfix(ElectricityGeneratorFromProduct __instance) {
      // Only apply to our custom SeawaterPowerGenerator
      if (!(__instance is SeawaterPowerGenerator)) return;

      // Check if controller enabled
      if (!__instance.IsEnabled) return;

      // Get the input buffer via reflection
      var bufferField = typeof(ElectricityGeneratorFromProduct).GetField("m_inputBuffer", 
        BindingFlags.NonPublic | BindingFlags.Instance);
      // Private field read by name; if it is renamed the lookup yields null and the patch silently
      // does nothing.
      if (!(bufferField?.GetValue(__instance) is ProductBuffer buffer)) return;

      // If buffer is at max capacity, do nothing
      if (buffer.Quantity >= buffer.Capacity - 1.Quantity()) return;

      // Get the proto to access input product info
      var protoField = typeof(ElectricityGeneratorFromProduct).GetField("m_proto", 
        BindingFlags.NonPublic | BindingFlags.Instance);
      if (!(protoField?.GetValue(__instance) is ElectricityGeneratorFromProductProto proto)) return;

      // Fill buffer as much as possible
      var quantityToAdd = buffer.Capacity - buffer.Quantity;
      // Fills to full capacity; e.g. capacity 50 and quantity 20 stores up to 30, and only the
      // amount actually stored is reported below.
      var added = buffer.StoreAsMuchAs(quantityToAdd);
      
      // Report the product creation to stats
      if (added.IsPositive) {
        var productsManagerField = typeof(ElectricityGeneratorFromProduct).GetField("m_productsManager", 
          BindingFlags.NonPublic | BindingFlags.Instance);
        if (productsManagerField?.GetValue(__instance) is Mafi.Core.Products.IProductsManager productsManager) {
          // Reported as created so the refill balances the machine's later consumption in the
          // product totals.
          productsManager.ProductCreated(proto.InputProduct.Product, added, Mafi.Core.Products.CreateReason.MachineOutput);
        }
      }
    }
  }

  /// <summary>
  /// Patch to skip fuel use reporting for Seawater.
  /// </summary>
  [HarmonyPatch(typeof(Mafi.Core.Stats.FuelStatsCollector), "ReportFuelUseAndDestroy")]
  public static class FuelStatsCollector_ReportFuelUseAndDestroy_Patch {
    /// <summary>
    /// The id compared here is the game's seawater id, "Product_Seawater", the one that
    /// ElectricityGeneratorPatch looks up; only the exact string is matched.
    /// </summary>
    public static bool Prefix(Mafi.Core.Stats.FuelStatsCollector __instance, Mafi.Core.Products.ProductProto product, Mafi.Quantity quantity, Mafi.Core.Stats.FuelUsedBy reason) {
      // If this is Seawater, skip calling the original method
      if (product.Id.Value == Mafi.Base.Ids.Products.Seawater.Value) {
        // Returning false drops both the fuel statistics and the original's destroy step for this
        // product.
        return false; 
      }
      return true;
    }
  }

  /// <summary>
  /// Patch to prevent Seawater from being marked as "Consumed" when destroyed by machines.
  /// </summary>
  [HarmonyPatch(typeof(Mafi.Core.Products.ProductsManager), "ProductDestroyed", new Type[] { typeof(Mafi.Core.Products.ProductProto), typeof(Mafi.Quantity), typeof(Mafi.Core.Products.DestroyReason) })]
  public static class ProductsManager_ProductDestroyed_Patch {
    // Only machine destruction is blocked; other destroy reasons for seawater still reach the
    // original.
    public static bool Prefix(Mafi.Core.Products.ProductsManager __instance, Mafi.Core.Products.ProductProto product, Mafi.Quantity quantity, Mafi.Core.Products.DestroyReason reason) {
      if (product.Id.Value == Mafi.Base.Ids.Products.Seawater.Value && reason == Mafi.Core.Products.DestroyReason.DestroyedByMachine) {
        return false; // Block the original method
      }
      return true;
    }
  }

  /// <summary>
  /// Patch to prevent ProductStats from recording Seawater consumption by machines.
  /// </summary>
  [HarmonyPatch(typeof(Mafi.Core.Products.ProductStats), "ProductDestroyed")]
  public static class ProductStats_ProductDestroyed_Patch {
    /// <summary>
    /// Product is read from a private field because the patched method does not receive it; if the
    /// field is missing, product is null and recording proceeds.
    /// </summary>
    public static bool Prefix(Mafi.Core.Products.ProductStats __instance, Mafi.Quantity quantity, Mafi.Core.Products.DestroyReason reason) {
      var productField = typeof(Mafi.Core.Products.ProductStats).GetField("m_product", BindingFlags.NonPublic | BindingFlags.Instance);
      var product = productField?.GetValue(__instance) as Mafi.Core.Products.ProductProto;
      
      if (product != null && product.Id.Value == Mafi.Base.Ids.Products.Seawater.Value && reason == Mafi.Core.Products.DestroyReason.DestroyedByMachine) {
        return false; // Block original ProductStats recording
      }
      return true;
    }
  }

  /// <summary>
  /// Patch to prevent ProductStats from recording Seawater consumption via Ϝ_RecordUsage.
  /// </summary>
  [HarmonyPatch(typeof(Mafi.Core.Products.ProductStats), "Ϝ_RecordUsage")]
  public static class ProductStats_RecordUsage_Patch {
    /// <summary>
    /// Same filter as the ProductDestroyed patch, applied to the second recording path.
    /// </summary>
    public static bool Prefix(Mafi.Core.Products.ProductStats __instance, Mafi.Quantity quantity, Mafi.Core.Products.DestroyReason reason) {
      var productField = typeof(Mafi.Core.Products.ProductStats).GetField("m_product", BindingFlags.NonPublic | BindingFlags.Instance);
      var product = productField?.GetValue(__instance) as Mafi.Core.Products.ProductProto;
      
      if (product != null && product.Id.Value == Mafi.Base.Ids.Products.Seawater.Value && reason == Mafi.Core.Products.DestroyReason.DestroyedByMachine) {
        return false; // Block original ProductStats recording
      }
      return true;
    }
  }

  /// <summary>
  /// Patch to report full generation capacity while the input buffer holds seawater.
  /// </summary>
  [HarmonyPatch(typeof(ElectricityGeneratorFromProduct), "GetCurrentMaxGeneration")]
  public static class ElectricityGeneratorFromProduct_GetCurrentMaxGeneration_Patch {
    /// <summary>
    /// Only overrides the result when the buffer holds something; an empty buffer keeps the
    /// original value.
    /// </summary>
    public static void Postfix(ElectricityGeneratorFromProduct __instance, ref Mafi.Electricity __result) {
      if (!(__instance is SeawaterPowerGenerator)) return;
      
      // Check if controller enabled
      if (!__instance.IsEnabled) return;

      var bufferField = typeof(ElectricityGeneratorFromProduct).GetField("m_inputBuffer", BindingFlags.NonPublic | BindingFlags.Instance);
      if (!(bufferField?.GetValue(__instance) is ProductBuffer buffer) || buffer.IsEmpty) return;

      // Force full generation capacity
      var protoField = typeof(ElectricityGeneratorFromProduct).GetField("m_proto", BindingFlags.NonPublic | BindingFlags.Instance);
      if (protoField?.GetValue(__instance) is ElectricityGeneratorFromProductProto proto) {
        __result = proto.OutputElectricity;
      }
    }
  }

  /// <summary>
  /// Patch to keep the input buffer filled and ensure power is generated.
  /// </summary>
  [HarmonyPatch(typeof(ElectricityGeneratorFromProduct), "GenerateAsMuchAs")]
  public static class ElectricityGeneratorFromProduct_GenerateAsMuchAs_Patch {
    // Prefix: Refill the buffer before consumption happens
    public static void Prefix(ElectricityGeneratorFromProduct __instance) {
      // Refills before the original consumes, so the consumption within this call always finds
      // fuel.
      if (!(__instance is SeawaterPowerGenerator)) return;
      
      // Check if controller enabled
      if (!__instance.IsEnabled) return;

      var bufferField = typeof(ElectricityGeneratorFromProduct).GetField("m_inputBuffer", BindingFlags.NonPublic | BindingFlags.Instance);
      if (!(bufferField?.GetValue(__instance) is ProductBuffer buffer)) return;
      
      var protoField = typeof(ElectricityGeneratorFromProduct).GetField("m_proto", BindingFlags.NonPublic | BindingFlags.Instance);
      if (!(protoField?.GetValue(__instance) is ElectricityGeneratorFromProductProto proto)) return;
      
      // Refill buffer to twice the input quantity before generation
      var needed = (proto.InputProduct.Quantity * 2) - buffer.Quantity;
      if (needed.IsPositive) {
        var added = buffer.StoreAsMuchAs(needed);
        if (added.IsPositive) {
          var productsManagerField = typeof(ElectricityGeneratorFromProduct).GetField("m_productsManager", BindingFlags.NonPublic | BindingFlags.Instance);
          if (productsManagerField?.GetValue(__instance) is Mafi.Core.Products.IProductsManager productsManager) {
            productsManager.ProductCreated(proto.InputProduct.Product, added, Mafi.Core.Products.CreateReason.MachineOutput);
          }
        }
      }
    }

    // Postfix: Generate some power when nothing was generated but the buffer holds seawater
    public static void Postfix(ElectricityGeneratorFromProduct __instance, ref Mafi.Electricity __result) {
      if (!(__instance is SeawaterPowerGenerator)) return;
      
      // Check if controller enabled
      if (!__instance.IsEnabled) return;

      var bufferField = typeof(ElectricityGeneratorFromProduct).GetField("m_inputBuffer", BindingFlags.NonPublic | BindingFlags.Instance);
      if (!(bufferField?.GetValue(__instance) is ProductBuffer buffer) || buffer.IsEmpty) return;
      
      var protoField = typeof(ElectricityGeneratorFromProduct).GetField("m_proto", BindingFlags.NonPublic | BindingFlags.Instance);
      if (!(protoField?.GetValue(__instance) is ElectricityGeneratorFromProductProto proto)) return;
      
      // Only replaces a zero result; a nonzero original result is kept.
      if (__result.IsZero) {
        // Floor is the smaller of the proto's output and 100 kW, so it never exceeds the rated
        // output.
        __result = proto.OutputElectricity.Min(Mafi.Electricity.FromKw(100));
      }
    }
  }
}
