// The storage chest (GUIStorage from BaseManager), from the program's start: move, filter, sort, discard; saved.
using app;
using Xunit;

namespace Tests
{
    public class StorageTests
    {
        [Fact]
        public void movesFiltersSortsAndDiscardsAndKeepsItInTheSave()
        {
            var save = Village.newPlayer();
            const string chest = "BaseManager/Chestbox";
            // The chest is 44 steps to the Left, opened with the HUD's AttackA.
            var screen = Harness.run(Village.enter + "key LeftArrow down\nwait 44\nkey LeftArrow up\nclick GUIBaseHUD/AttackA\nwait 2\n" +   // the HUD's button
                $"click {chest}/InventoryContent/Item(Clone)#3\nclick {chest}/ToStorage\nwait 1\nshow {chest}/StorageCapacity\n" +
                $"click {chest}/SortWeapon\nwait 1\nshow {chest}/StorageContent\nclick {chest}/SortWeapon\nclick {chest}/SortCategory\nwait 1\n" +
                $"click {chest}/InventoryContent/Item(Clone)#2\nclick {chest}/TrashBox\nwait 1\nshow {chest}/InventoryCapacity\n" +
                $"click {chest}/ExitButton\nwait 2\n", save);

            // One item in a chest of 20.
            Assert.Contains("StorageCapacity \"1/20\"", screen);
            Assert.Contains("StorageContent\n", screen);                    // the weapon filter hides the armour in the chest
            Assert.DoesNotContain("StorageContent\n  Item(Clone)", screen);
            // Of the three items in the bag, one went to the chest and one was thrown away.
            Assert.Contains("InventoryCapacity \"1/10\"", screen);          // one weapon thrown away
            var inventory = InventoryManager.inventory;
            // A discarded weapon does not stay equipped.
            Assert.All(inventory.weapons, w => Assert.True(w == null || inventory.items.Contains(w)));   // and no longer held

            Harness.run("wait 3\n", save);                                   // the next launch reads the save
            // After the relaunch, the chest holds only the armour and the bag holds one item.
            Assert.Single(SystemManager.Instance.storage.items);
            Assert.Equal(ItemData.ItemType.Armor, SystemManager.Instance.storage.items[0].type);
            Assert.Single(InventoryManager.inventory.items);
        }
    }
}
