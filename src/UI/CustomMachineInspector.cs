/*
 * Builds the inspector window shown for a selected machine and, from its constructor, points the
 * game's inspector registry at itself for the Machine type. The constructor wires every panel to
 * observers on the inspected entity, so each value the game reports (state, utilization, buffers,
 * assigned recipes, boost cost) is pushed into widgets as it changes. Player actions are not
 * applied directly: buttons, the recipe picker, toggles and reorder callbacks all schedule
 * commands carrying the entity id. Panels for specific machine kinds (seawater generator, virtual
 * mining, maintenance depot) are built for every machine and only shown or hidden by sync
 * observers when the inspected entity changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Mafi;
using Mafi.Collections;
using Mafi.Collections.ReadonlyCollections;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Factory.WellPumps;
using Mafi.Core.Maintenance;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Syncers;
using Mafi.Core.Vehicles;
using Mafi.Localization;
using Mafi.Unity.UiToolkit;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Unity.UiToolkit.Library.FloatingPanel;
using Mafi.Unity.UiToolkit.Themes;
using Mafi.Unity.UiToolkit.ViewGroups;
using Mafi.Unity.Ui;
using Mafi.Unity.Ui.Library;
using Mafi.Unity.Ui.Library.Inspectors;
using Mafi.Unity.Ui.Statistics;
using QuavaVik.Localization;

namespace QuavaVik.UI
{
    [GlobalDependency(RegistrationMode.AsEverything, false, false)]
    class CustomMachineInspector : BaseInspector<Machine>
    {
        /// <summary>
        /// Floor for the window width; the recipe observer widens the window past it when the
        /// laid-out recipes need more room, but never shrinks it below this.
        /// </summary>
        private static readonly Px MIN_WIDTH = 650.px();
        /// <summary>
        /// Last state passed through the status observer, kept so the status floater can decide
        /// what to show without reading the entity again.
        /// </summary>
        public Mafi.Core.Factory.Machines.Machine.State lastSeenStatus;
        /// <summary>
        /// Reused set that the status floater fills with the inputs the machine lacks.
        /// </summary>
        public Mafi.Collections.Set<Mafi.Core.Products.ProductProto> missingProducts;
        public AlertIndicator.Custom slowDownNotif;
        public UpointsButtonFloater boostBtnFloater;
        public ButtonIconText boostBtn;
        /// <summary>
        /// Reused list filled with the products that clearing unused buffers would discard; cleared
        /// before each fill.
        /// </summary>
        public Lyst<ProductQuantity> productsCache;
        public ButtonIcon trashBtn;
        public VerticalDivider trashBtnDivider;
        public Row trashProductsRow;
        /// <summary>
        /// UI per recipe prototype, kept across rebuilds so a recipe that stays or comes back
        /// reuses its existing row.
        /// </summary>
        public Dict<RecipeProto, MachineRecipeUi> recipesCache;
        public Action<int, int> onReorder;
        public ButtonIconText addRemoveRecipesBtn;
        public ButtonIconText addFirstRecipeBtn;
        /// <summary>
        /// The inspected machine cast to the virtual mining interface, or null when it does not
        /// implement it; the reserve panel, its toggle and its buffer values all read this field.
        /// </summary>
        public IVirtualResourceMiningEntity lastSeenVirtualMiningEntity;
        public PanelWithHeader reservePanel;
        public PanelWithHeader seawaterPanel;
        public ProductBufferUi bufferUi;
        public PanelWithHeader maintenancePanel;
        public IMaintenanceBufferReadonly buffer;
        public MaintenanceBufferDetailedUi floater;

        /// <summary>
        /// Picker for assigning recipes; opened by both footer recipe buttons and by the shortcut
        /// in InputUpdate.
        /// </summary>
        private readonly RecipePicker m_recipePicker;

        /// <summary>
        /// Writes into the inspectors manager's private type map through reflection so that the
        /// manager's Machine entry now resolves to this class.
        /// </summary>
        public CustomMachineInspector(UiContext context, StatisticsWindow.Controller statisticsController, InspectorsManager inspectorsManager)
            : base(context)
        {
            (AccessTools.Field(typeof(InspectorsManager), "m_inspectorsImplTypes").GetValue(inspectorsManager) as Dict<System.Type, System.Type>)[typeof(Machine)] = typeof(CustomMachineInspector);

            // Starts at the minimum width with automatic height; the recipe observer resizes it
            // later.
            this.WindowSize(CustomMachineInspector.MIN_WIDTH, Px.Auto);
            // Initial value so the status floater has a defined state before the first observer
            // run.
            lastSeenStatus = Mafi.Core.Factory.Machines.Machine.State.IdleNoRecipeAssigned;
            // One callback over state, utilization and speed factor, so the status line is
            // recomputed when any of the three changes.
            this.Observe<Mafi.Core.Factory.Machines.Machine.State>(() => this.Entity.CurrentState).Observe<Percent>(() => this.Entity.Utilization).Observe<Percent>(() => this.Entity.SpeedFactor).Do((state, utilization, speedFactor) =>
            {
                this.lastSeenStatus = state;
                switch (state)
                {
                    case Mafi.Core.Factory.Machines.Machine.State.IdleNoRecipeAssigned:
                        this.Status.AsIdle();
                        break;
                    case Mafi.Core.Factory.Machines.Machine.State.Broken:
                        this.Status.AsBroken();
                        break;
                    case Mafi.Core.Factory.Machines.Machine.State.PausedByUser:
                        this.Status.AsPaused();
                        break;
                    case Mafi.Core.Factory.Machines.Machine.State.NoWorkers:
                        this.Status.AsNoWorkers();
                        break;
                    case Mafi.Core.Factory.Machines.Machine.State.NoPower:
                        this.Status.AsNoPower();
                        break;
                    case Mafi.Core.Factory.Machines.Machine.State.MissingEntityForResearch:
                        this.Status.AsNoComputing();
                        break;
                    case Mafi.Core.Factory.Machines.Machine.State.NoInputProducts:
                        this.Status.AsWaitingForInput();
                        break;
                    case Mafi.Core.Factory.Machines.Machine.State.InvalidFootprint:
                        this.Status.As((LocStrFormatted)Tr.EntityStatus__InvalidPlacement, DisplayState.Bad);
                        break;
                    case Mafi.Core.Factory.Machines.Machine.State.FullOutput:
                        this.Status.AsFullOutput();
                        break;
                    case Mafi.Core.Factory.Machines.Machine.State.NoRecipe:
                        this.Status.As((LocStrFormatted)Tr.EntityStatus__NoRecipe, DisplayState.Bad);
                        break;
                    case Mafi.Core.Factory.Machines.Machine.State.Working:
                        // Working at less than full utilization shows the partial text with that
                        // percentage; for example 80% utilization shows the partial status with 80
                        // and skips the speed check.
                        if (utilization < Percent.Hundred)
                        {
                            this.Status.As(Tr.EntityStatus__WorkingPartially.Format(utilization.ToStringRounded()), DisplayState.Neutral);
                            break;
                        }
                        // Reached only at full utilization; a speed factor that is not near 100%
                        // is shown the same way, using its own percentage.
                        if (!speedFactor.IsNearHundred)
                        {
                            this.Status.As(Tr.EntityStatus__WorkingPartially.Format(speedFactor.ToStringRounded()), DisplayState.Neutral);
                            break;
                        }
                        this.Status.AsWorking();
                        break;
                }
            });
            this.missingProducts = new Mafi.Collections.Set<Mafi.Core.Products.ProductProto>();
            // The floater content is produced by this callback and is empty (None) unless the
            // machine is waiting for inputs and at least one missing product was found, in which
            // case it lists their icons after a label.
            this.Status.FloaterInteractive<InspectorStatusDisplay>(() => {
                if (this.lastSeenStatus == Mafi.Core.Factory.Machines.Machine.State.NoInputProducts)
                {
                    this.Entity.GetAllMissingInputs(this.missingProducts);
                    if (this.missingProducts.IsNotEmpty)
                    {
                        IEnumerable<Icon> icons = ((IEnumerable<ProductProto>)this.missingProducts).Select<ProductProto, Icon>(x => new Icon().Large().Value((IProtoWithIcon)x));
                        Row missingRow = new Row(2.pt());
                        missingRow.Add(new Label(Tr.EntityStatus__WaitingForProductsTooltip.AppendColon()));
                        missingRow.Add(icons.ToList<Icon>());
                        return (Option<UiComponent>)missingRow;
                    }
                }
                return Option<UiComponent>.None;
            }, (IFloatingPositionPolicy)null);
            this.Status.InfoIconPosition(Label.InfoIconPos.AfterContent);
            // Custom alert that starts with an empty message; the observer below fills it and
            // shows it only while the message is not empty.
            this.slowDownNotif = new AlertIndicator.Custom(LocStrFormatted.Empty, "Assets/Unity/UserInterface/General/Speed.svg");
            this.Observe<LocStrFormatted>(() => this.Entity.GetSlowDownMessageForUi()).Do(msg =>
            {
                this.slowDownNotif.Message = msg;
                this.AlertIndicator.CustomNotificationVisible(this.slowDownNotif, msg.IsNotEmpty);
            });
            // Both the add and remove callbacks schedule the same toggle command, since it flips
            // whether the chosen recipe is active on this machine.
            this.m_recipePicker = new RecipePicker(this.Context, () => this.Entity.RecipesAssigned.AsEnumerable(), () => this.Entity.Prototype.Recipes.AsEnumerable(), r => this.ScheduleCommand<MachineToggleRecipeActiveCmd>(new MachineToggleRecipeActiveCmd(this.Entity.Id, new RecipeProto.ID(r.Id.Value))), r => this.ScheduleCommand<MachineToggleRecipeActiveCmd>(new MachineToggleRecipeActiveCmd(this.Entity.Id, new RecipeProto.ID(r.Id.Value))));
            // Toggleable button; clicking schedules a boost toggle, and its selected state is
            // driven by the observer below rather than by the click.
            this.boostBtn = new ButtonIconText(Mafi.Unity.UiToolkit.Library.Button.Unity, "Assets/Unity/UserInterface/General/Speed.svg", (LocStrFormatted)Tr.BoostMachine__Enable).Toggleable().OnClick(() => this.ScheduleCommand<MachineBoostToggleCmd>(new MachineBoostToggleCmd(this.Entity.Id)));
            // The vehicle recovery cost is only the starting cost; the observer replaces it with
            // the entity's boost cost whenever one is reported.
            this.boostBtnFloater = this.boostBtn.AttachUpointsFloater().Title((LocStrFormatted)Tr.BoostMachine__Enable).Desc((LocStrFormatted)Tr.BoostMachine__Tooltip).Cost(VehiclesManager.VEHICLE_RECOVERY_COST);
            this.boostBtnFloater.AddCostSuffix().Value($"/ 60 {TmpIcon.ClockIcon}".AsLoc());
            // A null boost cost hides the button and leaves the floater cost unchanged; otherwise
            // the cost is updated, and the title switches between enable and disable to match
            // whether a boost is requested.
            this.Observe<Upoints?>(() => this.Entity.BoostCost).Observe<bool>(() => this.Entity.IsBoostRequested).Do((boostCost, isBoosted) =>
            {
                if (boostCost.HasValue)
                    this.boostBtnFloater.Cost(boostCost.Value);
                this.boostBtnFloater.Title((LocStrFormatted)(isBoosted ? Tr.BoostMachine__Disable : Tr.BoostMachine__Enable));
                this.boostBtn.Selected(isBoosted);
                this.boostBtn.VisibleForRender(boostCost.HasValue);
            });
            // Schedules a command to clear the machine's unused buffers; the floater states a
            // fixed cost and lists the products that would be discarded.
            this.trashBtn = new ButtonIcon(Mafi.Unity.UiToolkit.Library.Button.Unity, "Assets/Unity/UserInterface/General/Trash128.png").OnClick(() => this.ScheduleCommand<ClearUnusedMachineBuffersCmd>(new ClearUnusedMachineBuffersCmd(this.Entity.Id)));
            UpointsButtonFloater upointsButtonFloater = this.trashBtn.AttachUpointsFloater();
            upointsButtonFloater.Cost(MachineCommandsProcessor.COST_TO_DISCARD_PRODUCTS);
            upointsButtonFloater.Desc((LocStrFormatted)Tr.RemoveProductsInBuffers__Tooltip);
            upointsButtonFloater.Title((LocStrFormatted)Tr.RemoveProductsInBuffers__Title);
            // Row inside the trash floater that shows the products about to be discarded.
            this.trashProductsRow = ((UiComponent)upointsButtonFloater).AddAndReturn<Row>(new Row().StyleGroup<Row>().MarginTop<Row>(2.pt()).Padding<Row>(2.pt()).AlignSelfStretch<Row>());
            this.trashBtnDivider = new VerticalDivider().MarginLeftRight<VerticalDivider>(2.pt());
            this.productsCache = new Lyst<ProductQuantity>();
            // The getter empties the shared list and has the machine refill it, so each read
            // reflects the current unused buffers.
            this.ObserveIndexable<ProductQuantity>(() =>
            {
                this.Entity.GetUnusedBuffersToClear(this.productsCache.ClearAndReturn());
                return this.productsCache;
            }).Do(products =>
            {
                // The trash button and its divider appear only while there is something to
                // discard; the product row is rebuilt from scratch on each change.
                this.trashBtn.Visible<ButtonIcon>(products.IsNotEmpty);
                this.trashBtnDivider.Visible<VerticalDivider>(products.IsNotEmpty);
                this.trashProductsRow.Clear();
                foreach (ProductQuantity product in products)
                    this.trashProductsRow.AddCached<ProductQuantityUi>().Compact().Value(product);
            });
            // Recipe list capped at 440 px tall inside a scroll column.
            RecipesColumn recipes = new RecipesColumn(new Px?(1.pt())).AlignItemsStretch().MaxHeight<RecipesColumn>(440.px());
            // Two buttons open the same picker; the recipe observer shows this one only when no
            // recipe is assigned, and the other one otherwise.
            this.addFirstRecipeBtn = new ButtonIconText(Mafi.Unity.UiToolkit.Library.Button.Primary, "Assets/Unity/UserInterface/General/PlusThin.svg", (LocStrFormatted)Tr.Recipes__SetAction).OnClick(() => this.m_recipePicker.OpenIn(this));
            this.addRemoveRecipesBtn = new ButtonIconText("Assets/Unity/UserInterface/General/PlusMinus.svg", (LocStrFormatted)Tr.Recipes__SetAction).OnClick(() => this.m_recipePicker.OpenIn(this));
            PanelFooterRow panelFooterRow = new PanelFooterRow();
            Row row = new Row();
            row.Add(this.trashBtn);
            row.Add(this.trashBtnDivider);
            row.Add(this.addFirstRecipeBtn);
            row.Add(this.addRemoveRecipesBtn);
            // Space-between layout puts the boost button at one end and the trash and recipe
            // buttons at the other.
            panelFooterRow.BodyAdd(c => c.JustifyItemsSpaceBetween<Row>(), this.boostBtn, row);
            this.AddPanelWithHeader(new ScrollColumn()
            {
                recipes,
                panelFooterRow
            }).Title((LocStrFormatted)Tr.Recipes).TitleTooltip((LocStrFormatted)Tr.Recipes__Tooltip);
            // The seawater power panel and its pair of observers are built once, here; the sync
            // observer after this block only shows or hides the panel.
            {
                var seawaterPowerPanel = new Panel();
                seawaterPowerPanel.BodyAdd(
                    c => c.Padding<Column>(4.pt(), 3.pt(), 14.pt(), 3.pt())
                );

                // Background layer positioned absolutely with a 6 px inset on every side, behind
                // the header and rows added after it.
                var panelBg = new UiComponent();
                panelBg.Add(c =>
                    c.Class<UiComponent>(Cls.panel)
                     .AbsolutePositionAll(6.px())
                );
                panelBg.Add(new UiComponent().Class(Cls.panelBg).FixRepeatedBgForPanel());

                seawaterPowerPanel.Body.Add(panelBg);

                var headerRow = new Row(2.pt())
                    .AlignItemsCenter();
                headerRow.Add(new Icon("Assets/Unity/UserInterface/General/Power.svg").Large());
                headerRow.Add(new Label("Seawater Power Generator".Loc()).FontBold());

                seawaterPowerPanel.Body.Add(headerRow);

                var runningStatus = new Row(5.pt())
                    .Fill();
                // The "Running" label is fixed text in solid green, shown only while the machine
                // is working; a paused, broken or unpowered machine hides it.
                runningStatus.Add(new Label("Running Status".Loc()));
                // Fixed green colour given as an RGB value with full alpha.
                var runningLabel = new Label("Running".Loc())
                        .FontBold()
                        .Color(new ColorRgba(0x00FF00, 255));
                runningStatus.Add(runningLabel);
                this.Observe(() => this.Entity.CurrentState)
                    .Do(state => runningLabel.Visible(state == Mafi.Core.Factory.Machines.Machine.State.Working));

                seawaterPowerPanel.Body.Add(runningStatus);

                var seawaterBufferUi = new ProductBufferUi(false);
                seawaterPowerPanel.Body.Add(seawaterBufferUi);

                var outputRow = new Row(5.pt())
                    .Fill();
                var outputValue = new Display().MinDigits(4).Large();
                outputRow.Add(new Label("Power Output".Loc()));
                outputRow.Add(outputValue);

                seawaterPowerPanel.Body.Add(outputRow);

                this.seawaterPanel = this.AddPanelWithHeader(seawaterPowerPanel)
                    .Title("Seawater Power System".Loc());

                // Runs on sync with the entity cast to the output buffer interface; when the cast
                // gives null nothing is written, and otherwise only the first output buffer is
                // shown because the loop breaks after it.
                this.Observe<IEntityWithOutputBuffersForUi>(() => this.Entity as IEntityWithOutputBuffersForUi)
                    .DoOnSync(entity =>
                    {
                        if (entity != null)
                        {
                            foreach (IProductBufferReadOnly buffer in entity.OutputBuffers)
                            {
                                seawaterBufferUi.Values(
                                    Option.Create<ProductProto>(buffer.Product),
                                    buffer.Quantity,
                                    buffer.Capacity
                                );
                                break;
                            }
                        }
                    });

                // Output is 500 scaled by the speed factor's float value; a speed factor whose
                // float value is 0.5 gives 250, which is then shown through Percent().
                this.Observe(() => this.Entity.SpeedFactor)
                    .Do(speedFactor =>
                    {
                        float powerGeneration = 500.0f * speedFactor.ToFloat();
                        outputValue.Value(powerGeneration.Percent());
                    });
            }
            // This sync observer runs whenever the inspected machine changes. The check is a
            // substring match on the prototype id: any machine whose id contains this text shows
            // the panel, and every other machine hides it.
            this.Observe<Machine>(() => this.Entity).DoOnSync(machine =>
                this.seawaterPanel.Visible<PanelWithHeader>(machine != null && machine.Prototype.Id.Value.Contains("EVVANOR_SeawaterPowerGenerator")));
            // Shared by every recipe row; dragging a row passes its old and new index, which
            // become a reorder command for this machine.
            this.onReorder = (oldIdx, newIdx) => this.ScheduleCommand<ReorderRecipeCmd>(new ReorderRecipeCmd(this.Entity.Id, oldIdx, newIdx));
            this.recipesCache = new Dict<RecipeProto, MachineRecipeUi>();
            // On each change of assigned recipes the column is cleared and refilled in assigned
            // order, reusing cached rows and creating and caching the rest.
            this.ObserveIndexable<RecipeProto>(() => this.Entity.RecipesAssigned).DoOnSync(assignedRecipes =>
            {
                recipes.Clear();
                foreach (RecipeProto key in assignedRecipes)
                {
                    MachineRecipeUi machineRecipeUi;
                    if (!this.recipesCache.TryGetValue(key, out machineRecipeUi))
                    {
                        machineRecipeUi = new MachineRecipeUi(() => this.Entity, key, this.onReorder, (Action<ProductProto>)null);
                        this.recipesCache[key] = machineRecipeUi;
                    }
                    recipes.Add(machineRecipeUi);
                }
                // The column is laid out within the minimum width minus the window overhead;
                // adding the overhead back and taking the max with MIN_WIDTH means narrow recipes
                // keep the window at 650 px, while wider ones grow it.
                Px recipesWidth = recipes.FinalizeLayout(CustomMachineInspector.MIN_WIDTH - Mafi.Unity.UiToolkit.Library.Window.WINDOW_WIDTH_OVERHEAD);
                this.WindowSize((recipesWidth + Mafi.Unity.UiToolkit.Library.Window.WINDOW_WIDTH_OVERHEAD).Max(CustomMachineInspector.MIN_WIDTH), Px.Auto);
                // Button visibility is decided before the placeholder is added; checking after it
                // would always see a non-empty column and hide the first-recipe button.
                this.addRemoveRecipesBtn.Visible<ButtonIconText>(((UiComponent)recipes).IsNotEmpty);
                this.addFirstRecipeBtn.Visible<ButtonIconText>(((UiComponent)recipes).IsEmpty);
                if (!((UiComponent)recipes).IsEmpty)
                    return;
                Row placeholderRow = new Row().StyleGroup<Row>().AlignSelfStretch<Row>().Padding<Row>(3.pt()).JustifyItemsCenter<Row>();
                placeholderRow.Add(new Label((LocStrFormatted)Tr.NoRecipesAssigned));
                ((UiComponent)recipes).Add(placeholderRow);
            });
            // Cleared until the entity observer below sets it.
            this.lastSeenVirtualMiningEntity = null;
            this.bufferUi = new ProductBufferUi(false);
            // Alert toggle for low reserve; its shown value comes from the mining entity and is
            // false when there is none, and changing it schedules a command with the new value.
            this.bufferUi.RightRow.Add(new Toggle(true).Label((LocStrFormatted)Tr.NotifyOnLowReserve).OnValueChanged(isOn => this.ScheduleCommand<WellPumpAlertSetEnabledCmd>(new WellPumpAlertSetEnabledCmd(this.Entity.Id, isOn))).AlignSelfEnd().ObserveValue<Toggle>(() => this.lastSeenVirtualMiningEntity?.NotifyOnLowReserve ?? false));
            this.reservePanel = this.AddPanelWithHeader(this.bufferUi).Title((LocStrFormatted)Tr.ReserveStatus);
            // When the inspected machine changes, the field is updated, the reserve tooltip is
            // taken from the entity's description, and the reserve panel is shown only for virtual
            // mining entities.
            this.Observe<Machine>(() => this.Entity).Do(machine =>
            {
                this.lastSeenVirtualMiningEntity = machine as IVirtualResourceMiningEntity;
                if (this.lastSeenVirtualMiningEntity != null)
                    this.reservePanel.TitleTooltip(this.lastSeenVirtualMiningEntity.Description.AsLoc());
                this.reservePanel.Visible<PanelWithHeader>(this.lastSeenVirtualMiningEntity != null);
            });
            // Product, quantity left and capacity feed the reserve buffer; without a mining entity
            // the product is empty and both quantities are zero.
            this.bufferUi.Observe<Option<ProductProto>>(() => Option.Create<ProductProto>(this.lastSeenVirtualMiningEntity?.ProductToMine)).Observe<Quantity>(() => this.lastSeenVirtualMiningEntity?.QuantityLeftToMine ?? Quantity.Zero).Observe<Quantity>(() => this.lastSeenVirtualMiningEntity?.CapacityOfMine ?? Quantity.Zero).Do((p, q, c) => this.bufferUi.Values(p, q, c));
            this.buffer = null;
            // Maintenance panel with an empty row and a statistics button that opens maintenance
            // stats with no product selected.
            this.maintenancePanel = this.AddPanelWithHeader(new Row(2.pt()).AlignSelfCenter<Row>(), (new ButtonIconText("Assets/Unity/UserInterface/Toolbar/Stats.svg", (LocStrFormatted)Tr.Statistics)).Compact<ButtonIconText>().MarginTop<ButtonIconText>(2.pt()).AlignSelfCenter<ButtonIconText>().OnClick(() => statisticsController.OpenAndShowMaintenanceStats((Option<ProductProto>) Option.None))).Title((LocStrFormatted)Tr.GlobalMaintenanceDemand__Title, (LocStrFormatted)Tr.GlobalMaintenanceStatus__Tooltip);
            // Shown only when the inspected entity is a maintenance depot.
            this.Observe<bool>(() => this.Entity is MaintenanceDepot).DoOnSync(isDepot => this.maintenancePanel.Visible<PanelWithHeader>(isDepot));
        }

        /// <summary>
        /// Handles inspector shortcuts first; returning true marks the input as consumed so the
        /// base handling is skipped.
        /// </summary>
        public override bool InputUpdate()
        {
            // The recipe picker shortcut toggles the picker: it closes it if open, otherwise opens
            // it in this inspector.
            if (this.Context.ShortcutsManager.IsDown(this.Context.ShortcutsManager.ToggleRecipesPicker))
            {
                if (this.m_recipePicker.IsOpen)
                    this.m_recipePicker.Close();
                else
                    this.m_recipePicker.OpenIn(this);
                return true;
            }
            // The search shortcut only focuses the picker's search while the picker is open;
            // otherwise it falls through to the base inspector.
            if (this.m_recipePicker.IsOpen && this.Context.ShortcutsManager.IsDown(this.Context.ShortcutsManager.Search))
            {
                this.m_recipePicker.FocusSearch();
                return true;
            }
            return base.InputUpdate();
        }
    }
}
