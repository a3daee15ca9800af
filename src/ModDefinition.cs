/*
 * Hooks the mod into the game's lifecycle. The constructor builds the manifest, JSON config and
 * Harmony instance and loads translations. RegisterPrototypes registers all products before the
 * seawater generator data. EarlyInit applies the Harmony patches. Initialize resolves the
 * generator registrator factory and passes it to SimplePatch. Dispose removes the patches made
 * under this mod's Harmony id.
 */
using System;
using HarmonyLib;
using Mafi;
using Mafi.Core.Factory.ElectricPower;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using QuavaVik.Localization;
using QuavaVik.Patches;

namespace QuavaVik {
    public sealed class ModDefinition : IMod, IDisposable {
        public string Name => "QuavaVik";
        public int Version => 100;
        public bool IsUiOnly => false;
        public Option<IConfig> ModConfig => Option.None;
        public ModManifest Manifest { get; }
        public ModJsonConfig JsonConfig { get; }
        
        private Harmony? m_harmony;
        
        public ModDefinition(ModManifest manifest) {
            Manifest = manifest;
            JsonConfig = new ModJsonConfig(this);
            // Dispose unpatches by this same id, so only patches made through this instance are
            // removed.
            m_harmony = new Harmony("com.evvanor.seawaterpower");
            // Translations load here, before RegisterPrototypes, so SeawaterPumpData can look up
            // its localized name and description.
            ModTranslation.Initialize(Manifest.RootDirectoryPath);
            Log.Info("[QuavaVik] 海水抽水机发电MOD已加载");
        }
        
        public void RegisterPrototypes(ProtoRegistrator registrator) {
            Log.Info("[QuavaVik] registering prototypes");
            registrator.RegisterAllProducts();
            registrator.RegisterData<SeawaterPumpData>();
        }
        
        public void RegisterDependencies(DependencyResolverBuilder depBuilder, ProtosDb protosDb, bool gameWasLoaded) {
            Log.Info("[QuavaVik] 依赖项注册完成");
        }
        
        public void EarlyInit(DependencyResolver resolver) {
            // Uses the instance created in the constructor; PatchAll applies every
            // Harmony-annotated patch class in this assembly.
            m_harmony.PatchAll();
            Log.Info("[QuavaVik] Harmony补丁应用成功");
        }
        
        public void Initialize(DependencyResolver resolver, bool gameWasLoaded) {
            var regFactory = resolver.Resolve<IElectricityGeneratorRegistratorFactory>();
            SimplePatch.Initialize(regFactory);
            Log.Info("[QuavaVik] MOD初始化完成");
        }
        
        public void MigrateJsonConfig(VersionSlim previousVersion, Mafi.Collections.Dict<string, object> oldConfig) {
        }
        
        public void Dispose() {
            // A failed unpatch is logged instead of rethrown, so disposal still reaches the final
            // log line.
            try { m_harmony?.UnpatchAll(m_harmony.Id); } catch (Exception ex) { Log.Error("[QuavaVik] 卸载补丁失败: " + ex.Message); }
            Log.Info("[QuavaVik] MOD已卸载");
        }
    }
}
