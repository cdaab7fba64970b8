/*
 * One crafting test drives the craft window through its key. It checks that the window lists the
 * single recipe with its title, its duration and each material's title and amount label. It then
 * checks that clicking the entry selects the shared craft info dialog and that clicking again
 * deselects it. Materials joins each material's title and amount label, so a list and a dialog can
 * be compared by their text.
 */
using System.Linq;
using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class CraftTests
    {
        static string[] Materials(UIItemCraft craft)
        {
            return craft.MaterialItems.Select(m => m.labelTitle.text + " " + m.labelAmount.text).ToArray();
        }

        [Fact]
        public void TheCraftsWindowListsTheRecipeAndAClickSelectsIt()
        {
            TestWorld.Start(HostType.Multiplayer);
            TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var ui = UIInGameController.Singleton;
            TestWorld.PressKey(ui.showCraftKey);
            Assert.True(ui.crafts.IsVisible);
            var entry = Assert.Single(ui.crafts.Craftables);
            Assert.Equal(ExampleData.charmRecipe.name, entry.characterItemCraft.dataName);
            Assert.Equal(ExampleData.goblinCharm.title, entry.uiCraftItem.labelTitle.text);
            Assert.Equal("5 Seconds", entry.labelCraftDuration.text);
            var materials = new[] { "Goblin Ear 3/20", "Health Potion 1/10" };
            Assert.Equal(materials, Materials(entry));

            entry.OnClick();
            TestWorld.Run(2);
            Assert.Same(ui.itemCraftInfoDialog, ui.SelectedItemCraft);
            Assert.Equal(ExampleData.goblinCharm.title, ui.itemCraftInfoDialog.uiCraftItem.labelTitle.text);
            Assert.Equal(materials, Materials(ui.itemCraftInfoDialog));
            // A second click on the same entry clears the selection.
            entry.OnClick();
            Assert.Null(ui.SelectedItemCraft);

            // The same key toggles the window closed.
            TestWorld.PressKey(ui.showCraftKey);
            Assert.False(ui.crafts.IsVisible);
        }
    }
}
