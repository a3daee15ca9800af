/*
 * Tests a custom machine inspector by rendering it as text, in an ExampleGame that also loads a
 * second, empty mod. The constructor builds a recipe that consumes 4 water and has no outputs,
 * plus an Assembler machine using it. Each test opens an inspector through the game's inspectors
 * manager. The tests then assert on the rendered text, on the commands scheduled in the UI
 * context, and on the recipe picker's state.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Mafi;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Unity.Ui;
using Mafi.Unity.Ui.Library.Inspectors;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Numerics;
using QuavaVik.Example;
using QuavaVik.UI;

namespace QuavaVik.Tests {
  public class InspectorTests : IDisposable {
    /// <summary>
    /// This stub mod has empty hooks. It exists only so the inspectors manager sees a mod other
    /// than this one.
    /// </summary>
    private sealed class OtherMod : IMod {
      public string Name => "Other";
      public void RegisterPrototypes(ProtoRegistrator registrator) { }
      public void RegisterDependencies(DependencyResolverBuilder depBuilder, ProtosDb protosDb, bool gameWasLoaded) { }
      public void EarlyInit(DependencyResolver resolver) { }
      public void Initialize(DependencyResolver resolver, bool gameWasLoaded) { }
    }

    private readonly OtherMod m_otherMod = new OtherMod();
    private readonly ExampleGame m_game;
    private readonly ProductProto m_water = TestProtos.Product("Product_Water");
    private readonly RecipeProto m_recipe;
    private readonly Machine m_machine;

    public InspectorTests() {
      m_game = new ExampleGame(m_otherMod);
      m_recipe = new RecipeProto("Recipe_Filter", new[] { m_water.WithQuantity(4) }, new ProductQuantity[0]);
      m_machine = (Machine)m_game.Entities.TryAdd(TestProtos.Machine("Assembler", m_recipe), default);
    }

    public void Dispose() => m_game.Dispose();

    /// <summary>
    /// Refresh runs before rendering, so changes made to the machine after the inspector opened
    /// show up in the text.
    /// </summary>
    private string Show(IEntityInspector inspector) {
      inspector.Refresh();
      return inspector.RenderText();
    }

    [Fact]
    public void InspectorsManagerGetsEveryModButThisOne() => Assert.Same(m_otherMod, Assert.Single(m_game.Inspectors.Mods));

    [Fact]
    public void GeneratorShowsOneSeawaterPanelAfterOtherMachines() {
      var generator = m_game.BuildGenerator(new TileTransform(new Tile3i(100, 40, 2)));
      // Two ticks at a 12 MW demand put the generator into its working state before the inspector
      // is opened.
      m_game.Simulation.Tick(12.Mw());
      m_game.Simulation.Tick(12.Mw());
      var inspector = Assert.IsType<CustomMachineInspector>(m_game.Inspectors.Open(generator));
      var text = inspector.RenderText();
      Assert.Contains("Status: Working", text);
      Assert.Contains("Power Output  500%", text);
      // A plain machine's inspector must not include the seawater panel.
      Assert.DoesNotContain("Seawater Power System", m_game.Inspectors.Open(m_machine).RenderText());
      // Opening the same generator again returns the same inspector, and the panel still appears
      // exactly once, so reopening does not stack panels.
      Assert.Same(inspector, m_game.Inspectors.Open(generator));
      Assert.Single(Regex.Matches(inspector.RenderText(), "Seawater Power System"));
    }

    [Fact]
    public void MachineWithoutRecipesOffersThemAndButtonsScheduleCommands() {
      // With no recipes, the inspector offers a Set recipes button and shows no Boost control.
      var inspector = (CustomMachineInspector)m_game.Inspectors.Open(m_machine);
      var text = inspector.RenderText();
      Assert.Contains("No recipes assigned", text);
      Assert.Contains("[Set recipes]", text);
      Assert.DoesNotContain("Boost", text);

      // Clicking the button opens a RecipePicker as the child window. Choosing a recipe and
      // setting a boost cost of 7 must, after a refresh, show the Boost button with that cost.
      inspector.addFirstRecipeBtn.Click();
      var picker = Assert.IsType<RecipePicker>(inspector.ChildWindow);
      Assert.True(picker.IsOpen);
      picker.Choose(m_recipe);
      m_machine.BoostCost = new Upoints(7);
      Assert.Contains("[Boost] (Boost: 7 Upoints / 60", Show(inspector));
      inspector.boostBtn.Click();
      var commands = m_game.Resolver.Resolve<UiContext>().ScheduledCommands;
      // The recipe choice is scheduled as a toggle command rather than applied directly. The
      // expected order is that toggle, then the boost toggle.
      Assert.Equal(new object[] { new MachineToggleRecipeActiveCmd(m_machine.Id, new RecipeProto.ID("Recipe_Filter")), new MachineBoostToggleCmd(m_machine.Id) }, commands);

      // Pressing the ToggleRecipesPicker shortcut makes InputUpdate report the input as handled
      // and closes the open picker.
      m_game.Resolver.Resolve<ShortcutsManager>().KeysDown.Add("ToggleRecipesPicker");
      Assert.True(inspector.InputUpdate());
      Assert.False(picker.IsOpen);
    }

    [Fact]
    public void StatusFollowsTheMachineState() {
      // Here the recipe is assigned directly, with the state set to missing inputs. The text must
      // name the waiting status, the missing Product_Water and the recipe.
      m_machine.RecipesAssigned.Add(m_recipe);
      m_machine.CurrentState = Machine.State.NoInputProducts;
      var inspector = m_game.Inspectors.Open(m_machine);
      var text = inspector.RenderText();
      Assert.Contains("Status: Waiting for input", text);
      Assert.Contains("Waiting for:  Product_Water", text);
      Assert.Contains("Recipe: Recipe_Filter", text);
      Assert.DoesNotContain("No recipes assigned", text);

      // Switching to Working at 40% utilization and 50% speed must show the utilization and a
      // slowdown warning, and drop the waiting lines.
      m_machine.CurrentState = Machine.State.Working;
      m_machine.Utilization = 40.Percent();
      m_machine.SpeedFactor = 50.Percent();
      text = Show(inspector);
      Assert.Contains("Status: Working at 40%", text);
      Assert.Contains("! Slowed down to 50%", text);
      Assert.DoesNotContain("Waiting for", text);
    }
  }
}
