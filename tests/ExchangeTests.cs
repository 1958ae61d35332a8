// The material exchange (GUIExchange from BaseManager), from the program's start: N of one grade for another; saved.
using app;
using Xunit;

namespace Tests
{
    public class ExchangeTests
    {
        [Fact]
        public void exchangesCrystalsForStonesAndKeepsThemInTheSave()
        {
            // The player starts with 3 of Strength2, and the two clicks on ButtonR_1 below put 2
            // of them up for exchange, so 1 stays on the left and 2 come in on the right.
            var save = Village.newPlayer(sm => InventoryManager.inventory.addMaterial(Inventory.Material.Strength2, 3));
            const string shop = "BaseManager/ExchangeShop";
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Right", 87) +
                $"click {shop}/ContentParent/ElementPrefab(Clone)/ButtonR_1\nclick {shop}/ContentParent/ElementPrefab(Clone)/ButtonR_1\nwait 1\n" +
                $"show {shop}/ContentParent\nclick {shop}/ExchangeButton\nwait 21\nshow {shop}/ExchangeWindow\n" +
                $"click {shop}/ExchangeWindow/ButtonYes\nwait 2\n", save);

            Assert.Contains("TextLeft \"力の結晶 1\"", screen);
            Assert.Contains("TextRight \"力の石 2\"", screen);
            // The window gives each count after the trade, with its change in brackets: 3 − 2 = 1
            // crystal and 0 + 2 = 2 stones.
            Assert.Contains("ExchangeText \"力の結晶 1(-2)\\n力の石 2(+2)\\n\"", screen);

            Harness.run("wait 3\n", save);                                   // the next launch reads the save
            // These counts are read after a second launch, so they show that the exchange reached
            // the save.
            Assert.Equal(1, InventoryManager.inventory.getMaterialNum(Inventory.Material.Strength2));
            Assert.Equal(2, InventoryManager.inventory.getMaterialNum(Inventory.Material.Strength1));
        }
    }
}
