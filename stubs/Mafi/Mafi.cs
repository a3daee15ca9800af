// Stand-in for the game's API (namespaces Mafi, Mafi.Numerics, Mafi.Collections*, Mafi.Localization,
// Mafi.Serialization): only what the mod calls, with plain bodies. Not the game's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mafi.Collections;
using Mafi.Localization;
using Mafi.Numerics;
using Mafi.Serialization;

namespace Mafi {
  public static class Log {
    /// <summary>
    /// Log lines go to the console in this stub, while the game writes them to its own log.
    /// </summary>
    public static void Info(string msg) => Console.WriteLine("[INFO] " + msg);
    public static void Warning(string msg) => Console.WriteLine("[WARN] " + msg);
    public static void Error(string msg) => Console.WriteLine("[ERROR] " + msg);
  }

  public interface IConfig { }
  public interface IIsSafeAsHashKey { }
  public readonly record struct VersionSlim(int Major, int Minor);
  public readonly record struct ColorRgba(int Rgb, int Alpha);

  public readonly struct NoneOption { }
  public static class Option {
    public static NoneOption None => default;
    public static Option<T> Create<T>(T value) where T : class => value == null ? default : new Option<T>(value);
  }
  public readonly struct Option<T> {
    private readonly T m_value;
    public bool HasValue { get; }
    public T Value => HasValue ? m_value : throw new InvalidOperationException("Option has no value");
    public Option(T value) { m_value = value; HasValue = value != null; }
    public static Option<T> None => default;
    public static implicit operator Option<T>(T value) => new Option<T>(value);
    public static implicit operator Option<T>(NoneOption _) => default;
    public static void Serialize(Option<T> value, BlobWriter writer) {
      writer.Write(value.HasValue);
      if (value.HasValue) writer.WriteObject(value.Value);
    }
    public static Option<T> Deserialize(BlobReader reader) => reader.Read<bool>() ? new Option<T>(reader.ReadObject<T>()) : default;
  }

  public readonly record struct Electricity(long Watts) {
    public static Electricity Zero => default;
    public static Electricity FromKw(int kw) => new Electricity(kw * 1000L);
    public bool IsZero => Watts == 0;
    public bool IsNotPositive => Watts <= 0;
    public Electricity Min(Electricity other) => Watts <= other.Watts ? this : other;
    public static Electricity operator +(Electricity a, Electricity b) => new Electricity(a.Watts + b.Watts);
    public static Electricity operator -(Electricity a, Electricity b) => new Electricity(a.Watts - b.Watts);
    public override string ToString() => Watts >= 1_000_000 ? $"{Watts / 1e6:0.###} MW" : $"{Watts / 1e3:0.###} kW";
  }

  public readonly record struct Quantity(int Value) : IComparable<Quantity> {
    public static Quantity Zero => default;
    public bool IsPositive => Value > 0;
    public bool IsZero => Value == 0;
    public Quantity Min(Quantity other) => Value <= other.Value ? this : other;
    public int CompareTo(Quantity other) => Value.CompareTo(other.Value);
    public static Quantity operator +(Quantity a, Quantity b) => new Quantity(a.Value + b.Value);
    public static Quantity operator -(Quantity a, Quantity b) => new Quantity(a.Value - b.Value);
    public static Quantity operator *(Quantity a, int b) => new Quantity(a.Value * b);
    public static bool operator >=(Quantity a, Quantity b) => a.Value >= b.Value;
    public static bool operator <=(Quantity a, Quantity b) => a.Value <= b.Value;
    public static bool operator >(Quantity a, Quantity b) => a.Value > b.Value;
    public static bool operator <(Quantity a, Quantity b) => a.Value < b.Value;
    public override string ToString() => Value.ToString();
  }

  /// <summary>A fraction where 1 is 100%.</summary>
  public readonly record struct Percent(double Fraction) {
    public static Percent Hundred => new Percent(1);
    public bool IsNearHundred => Math.Abs(Fraction - 1) < 0.005;
    public float ToFloat() => (float)Fraction;
    public string ToStringRounded() => $"{Math.Round(Fraction * 100)}%";
    public static bool operator <(Percent a, Percent b) => a.Fraction < b.Fraction;
    public static bool operator >(Percent a, Percent b) => a.Fraction > b.Fraction;
    public override string ToString() => ToStringRounded();
  }

  public readonly record struct Duration(int Ticks) {
    public override string ToString() => $"{Ticks / 10} s";
  }
  public readonly record struct Upoints(int Value) {
    public override string ToString() => $"{Value} Upoints";
  }

  public readonly record struct HeightTilesI(int Value);
  public readonly record struct ThicknessTilesI(int Value);
  public readonly record struct HeightTilesF(float Value) {
    public static HeightTilesF Zero => default;
    public static bool operator >(HeightTilesF a, HeightTilesF b) => a.Value > b.Value;
    public static bool operator <(HeightTilesF a, HeightTilesF b) => a.Value < b.Value;
  }

  public readonly record struct RelTile2i(int X, int Y) {
    public static RelTile2i Zero => default;
    public static RelTile2i One => new RelTile2i(1, 1);
    /// <summary>Turns by quarter turns counter-clockwise.</summary>
    public RelTile2i Rotate(int quarterTurns) {
      var t = this;
      for (int i = 0; i < (quarterTurns % 4 + 4) % 4; i++) t = new RelTile2i(-t.Y, t.X);
      return t;
    }
  }

  /// <summary>Position of a building and its rotation in quarter turns.</summary>
  public readonly record struct TileTransform(Tile3i Position, int Rotation = 0);

  public static class NumbersExtensions {
    public static Electricity Mw(this int value) => new Electricity(value * 1_000_000L);
    public static Electricity Kw(this int value) => new Electricity(value * 1000L);
    public static Quantity Quantity(this int value) => new Quantity(value);
    public static Percent Percent(this int value) => new Percent(value / 100.0);
    public static Percent Percent(this float value) => new Percent(value / 100.0);
    public static Duration Seconds(this int value) => new Duration(value * 10);
  }

  public enum RegistrationMode { AsEverything }

  /// <summary>The game builds a class so marked, with its UI, for every loaded mod.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class GlobalDependencyAttribute : Attribute {
    public GlobalDependencyAttribute(RegistrationMode mode, bool onlyInDebug, bool onlyInDevOnly) { }
  }

  public sealed class AllImplementationsOf<T> {
    public IReadOnlyList<T> Implementations { get; }
    public AllImplementationsOf(IEnumerable<T> implementations) { Implementations = implementations.ToArray(); }
  }

  /// <summary>
  /// Gives registered instances; a class is built once by its constructor, an interface or abstract
  /// type by the registered class that implements it.
  /// </summary>
  public sealed class DependencyResolver {
    private readonly Dictionary<Type, object> m_instances = new Dictionary<Type, object>();
    private readonly List<Type> m_classes;

    internal DependencyResolver(Dictionary<Type, object> instances, List<Type> classes) {
      foreach (var kv in instances) m_instances[kv.Key] = kv.Value;
      m_classes = classes;
      m_instances[typeof(DependencyResolver)] = this;
    }

    public T Resolve<T>() => (T)Resolve(typeof(T));

    public object Resolve(Type type) {
      if (m_instances.TryGetValue(type, out var instance)) return instance;
      var cls = type.IsAbstract || type.IsInterface
        ? m_classes.FirstOrDefault(type.IsAssignableFrom) ?? throw new InvalidOperationException("Nothing registered for " + type.Name)
        : type;
      if (cls != type) return m_instances[type] = Resolve(cls);
      var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
      instance = ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
      return m_instances[type] = instance;
    }
  }
}

namespace Mafi.Numerics {
  public readonly record struct Tile2i(int X, int Y) {
    public static Tile2i operator +(Tile2i a, RelTile2i b) => new Tile2i(a.X + b.X, a.Y + b.Y);
  }
  public readonly record struct Tile3i(int X, int Y, int Z) {
    public Tile2i Xy => new Tile2i(X, Y);
  }
}

namespace Mafi.Collections.ReadonlyCollections {
  public interface IIndexable<T> : IEnumerable<T> {
    int Count { get; }
    T this[int index] { get; }
  }
}

namespace Mafi.Collections {
  using Mafi.Collections.ReadonlyCollections;

  public class Lyst<T> : List<T>, IIndexable<T> {
    public Lyst() { }
    public Lyst(IEnumerable<T> items) : base(items) { }
    public bool IsNotEmpty => Count > 0;
    public Lyst<T> ClearAndReturn() { Clear(); return this; }
  }
  public class Set<T> : HashSet<T> {
    public bool IsNotEmpty => Count > 0;
  }
  public class Dict<TKey, TValue> : Dictionary<TKey, TValue> { }
}

namespace Mafi.Collections.ImmutableCollections {
  public static class ImmutableArray {
    public static ImmutableArray<T> Create<T>(params T[] items) => new ImmutableArray<T>(items);
  }
  public readonly struct ImmutableArray<T> : IEnumerable<T> {
    private readonly T[] m_items;
    public ImmutableArray(IEnumerable<T> items) { m_items = items.ToArray(); }
    public static ImmutableArray<T> Empty => new ImmutableArray<T>(Array.Empty<T>());
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(m_items ?? Array.Empty<T>())).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

namespace Mafi.Localization {
  public readonly record struct LocStr(string Text) {
    public LocStrFormatted Format(string arg) => new LocStrFormatted(string.Format(Text, arg));
    public LocStrFormatted AppendColon() => new LocStrFormatted(Text + ":");
    public static implicit operator LocStrFormatted(LocStr str) => new LocStrFormatted(str.Text);
    public override string ToString() => Text;
  }
  public readonly record struct LocStrFormatted(string Value) {
    public static LocStrFormatted Empty => new LocStrFormatted("");
    public bool IsNotEmpty => !string.IsNullOrEmpty(Value);
    public override string ToString() => Value;
  }
  public static class LocExtensions {
    public static LocStrFormatted AsLoc(this string text) => new LocStrFormatted(text);
  }
  public sealed record LangInfo(string CultureInfoId);
  public static class LocalizationManager {
    /// <summary>The game's language: here, the system's UI culture.</summary>
    public static LangInfo CurrentLangInfo => new LangInfo(CultureInfo.CurrentUICulture.Name);
  }
  public static class TmpIcon {
    public const string ClockIcon = "<clock>";
  }
  /// <summary>The game's own UI strings that the mod shows.</summary>
  public static class Tr {
    public static readonly LocStr EntityStatus__InvalidPlacement = new LocStr("Invalid placement");
    public static readonly LocStr EntityStatus__NoRecipe = new LocStr("No recipe");
    public static readonly LocStr EntityStatus__WorkingPartially = new LocStr("Working at {0}");
    public static readonly LocStr EntityStatus__WaitingForProductsTooltip = new LocStr("Waiting for");
    public static readonly LocStr BoostMachine__Enable = new LocStr("Boost");
    public static readonly LocStr BoostMachine__Disable = new LocStr("Stop boost");
    public static readonly LocStr BoostMachine__Tooltip = new LocStr("Speeds the machine up");
    public static readonly LocStr RemoveProductsInBuffers__Title = new LocStr("Discard products");
    public static readonly LocStr RemoveProductsInBuffers__Tooltip = new LocStr("Discards products that no recipe uses");
    public static readonly LocStr Recipes = new LocStr("Recipes");
    public static readonly LocStr Recipes__Tooltip = new LocStr("Recipes the machine runs");
    public static readonly LocStr Recipes__SetAction = new LocStr("Set recipes");
    public static readonly LocStr NoRecipesAssigned = new LocStr("No recipes assigned");
    public static readonly LocStr NotifyOnLowReserve = new LocStr("Notify on low reserve");
    public static readonly LocStr ReserveStatus = new LocStr("Reserve");
    public static readonly LocStr Statistics = new LocStr("Statistics");
    public static readonly LocStr GlobalMaintenanceDemand__Title = new LocStr("Maintenance");
    public static readonly LocStr GlobalMaintenanceStatus__Tooltip = new LocStr("Maintenance demand and supply");
  }
}

namespace Mafi.Serialization {
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class GenerateSerializerAttribute : Attribute {
    public GenerateSerializerAttribute(bool customClassDataSerialization, string customName, int version) { }
  }
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SerializableExternallyAttribute : Attribute {
    public SerializableExternallyAttribute(Type type) { }
  }
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class DoNotSaveAttribute : Attribute {
    public DoNotSaveAttribute(int sinceSaveVersion, Type resolvedType) { }
  }
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public sealed class NewInSaveVersionAttribute : Attribute {
    public NewInSaveVersionAttribute(int saveVersion, Type defaultType, string defaultMember, Type resolvedType, string resolvedMember) { }
  }
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class InitAfterLoadAttribute : Attribute {
    public InitAfterLoadAttribute(InitPriority priority) { }
  }
  public enum InitPriority { High }

  /// <summary>Keeps the written values in memory, in order. Objects are written once, then by reference.</summary>
  public sealed class BlobWriter {
    internal readonly List<object> Values = new List<object>();
    private readonly Dictionary<object, int> m_written = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);

    public void Write<T>(T value) => Values.Add(value);

    /// <summary>Writes the runtime type, then the object through that type's static Serialize.</summary>
    public void WriteObject(object value) {
      var type = value?.GetType();
      Write(type);
      var serialize = type == null ? null : FindStatic(type, "Serialize");
      if (serialize != null) serialize.Invoke(null, new[] { value, this });
      else if (type != null) Write(value);
    }

    public bool TryStartClassSerialization<T>(T value) {
      if (value == null) { Write(-1); return false; }
      if (m_written.TryGetValue(value, out int id)) { Write(id); return false; }
      m_written[value] = id = m_written.Count;
      Write(id);
      Write(value.GetType());
      return true;
    }

    public void EnqueueDataSerialization(object value, Action<object, BlobWriter> action) => action(value, this);

    internal static MethodInfo FindStatic(Type type, string name) {
      for (var t = type; t != null; t = t.BaseType) {
        var m = t.GetMethod(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
        if (m != null) return m;
      }
      return null;
    }
  }

  /// <summary>
  /// Reads what a BlobWriter kept. Objects come back as new instances; members named in
  /// RegisterResolvedMember are injected and methods named in RegisterInitAfterLoad called when
  /// loading ends.
  /// </summary>
  public sealed class BlobReader {
    private readonly List<object> m_values;
    private readonly DependencyResolver m_resolver;
    private readonly List<object> m_objects = new List<object>();
    private readonly List<Action> m_resolves = new List<Action>();
    private readonly List<(InitPriority priority, Action action)> m_inits = new List<(InitPriority, Action)>();
    private int m_position;

    public int LoadedSaveVersion { get; }

    public BlobReader(BlobWriter writer, int saveVersion, DependencyResolver resolver) {
      m_values = writer.Values;
      LoadedSaveVersion = saveVersion;
      m_resolver = resolver;
    }

    public T Read<T>() => (T)m_values[m_position++];

    public T ReadObject<T>() {
      var type = Read<Type>();
      if (type == null) return default;
      var deserialize = BlobWriter.FindStatic(type, "Deserialize");
      return deserialize != null ? (T)deserialize.Invoke(null, new object[] { this }) : Read<T>();
    }

    public bool TryStartClassDeserialization<T>(out T obj) {
      int id = Read<int>();
      if (id < 0) { obj = default; return false; }
      if (id < m_objects.Count) { obj = (T)m_objects[id]; return false; }
      obj = (T)RuntimeHelpers.GetUninitializedObject(Read<Type>());
      m_objects.Add(obj);
      return true;
    }

    public void EnqueueDataDeserialization(object obj, Action<object, BlobReader> action, Action after) {
      action(obj, this);
      after?.Invoke();
    }

    public void RegisterResolvedMember<T>(T obj, string fieldName, Type type, bool throwIfMissing) {
      var field = typeof(T).GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      if (field == null) { Log.Warning($"Load: no member {fieldName} on {typeof(T).Name}"); return; }
      m_resolves.Add(() => field.SetValue(obj, m_resolver.Resolve(type)));
    }

    public void RegisterInitAfterLoad<T>(T obj, string methodName, InitPriority priority) {
      var method = typeof(T).GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      if (method == null) { Log.Warning($"Load: no method {methodName} on {typeof(T).Name}"); return; }
      m_inits.Add((priority, () => method.Invoke(obj, new object[] { LoadedSaveVersion })));
    }

    /// <summary>Ends loading: injects the resolved members, then runs the after-load methods by priority.</summary>
    public void FinishLoading() {
      m_resolves.ForEach(a => a());
      foreach (var init in m_inits.OrderBy(i => i.priority)) init.action();
      m_resolves.Clear();
      m_inits.Clear();
    }
  }
}
