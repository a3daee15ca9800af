// Stand-in for the game's API (Mafi.Unity.* UI and the Mafi.Core.Syncers observers): only what the
// mod calls, plus the game's side that runs it, with plain bodies. Not the game's code. The screen
// is stood in for by a text rendering of what is visible.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mafi.Collections;
using Mafi.Collections.ReadonlyCollections;
using Mafi.Core.Entities;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Syncers;
using Mafi.Localization;
using Mafi.Unity.Audio;
using Mafi.Unity.InputControl;
using Mafi.Unity.Ui.Library;
using Mafi.Unity.Ui.Library.Inspectors;
using Mafi.Unity.UiStatic.Cursors;
using Mafi.Unity.UiToolkit;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Unity.UiToolkit.Library.FloatingPanel;
using Mafi.Unity.UiToolkit.ViewGroups;

namespace Mafi.Unity {
  public interface IUnityInputMgr { }
  public sealed class UnityInputMgr : IUnityInputMgr { }
}
namespace Mafi.Unity.Audio { public sealed class AudioDb { } }
namespace Mafi.Unity.InputControl { public sealed class CursorPickingManager { } }
namespace Mafi.Unity.UiStatic.Cursors { public sealed class CursorManager { } }
namespace Mafi.Unity.UiToolkit.Themes {
  public static class Cls {
    public const string panel = "panel";
    public const string panelBg = "panelBg";
  }
}
namespace Mafi.Unity.UiToolkit.Library.FloatingPanel { public interface IFloatingPositionPolicy { } }

namespace Mafi.Unity.UiToolkit {
  public readonly record struct Px(float Value) {
    public static Px Auto => new Px(-1);
    public Px Max(Px other) => Value >= other.Value ? this : other;
    public static Px operator +(Px a, Px b) => new Px(a.Value + b.Value);
    public static Px operator -(Px a, Px b) => new Px(a.Value - b.Value);
  }
  public static class PxExtensions {
    public static Px px(this int value) => new Px(value);
    public static Px pt(this int value) => new Px(value * 4);
  }
}

namespace Mafi.Core.Syncers {
  /// <summary>An observed value; Do acts on the render pass, DoOnSync on the sync pass.</summary>
  public sealed class Observer<A> {
    private readonly UiComponent m_owner;
    private readonly Func<A> m_a;
    internal Observer(UiComponent owner, Func<A> a) { m_owner = owner; m_a = a; }
    public Observer<A, B> Observe<B>(Func<B> b) => new Observer<A, B>(m_owner, m_a, b);
    public void Do(Action<A> action) => m_owner.AddSyncer(false, () => new object[] { m_a() }, v => action((A)v[0]));
    public void DoOnSync(Action<A> action) => m_owner.AddSyncer(true, () => new object[] { m_a() }, v => action((A)v[0]));
  }
  public sealed class Observer<A, B> {
    private readonly UiComponent m_owner;
    private readonly Func<A> m_a;
    private readonly Func<B> m_b;
    internal Observer(UiComponent owner, Func<A> a, Func<B> b) { m_owner = owner; m_a = a; m_b = b; }
    public Observer<A, B, C> Observe<C>(Func<C> c) => new Observer<A, B, C>(m_owner, m_a, m_b, c);
    public void Do(Action<A, B> action) => m_owner.AddSyncer(false, () => new object[] { m_a(), m_b() }, v => action((A)v[0], (B)v[1]));
  }
  public sealed class Observer<A, B, C> {
    private readonly UiComponent m_owner;
    private readonly Func<A> m_a;
    private readonly Func<B> m_b;
    private readonly Func<C> m_c;
    internal Observer(UiComponent owner, Func<A> a, Func<B> b, Func<C> c) { m_owner = owner; m_a = a; m_b = b; m_c = c; }
    public void Do(Action<A, B, C> action) => m_owner.AddSyncer(false, () => new object[] { m_a(), m_b(), m_c() }, v => action((A)v[0], (B)v[1], (C)v[2]));
  }
  /// <summary>An observed list, compared by its items.</summary>
  public sealed class IndexableObserver<T> {
    private readonly UiComponent m_owner;
    private readonly Func<IIndexable<T>> m_items;
    internal IndexableObserver(UiComponent owner, Func<IIndexable<T>> items) { m_owner = owner; m_items = items; }
    public void Do(Action<Lyst<T>> action) => m_owner.AddSyncer(false, () => new object[] { new Lyst<T>(m_items()) }, v => action((Lyst<T>)v[0]));
    public void DoOnSync(Action<Lyst<T>> action) => m_owner.AddSyncer(true, () => new object[] { new Lyst<T>(m_items()) }, v => action((Lyst<T>)v[0]));
  }
}

namespace Mafi.Unity.UiToolkit.Component {
  /// <summary>A UI tree node with children, visibility and observers.</summary>
  public class UiComponent {
    private sealed class Syncer {
      public bool OnSync;
      public Func<object[]> Read;
      public Action<object[]> Act;
      public object[] Last;
    }
    private readonly List<Syncer> m_syncers = new List<Syncer>();
    private readonly List<UiComponent> m_children = new List<UiComponent>();

    public IReadOnlyList<UiComponent> Children => m_children;
    public bool IsVisible { get; internal set; } = true;
    public bool IsEmpty => m_children.Count == 0;
    public bool IsNotEmpty => m_children.Count > 0;
    internal Func<Option<UiComponent>> Floater { get; set; }

    public void Add(UiComponent child) => m_children.Add(child);
    public void Add(IEnumerable<UiComponent> children) => m_children.AddRange(children);
    /// <summary>Adds a new child set up by the action.</summary>
    public void Add(Action<UiComponent> setup) {
      var child = new UiComponent();
      setup(child);
      Add(child);
    }
    public T AddAndReturn<T>(T child) where T : UiComponent { Add(child); return child; }
    public T AddCached<T>() where T : UiComponent, new() => AddAndReturn(new T());
    public void Clear() => m_children.Clear();

    public Observer<T> Observe<T>(Func<T> value) => new Observer<T>(this, value);
    public IndexableObserver<T> ObserveIndexable<T>(Func<IIndexable<T>> items) => new IndexableObserver<T>(this, items);
    internal void AddSyncer(bool onSync, Func<object[]> read, Action<object[]> act) => m_syncers.Add(new Syncer { OnSync = onSync, Read = read, Act = act });

    /// <summary>Runs this tree's observers of one pass; each acts on its first run and when a value changed.</summary>
    public void RunObservers(bool syncPass) {
      for (int i = 0; i < m_syncers.Count; i++) {
        var syncer = m_syncers[i];
        if (syncer.OnSync != syncPass) continue;
        var values = syncer.Read();
        if (syncer.Last != null && syncer.Last.Zip(values, SameValue).All(x => x)) continue;
        syncer.Last = values;
        syncer.Act(values);
      }
      foreach (var child in m_children.ToList()) child.RunObservers(syncPass);
    }

    private static bool SameValue(object a, object b) =>
      a is IEnumerable ea && b is IEnumerable eb && a is not string ? ea.Cast<object>().SequenceEqual(eb.Cast<object>()) : Equals(a, b);

    /// <summary>This component's own line on the screen, if any.</summary>
    protected virtual string Text => null;

    public virtual void Render(List<string> lines, string indent) {
      if (!IsVisible) return;
      if (Text != null) lines.Add(indent + Text);
      foreach (var child in m_children) child.Render(lines, indent);
      if (Floater?.Invoke() is { HasValue: true } floater) floater.Value.Render(lines, indent + "  ");
    }

    public string RenderInline() {
      var lines = new List<string>();
      Render(lines, "");
      return string.Join("  ", lines.Select(l => l.Trim()));
    }
  }

  /// <summary>Styles change no text, so they only hand the component back.</summary>
  public static class UiComponentExtensions {
    public static T Class<T>(this T c, string cls) where T : UiComponent => c;
    public static T AbsolutePositionAll<T>(this T c, Px inset) where T : UiComponent => c;
    public static T FixRepeatedBgForPanel<T>(this T c) where T : UiComponent => c;
    public static T StyleGroup<T>(this T c) where T : UiComponent => c;
    public static T MarginTop<T>(this T c, Px margin) where T : UiComponent => c;
    public static T MarginLeftRight<T>(this T c, Px margin) where T : UiComponent => c;
    public static T Padding<T>(this T c, Px padding) where T : UiComponent => c;
    public static T Padding<T>(this T c, Px top, Px right, Px bottom, Px left) where T : UiComponent => c;
    public static T MaxHeight<T>(this T c, Px height) where T : UiComponent => c;
    public static T AlignSelfStretch<T>(this T c) where T : UiComponent => c;
    public static T AlignSelfCenter<T>(this T c) where T : UiComponent => c;
    public static T AlignSelfEnd<T>(this T c) where T : UiComponent => c;
    public static T AlignItemsStretch<T>(this T c) where T : UiComponent => c;
    public static T AlignItemsCenter<T>(this T c) where T : UiComponent => c;
    public static T JustifyItemsCenter<T>(this T c) where T : UiComponent => c;
    public static T JustifyItemsSpaceBetween<T>(this T c) where T : UiComponent => c;
    public static T Fill<T>(this T c) where T : UiComponent => c;
    public static T Large<T>(this T c) where T : UiComponent => c;
    public static T Compact<T>(this T c) where T : UiComponent => c;
    public static T FontBold<T>(this T c) where T : UiComponent => c;
    public static T Color<T>(this T c, ColorRgba color) where T : UiComponent => c;
    public static T Visible<T>(this T c, bool visible) where T : UiComponent { c.IsVisible = visible; return c; }
    public static void VisibleForRender<T>(this T c, bool visible) where T : UiComponent => c.IsVisible = visible;
    public static T FloaterInteractive<T>(this T c, Func<Option<UiComponent>> content, IFloatingPositionPolicy policy) where T : UiComponent {
      c.Floater = content;
      return c;
    }
  }
}

namespace Mafi.Unity.UiToolkit.ViewGroups {
  public class Column : UiComponent {
    public Column() { }
    public Column(Px gap) { }
  }
  /// <summary>Shows its children on one line.</summary>
  public class Row : UiComponent {
    public Row() { }
    public Row(Px gap) { }
    public override void Render(List<string> lines, string indent) {
      if (!IsVisible) return;
      string line = string.Join("  ", Children.Select(c => c.RenderInline()).Where(t => t.Length > 0));
      if (line.Length > 0) lines.Add(indent + line);
    }
  }
  public class ScrollColumn : Column, IEnumerable<UiComponent> {
    public IEnumerator<UiComponent> GetEnumerator() => Children.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

namespace Mafi.Unity.UiToolkit.Library {
  public enum DisplayState { Neutral, Good, Bad }
  public interface IWindowHost {
    Window ChildWindow { get; set; }
  }

  public class Label : UiComponent {
    public enum InfoIconPos { BeforeContent, AfterContent }
    public LocStrFormatted Content { get; set; }
    public Label() { }
    public Label(LocStrFormatted text) { Content = text; }
    public Label Value(LocStrFormatted text) { Content = text; return this; }
    public void InfoIconPosition(InfoIconPos position) { }
    protected override string Text => Content.Value;
  }

  public class Display : UiComponent {
    public string ShownValue { get; private set; } = "";
    public Display MinDigits(int digits) => this;
    public Display Value(Percent value) { ShownValue = value.ToStringRounded(); return this; }
    protected override string Text => ShownValue;
  }

  public class Icon : UiComponent {
    private IProtoWithIcon m_proto;
    public Icon() { }
    public Icon(string path) { }
    public Icon Value(IProtoWithIcon proto) { m_proto = proto; return this; }
    protected override string Text => (m_proto as Proto)?.Strings.Name.Text;
  }

  public sealed record ButtonStyle(string Name);
  public class Button : UiComponent {
    public static readonly ButtonStyle Unity = new ButtonStyle("Unity");
    public static readonly ButtonStyle Primary = new ButtonStyle("Primary");
    internal Action OnClickAction;
    internal UpointsButtonFloater AttachedFloater;
    protected virtual string Caption => "";
    public void Click() => OnClickAction?.Invoke();
    /// <summary>
    /// The selected state is ignored in this stub, while the game shows the button as selected.
    /// </summary>
    public void Selected(bool selected) { }
    public UpointsButtonFloater AttachUpointsFloater() => AttachedFloater = new UpointsButtonFloater();
    protected override string Text => $"[{Caption}]" + (AttachedFloater == null ? "" : " " + AttachedFloater.RenderInline());
  }
  public static class ButtonExtensions {
    public static T OnClick<T>(this T button, Action action) where T : Button { button.OnClickAction = action; return button; }
  }
  public class ButtonIcon : Button {
    private readonly string m_icon;
    public ButtonIcon(ButtonStyle style, string icon) { m_icon = icon; }
    protected override string Caption => Path.GetFileNameWithoutExtension(m_icon);
  }
  public class ButtonIconText : Button {
    public LocStrFormatted Label { get; }
    public ButtonIconText(ButtonStyle style, string icon, LocStrFormatted text) { Label = text; }
    public ButtonIconText(string icon, LocStrFormatted text) { Label = text; }
    public ButtonIconText Toggleable() => this;
    protected override string Caption => Label.Value;
  }

  public class Toggle : UiComponent {
    private Action<bool> m_onValueChanged;
    private LocStrFormatted m_label;
    public bool Value { get; set; }
    public Toggle(bool value) { Value = value; }
    public Toggle Label(LocStrFormatted label) { m_label = label; return this; }
    public Toggle OnValueChanged(Action<bool> action) { m_onValueChanged = action; return this; }
    public void Click() { Value = !Value; m_onValueChanged?.Invoke(Value); }
    protected override string Text => $"[{(Value ? "x" : " ")}] {m_label}";
  }
  public static class ToggleExtensions {
    public static T ObserveValue<T>(this T toggle, Func<bool> value) where T : Toggle {
      toggle.Observe(value).Do(v => toggle.Value = v);
      return toggle;
    }
  }

  public class VerticalDivider : UiComponent { }

  public class Panel : UiComponent {
    public Column Body { get; } = new Column();
    public Panel() { Add(Body); }
    public Panel BodyAdd(Action<Column> style, params UiComponent[] children) {
      style(Body);
      Body.Add(children);
      return this;
    }
  }
  public class PanelFooterRow : UiComponent {
    public Row Body { get; } = new Row();
    public PanelFooterRow() { Add(Body); }
    public PanelFooterRow BodyAdd(Action<Row> style, params UiComponent[] children) {
      style(Body);
      Body.Add(children);
      return this;
    }
  }

  /// <summary>A window; its sync and render passes run the observers of its whole tree.</summary>
  public class Window : UiComponent, IWindowHost {
    public static readonly Px WINDOW_WIDTH_OVERHEAD = new Px(40);
    public Window ChildWindow { get; set; }
    /// <summary>
    /// The size is ignored in this stub, unlike the game, which sizes the window to it.
    /// </summary>
    public void WindowSize(Px width, Px height) { }
    public void SyncUpdate() => RunObservers(true);
    public void RenderUpdate() => RunObservers(false);
  }
}

namespace Mafi.Unity.Ui {
  /// <summary>Keys held down in this frame.</summary>
  public sealed class ShortcutsManager {
    public HashSet<string> KeysDown { get; } = new HashSet<string>();
    public string ToggleRecipesPicker => "ToggleRecipesPicker";
    public string Search => "Search";
    public bool IsDown(string shortcut) => KeysDown.Contains(shortcut);
  }

  public sealed class UiContext {
    public ShortcutsManager ShortcutsManager { get; }
    /// <summary>Commands scheduled for the simulation, in order.</summary>
    public List<object> ScheduledCommands { get; } = new List<object>();
    public UiContext(ShortcutsManager shortcutsManager) { ShortcutsManager = shortcutsManager; }
  }

  /// <summary>The game's own machine inspector.</summary>
  public sealed class MachineInspector : BaseInspector<Machine> {
    public MachineInspector(UiContext context) : base(context) { }
  }

  /// <summary>Opens an entity's inspector, chosen by the entity's class or a base class.</summary>
  public sealed class InspectorsManager {
    private readonly Dict<Type, Type> m_inspectorsImplTypes = new Dict<Type, Type> { [typeof(Machine)] = typeof(MachineInspector) };
    private readonly DependencyResolver m_resolver;
    public IReadOnlyList<IMod> Mods { get; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public InspectorsManager(AllImplementationsOf<IMod> allMods, AudioDb audioDb, CursorPickingManager cursorPickingManager,
      DependencyResolver resolver, CursorManager cursorManager, IUnityInputMgr inputMgr) {
      Mods = allMods.Implementations;
      m_resolver = resolver;
    }

    public IEntityInspector Open(IEntity entity) {
      for (var type = entity.GetType(); type != null; type = type.BaseType) {
        if (!m_inspectorsImplTypes.TryGetValue(type, out var inspectorType)) continue;
        var inspector = (IEntityInspector)m_resolver.Resolve(inspectorType);
        inspector.Open(entity);
        return inspector;
      }
      return null;
    }
  }

  /// <summary>Builds the game's UI: the inspectors manager, then every [GlobalDependency] class of the loaded mods.</summary>
  public static class GameUi {
    public static InspectorsManager Build(DependencyResolver resolver) {
      var manager = resolver.Resolve<InspectorsManager>();
      var mods = resolver.Resolve<AllImplementationsOf<IMod>>().Implementations;
      foreach (var type in mods.Select(m => m.GetType().Assembly).Distinct().SelectMany(a => a.GetTypes()))
        if (type.GetCustomAttribute<GlobalDependencyAttribute>() != null) resolver.Resolve(type);
      return manager;
    }
  }
}

namespace Mafi.Unity.Ui.Statistics {
  public sealed class StatisticsWindow {
    public sealed class Controller {
      /// <summary>
      /// This does nothing in this stub, while the game opens its statistics window on the
      /// maintenance stats.
      /// </summary>
      public void OpenAndShowMaintenanceStats(Option<ProductProto> product) { }
    }
  }
}

namespace Mafi.Unity.Ui.Library {
  public class PanelWithHeader : UiComponent {
    public LocStrFormatted TitleText { get; private set; }
    public PanelWithHeader Title(LocStrFormatted title) { TitleText = title; return this; }
    public PanelWithHeader Title(LocStrFormatted title, LocStrFormatted tooltip) => Title(title);
    public PanelWithHeader TitleTooltip(LocStrFormatted tooltip) => this;
    public override void Render(List<string> lines, string indent) {
      if (!IsVisible) return;
      lines.Add($"{indent}== {TitleText} ==");
      foreach (var child in Children) child.Render(lines, indent + "  ");
    }
  }

  public class ProductBufferUi : Column {
    private Option<ProductProto> m_product;
    private Quantity m_quantity;
    private Quantity m_capacity;
    public Row RightRow { get; } = new Row();
    public ProductBufferUi(bool compact) { Add(RightRow); }
    public void Values(Option<ProductProto> product, Quantity quantity, Quantity capacity) {
      m_product = product;
      m_quantity = quantity;
      m_capacity = capacity;
    }
    protected override string Text => m_product.HasValue ? $"{m_product.Value.Strings.Name}: {m_quantity} / {m_capacity}" : null;
  }

  public class ProductQuantityUi : UiComponent {
    private ProductQuantity m_value;
    public ProductQuantityUi Value(ProductQuantity value) { m_value = value; return this; }
    protected override string Text => m_value.Product == null ? null : m_value.ToString();
  }

  public class UpointsButtonFloater : UiComponent {
    private LocStrFormatted m_title;
    private Upoints m_cost;
    public Label CostSuffix { get; private set; }
    public UpointsButtonFloater Title(LocStrFormatted title) { m_title = title; return this; }
    public UpointsButtonFloater Desc(LocStrFormatted desc) => this;
    public UpointsButtonFloater Cost(Upoints cost) { m_cost = cost; return this; }
    public Label AddCostSuffix() => CostSuffix = new Label();
    protected override string Text => $"({m_title}: {m_cost}{(CostSuffix == null ? "" : " " + CostSuffix.Content)})";
  }
}

namespace Mafi.Unity.Ui.Library.Inspectors {
  public interface IEntityInspector {
    void Open(IEntity entity);
    void Refresh();
    bool InputUpdate();
    string RenderText();
  }

  public class InspectorStatusDisplay : Label {
    public void As(LocStrFormatted text, DisplayState state) => Content = text;
    public void AsIdle() => As(new LocStrFormatted("Idle"), DisplayState.Neutral);
    public void AsBroken() => As(new LocStrFormatted("Broken"), DisplayState.Bad);
    public void AsPaused() => As(new LocStrFormatted("Paused"), DisplayState.Neutral);
    public void AsNoWorkers() => As(new LocStrFormatted("No workers"), DisplayState.Bad);
    public void AsNoPower() => As(new LocStrFormatted("No power"), DisplayState.Bad);
    public void AsNoComputing() => As(new LocStrFormatted("No computing"), DisplayState.Bad);
    public void AsWaitingForInput() => As(new LocStrFormatted("Waiting for input"), DisplayState.Bad);
    public void AsFullOutput() => As(new LocStrFormatted("Output full"), DisplayState.Bad);
    public void AsWorking() => As(new LocStrFormatted("Working"), DisplayState.Good);
    protected override string Text => "Status: " + Content;
  }

  public class AlertIndicator : UiComponent {
    public sealed class Custom {
      public LocStrFormatted Message { get; set; }
      public Custom(LocStrFormatted message, string icon) { Message = message; }
    }
    private readonly List<Custom> m_visible = new List<Custom>();
    public void CustomNotificationVisible(Custom notification, bool visible) {
      m_visible.Remove(notification);
      if (visible) m_visible.Add(notification);
    }
    protected override string Text => m_visible.Count == 0 ? null : string.Join("  ", m_visible.Select(n => "! " + n.Message));
  }

  public class RecipesColumn : Column {
    public RecipesColumn(Px? gap) { }
    public Px FinalizeLayout(Px? maxWidth) => maxWidth ?? Px.Auto;
  }

  public class MachineRecipeUi : UiComponent {
    public IRecipeForUi Recipe { get; }
    public MachineRecipeUi(Func<IRecipeExecutorForUi> executor, IRecipeForUi recipe, Action<int, int> onReorder, Action<ProductProto> onProductClick) { Recipe = recipe; }
    protected override string Text => "Recipe: " + Recipe.Id;
  }

  public class MaintenanceBufferDetailedUi : UiComponent { }

  /// <summary>Lists the recipes; choosing one calls the add or remove action.</summary>
  public class RecipePicker : Window {
    private readonly Func<IEnumerable<IRecipeForUi>> m_assigned;
    private readonly Func<IEnumerable<IRecipeForUi>> m_all;
    private readonly Action<IRecipeForUi> m_onAdd;
    private readonly Action<IRecipeForUi> m_onRemove;
    public bool IsOpen { get; private set; }
    public RecipePicker(UiContext context, Func<IEnumerable<IRecipeForUi>> assigned, Func<IEnumerable<IRecipeForUi>> all, Action<IRecipeForUi> onAdd, Action<IRecipeForUi> onRemove) {
      m_assigned = assigned;
      m_all = all;
      m_onAdd = onAdd;
      m_onRemove = onRemove;
    }
    public void OpenIn(IWindowHost host) { host.ChildWindow = this; IsOpen = true; }
    public void Close() => IsOpen = false;
    public void FocusSearch() { }
    public void Choose(IRecipeForUi recipe) {
      if (m_assigned().Contains(recipe)) m_onRemove(recipe);
      else m_onAdd(recipe);
    }
    protected override string Text => IsOpen ? "Pick recipes: " + string.Join(", ", m_all().Select(r => r.Id)) : null;
  }

  /// <summary>An entity's inspector window: status, alerts and panels, refreshed by its observers.</summary>
  public abstract class BaseInspector<T> : Window, IEntityInspector where T : class, IEntity {
    public UiContext Context { get; }
    public T Entity { get; private set; }
    public InspectorStatusDisplay Status { get; } = new InspectorStatusDisplay();
    public AlertIndicator AlertIndicator { get; } = new AlertIndicator();

    protected BaseInspector(UiContext context) {
      Context = context;
      Add(Status);
      Add(AlertIndicator);
    }

    public void Open(IEntity entity) {
      Entity = (T)entity;
      Refresh();
    }
    public void Refresh() {
      SyncUpdate();
      RenderUpdate();
    }
    public void ScheduleCommand<TCmd>(TCmd command) => Context.ScheduledCommands.Add(command);
    public PanelWithHeader AddPanelWithHeader(params UiComponent[] children) {
      var panel = new PanelWithHeader();
      panel.Add(children);
      return AddAndReturn(panel);
    }
    public virtual bool InputUpdate() => false;

    public string RenderText() {
      var lines = new List<string> { "# " + (Entity as Machine)?.DefaultTitle };
      Render(lines, "");
      if (ChildWindow is { IsVisible: true }) ChildWindow.Render(lines, "  ");
      return string.Join(Environment.NewLine, lines);
    }
  }
}
