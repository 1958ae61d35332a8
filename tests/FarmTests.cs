using System.Linq;
using Xunit;
using app;
using UnityEngine;

namespace Tests
{
    // The pet farm (Farm scene), reached from the village's Farm spot.
    public class FarmTests
    {
        // The village: a first launch, then the title's Submit (Village.enter); a next launch: the title's Submit.
        static Host.Session village(string save, bool first = true)
        {
            var s = new Host.Session(save);
            // Only a save's first launch needs Village.firstLaunch.
            s.run((first ? Village.firstLaunch : "") + Village.enter);
            return s;
        }

        // A new player with old coins (found in dungeons).
        static string oldCoins(int n) => Village.newPlayer(_ => app.manager.GameManager.inventory.addMaterial(Inventory.Material.OldCoin, n));

        // From the village's start: walk to the Farm spot (left, down), enter; walk to the farmer and talk.
        const string toFarm = "wait 30\nkey LeftArrow down\nwait 44\nkey LeftArrow up\n" +
            "key DownArrow down\nwait 44\nkey DownArrow up\nkey Submit down\nkey Submit up\nwait 40\n";
        const string toFarmer = toFarm +
            "key LeftArrow down\nwait 30\nkey LeftArrow up\nkey Submit down\nkey Submit up\nwait 21\n";

        // The farmer's "Find a pet": the first search finds a slime; named Pochi, adopted (Yes: taken along or No).
        static string adopt(bool take) => toFarmer + "click FarmController/Farmer/ButtonYes\nwait 25\nshow FarmController/Shop\n" +
            "text FarmController/Shop/Field Pochi\nclick FarmController/Shop/Purchase\nwait 21\n" +
            $"click FarmController/Shop/JoinMessageBox/{(take ? "ButtonYes" : "ButtonNo")}\nwait 2\nshow FarmController/Shop/FarmCapacityText\n";

        const string managePets = "click FarmController/Farmer/ButtonNo\nwait 2\n";
        const string petList = "click FarmController/Shop/ExitButton\nwait 21\n" + managePets;
        const string element = "FarmController/PetList/Content/GUIPetSelectElement(Clone)";

        [Fact]
        public void adoptedPetIsNamedTakenAndKept()
        {
            var save = Harness.newSave();
            // The first launch on a fresh save.
            var screen = village(save).run(adopt(true));
            Assert.Contains("Input \"スライム\"", screen);
            Assert.Contains("FarmCapacityText \"1/2\"", screen);

            // A second launch on the same save: the pet and its Take state must come from the
            // file.
            screen = village(save, false).run(toFarmer + managePets + "show FarmController/PetList\nshow GameManager/TempParent\n");
            Assert.Contains("Name \"Pochi\"", screen);
            Assert.Contains("TakeText \"預ける\"", screen);   // taken along: the button leaves it
            Assert.Contains("EnemySlime(Clone)", screen);    // it walks in the farm
            Assert.Equal("Pochi", Singleton<SystemManager>.Instance.pet.name);
        }

        [Fact]
        public void searchWithOldCoinsOrAnAd()
        {
            var s = village(oldCoins(5), false);
            // Pochi is adopted and left in the farm, which fills one of its two places before the
            // searches.
            s.run(adopt(false) + "click FarmController/Shop/ExitButton\nwait 21\n");
            var inventory = app.manager.GameManager.inventory;
            var screen = s.run("click FarmController/Farmer/ButtonYes\nwait 25\nshow FarmController/Shop\nclick FarmController/Shop/SearchCoin\nwait 2\n" +
                "show FarmController/Shop\nwait 21\nclick FarmController/Shop/SearchAdvertisement\nwait 3\nshow FarmController/Shop\n");
            // shown[0] is what comes before the first dump; shown[1] to shown[3] are the three
            // Shop dumps in order.
            var shown = screen.Split("Shop\n");
            Assert.DoesNotContain("WindowElement", shown[1]);                     // nothing found yet
            Assert.Contains("WindowElement", shown[2]);                           // found with the old coins
            // All 5 old coins went on one search.
            Assert.Equal(0, inventory.oldCoin);
            Assert.Contains("SearchCoin (disabled)", shown[3]);
            Assert.Equal(new[] { "SearchPet" }, UnityEngine.AndroidJavaObject.rewardVideosShown);
            Assert.DoesNotContain("  SearchAdvertisement\n", shown[3]);            // the ad again in 10 minutes
            var sm = Singleton<SystemManager>.Instance;
            // The ad's time is stored within 2 of the current time.
            Assert.InRange(sm.currentTime - sm.userData.farmSearchAdvertisementTime, 0, 2);  // the ad's time, kept
        }

        [Fact]
        public void fullFarmRefusesSearches()
        {
            // With 10 coins, the second search costs 5. Pochi and Tama then fill both places.
            var s = village(oldCoins(10), false);
            s.run(adopt(false) + "click FarmController/Shop/ExitButton\nwait 21\n");
            var screen = s.run("click FarmController/Farmer/ButtonYes\nwait 25\nclick FarmController/Shop/SearchCoin\nwait 21\n" +
                "text FarmController/Shop/Field Tama\nclick FarmController/Shop/Purchase\nwait 21\nclick FarmController/Shop/JoinMessageBox/ButtonNo\nwait 25\n" +
                "show FarmController/Shop\n");
            Assert.Contains("FarmCapacityText \"2/2\"", screen);
            Assert.Contains("Message \"牧場がいっぱいです\"", screen);
            Assert.Contains("SearchCoin (disabled)", screen);                  // 5 old coins left
            Assert.Contains("Purchase (disabled)", screen);
            Assert.Equal(5, app.manager.GameManager.inventory.oldCoin);
        }

        [Fact]
        public void farmIsEnlargedForCoins()
        {
            var save = Village.newPlayer(sm => sm.userData.addCoin(1000));    // 1300 coins (dungeon earnings)
            var screen = village(save, false).run(toFarmer + "click FarmController/Farmer/ButtonYes\nwait 25\n" +
                "click FarmController/Shop/FarmCapacityButton\nwait 2\nshow FarmController/Shop\n");
            Assert.Contains("FarmCapacityText \"0/3\"", screen);
            Assert.Contains("FarmCapacityPrice \"2000\"", screen);
            Assert.Contains("FarmCapacityButton (disabled)", screen);           // 300 coins left, 2000 asked
            Assert.Equal(1, Singleton<SystemManager>.Instance.userData.farmLevel);
            Assert.Equal(300, Singleton<SystemManager>.Instance.userData.coins);
        }

        [Fact]
        public void petIsTakenLeftAndBrokenUpWith()
        {
            var screen = village(Harness.newSave()).run(adopt(false) + petList + $"show {element}/TakeText\nclick {element}/Take\nwait 2\n" +
                $"show {element}/TakeText\nclick {element}/SkillButtonA/TargetButton\nwait 21\nshow FarmController/PetList/SkillMessageBox/Message\n" +
                $"click FarmController/PetList/SkillMessageBox/ButtonOK\nclick {element}/BreakUp\nwait 21\nclick FarmController/PetList/BreakupMessageBox/ButtonYes\nwait 2\n" +
                "show FarmController/PetList\nshow GameManager/TempParent\n");
            // The first match is the text before Take, the second the text after it.
            var takeTexts = System.Text.RegularExpressions.Regex.Matches(screen, "TakeText \"(.*)\"");
            Assert.Equal("連れて行く", takeTexts[0].Groups[1].Value);
            Assert.Equal("預ける", takeTexts[1].Groups[1].Value);
            // Either support message, or any message with a one-decimal percentage.
            Assert.Matches("Message \"近くにいると(攻撃|防御)力が5.2%上がります\"|Message \".*[0-9]\\.[0-9]%.*\"", screen);
            // Only the dumps after the break-up are searched.
            Assert.DoesNotContain("GUIPetSelectElement", screen.Substring(screen.LastIndexOf("PetList")));
            Assert.DoesNotContain("EnemySlime", screen.Substring(screen.LastIndexOf("TempParent")));
            Assert.Null(Singleton<SystemManager>.Instance.pet);
            Assert.Empty(Singleton<SystemManager>.Instance.petData.works);
        }

        [Fact]
        public void petsGainExpOverTime()
        {
            var screen = village(Harness.newSave()).run(adopt(false) + petList + $"show {element}/LevelText\nwait 3500\nshow {element}/LevelText\n");
            Assert.Contains("LevelText \"Lv.1\\nExp.0/100\"", screen);
            Assert.Contains("LevelText \"Lv.1\\nExp.1/100\"", screen);   // a minute
        }

        // Pochi (the first search's slime: defence support and find materials) taken along into the first dungeon.
        [Fact]
        public void takenPetFollowsThePlayerInARunAndSupports()
        {
            var s = village(Harness.newSave());
            s.run(adopt(true) + "click FarmController/Shop/ExitButton\nwait 21\nclick FarmController/Farmer/ButtonOK\nwait 2\n" +
                "key RightArrow down\nwait 60\nkey RightArrow up\nkey Submit down\nkey Submit up\nwait 40\n");
            const string select = "BaseManager/StageSelect";                // the village's stage select: the Cave, Normal
            s.run(Village.walkAndSubmit("Down", 44) + $"click {select}/Stage0\nwait 1\nclick {select}/Window/Content/Element(Clone)\n");
            // Set after the clicks and before the wait that builds the floor, as in
            // EnemyTests.startDungeon.
            Singleton<SystemManager>.Instance.gameSeed = 12345;             // one floor layout
            var screen = s.run("wait 20\nkey RightArrow down\nwait 30\nkey RightArrow up\nwait 60\nshow Player(Clone)\n");
            var pet = app.manager.GameManager.Instance.petI;
            Assert.Equal("Pochi", pet.petWork.name);
            Assert.NotNull(pet.transform.Find("PetIcon(Clone)"));
            var distance = Vector3.Distance(pet.transform.position, app.manager.GameManager.player.transform.position);
            // Within two cells of the player.
            Assert.True(distance < 2f * 32f, $"{distance}");                // it came along
            Assert.Contains("PetSupportIcon(Clone)", screen);               // defence support near the player
        }

        // A new player with a taken pet Pochi (a slime, or the given kind) of the given skills (rank 3), as the farm's search,
        // adoption and Take do it.
        static string petWith(params MasterTable.PetSkills[] skills) => petWith(app.manager.EnemyManager.EnemyCategory.Slime, skills);
        static string petWith(app.manager.EnemyManager.EnemyCategory kind, params MasterTable.PetSkills[] skills) => Village.newPlayer(sm =>
        {
            // The incremented counter gives each pet a fresh uniqueID.
            var pet = new PetData.Work { name = "Pochi", category = kind, uniqueID = ++sm.userData.uniqIDs };
            foreach (var skill in skills) pet.setupSkill(skill, 3);
            sm.petData.works.Add(pet);
            sm.takePet(pet);
        });

        // From the village: the stage select's first dungeon (the Cave, Normal) on the layout of `gameSeed`.
        static Host.Session intoTheCave(string save, int gameSeed, int itemSeed = 0)
        {
            var s = village(save, false);
            const string select = "BaseManager/StageSelect";
            s.run(Village.walkAndSubmit("Down", 44) + $"click {select}/Stage0\nwait 1\nclick {select}/Window/Content/Element(Clone)\n");
            var sm = Singleton<SystemManager>.Instance;
            // With itemSeed 0 the run draws its own item seed. Otherwise a suspend record carries
            // it, as when a run is resumed.
            if (itemSeed != 0) sm.suspendData = new SystemManager.SuspendData(sm.setting, 1, 0, gameSeed, itemSeed, 15, 1, false);   // the drops' seed, as a resumed run keeps it
            // Set before the wait that builds the floor.
            sm.gameSeed = gameSeed;
            s.run("wait 20\n");
            return s;
        }

        // Near a hurt player the pet heals HP and MP once a run (HP 3/15 + 30.5%, MP 10/50 + 30.5%) and raises the attack.
        [Fact]
        public void takenPetRecoversHPAndMPOnceAndSupportsTheAttack()
        {
            var s = intoTheCave(petWith(MasterTable.PetSkills.RecoveryHP, MasterTable.PetSkills.RecoveryMP, MasterTable.PetSkills.AttackSupport), 12345);
            var player = app.manager.GameManager.player;
            app.manager.GameManager.parameter.hp = 3;
            player.mp = 10;
            var screen = s.run("wait 120\nshow Canvas/HUD\nshow Player(Clone)\n");   // the pet comes near from its place in the room
            // 3 + 15 × 0.305 = 7.575, which shows as 7.
            Assert.Contains("HP \"7/15\"", screen);
            // 10 + 50 × 0.305 = 25.25.
            Assert.Equal(25.25f, player.mp, 2);
            Assert.Contains("Text \"ペットがHPを回復してくれた\"", screen);
            Assert.Contains("Text \"ペットがMPを回復してくれた\"", screen);
            Assert.Equal(0, player.transform.Find("PetSupportIcon(Clone)").GetComponent<SpriteSelector>().index);   // the attack's icon
            // Exactly one support icon appears, the attack's.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "PetSupportIcon\\(Clone\\)"));

            app.manager.GameManager.parameter.hp = 3;
            s.run("wait 30\n");
            // HP set back to 3 is not raised again.
            Assert.Equal(3, player.hp);                                     // used for this run
        }

        // In a room where the floor's item seed hid something, the pet fetches it: coins, a material, a piece of equipment.
        [Fact]
        public void takenPetFindsCoinsMaterialsAndEquipment()
        {
            var s = intoTheCave(petWith(MasterTable.PetSkills.FindCoin, MasterTable.PetSkills.FindMaterial, MasterTable.PetSkills.FindEquipment), 11, 1);
            var gm = app.manager.GameManager.Instance;
            var inventory = app.manager.GameManager.inventory;
            foreach (var e in Object.FindObjectsOfType<Enemy>()) if (!e.isPet) Object.Destroy(e.gameObject);   // the floor without its monsters
            int materials() => System.Linq.Enumerable.Range(0, (int)Inventory.Material.Max).Sum(m => inventory.getMaterialNum((Inventory.Material)m));
            var screen = "";
            // These room indices hold those finds only for game seed 11 and item seed 1.
            foreach (var room in new[] { 2, 4, 3 })                         // a room each: coins, a material, equipment
            {
                var safe = gm.stagegenerator.roomList[room].safeArea;
                app.manager.GameManager.player.warp(safe[0]);
                gm.petI.warp(safe[1]);
                // Four dumps per room, 202 frames apart, concatenated so that a line seen in any
                // of them counts.
                for (int i = 0; i < 4; i++) screen += s.run("wait 202\nshow Canvas/HUD/BattleLog\n");
            }
            Assert.Contains("Text \"ペットがコインを見つけてきた\"", screen);
            Assert.Contains("Text \"ペットが素材を見つけてきた\"", screen);
            Assert.Contains("Text \"ペットが装備を見つけてきた\"", screen);
            Assert.Contains("Text \"軽い兜(★★)防御力 2\"", screen);
            Assert.Equal(322, Singleton<SystemManager>.Instance.userData.coins);
            Assert.Equal(1, materials());
            Assert.Equal(4, inventory.items.Count);
        }

        // A room that hid both a material and coins: the pet fetches the one, then the other.
        [Fact]
        public void takenPetFetchesBothFindsOfARoomInTurn()
        {
            var s = intoTheCave(petWith(MasterTable.PetSkills.FindCoin, MasterTable.PetSkills.FindMaterial), 11, 1);
            var gm = app.manager.GameManager.Instance;
            foreach (var e in Object.FindObjectsOfType<Enemy>()) if (!e.isPet) Object.Destroy(e.gameObject);
            // First throws if no room hid both a material and coins.
            var room = gm.stagegenerator.roomList.First(r => r.petMaterialSeed != 0 && r.petCoinSeed != 0);
            app.manager.GameManager.player.warp(room.safeArea[0]);
            gm.petI.warp(room.safeArea[1]);
            var logged = new System.Collections.Generic.HashSet<string>();
            // The log is read every 10 frames, so a line is caught before it scrolls out.
            for (int i = 0; i < 160; i++) { s.run("wait 10"); logged.UnionWith(Harness.battleLog()); }
            Assert.Contains("ペットが素材を見つけてきた", logged);
            Assert.Contains("ペットがコインを見つけてきた", logged);
        }

        // Each kind that a search finds (MasterTable.PetCategories), adopted and taken: it walks in the farm, and in a run
        // it fetches what a room hid (its battle-log line).
        [Fact]
        public void everyKindOfPetWalksInTheFarmAndFetchesInARun()
        {
            foreach (var kind in MasterTable.PetCategories)
            {
                var save = petWith(kind, MasterTable.PetSkills.FindCoin, MasterTable.PetSkills.FindMaterial, MasterTable.PetSkills.FindEquipment);
                var s = village(save, false);
                s.run(toFarm);
                var pet = Object.FindObjectsOfType<Enemy>().Single(e => e.isPet);
                Assert.Equal($"Enemy{kind}(Clone)", pet.name);
                // Six positions are sampled 60 frames apart. More than two distinct ones means the
                // pet moves.
                var places = Enumerable.Range(0, 6).Select(_ => { s.run("wait 60\n"); return pet.transform.position; }).ToList();
                Assert.True(places.Distinct().Count() > 2, $"{kind} stays in the farm");

                s = intoTheCave(save, 11, 1);
                var gm = app.manager.GameManager.Instance;
                foreach (var e in Object.FindObjectsOfType<Enemy>()) if (!e.isPet) Object.Destroy(e.gameObject);   // the floor without its monsters
                var safe = gm.stagegenerator.roomList[2].safeArea;                 // a room where coins are hid
                app.manager.GameManager.player.warp(safe[0]);
                gm.petI.warp(safe[1]);
                bool found = false;
                // Read every frame, because the line can be pushed out of the log within a few
                // frames.
                for (int i = 0; i < 400 && !found; i++) { s.run("wait 1\n"); found = Harness.battleLog().Contains("ペットがコインを見つけてきた"); }
                Assert.True(found, $"{kind} never comes back with its find");
            }
        }

        // The farm's time (NTP): a launch adds a point of exp for each minute since the pets' last time.
        [Fact]
        public void petsGainExpWhileTheGameIsClosed()
        {
            var save = Harness.newSave();
            village(save).run(adopt(false));
            // NTP.ahead is shared by the whole process. `finally` sets it back to zero so later
            // tests see the real clock.
            try
            {
                NTP.ahead = System.TimeSpan.FromMinutes(150.5);            // the first launch played some seconds of game time
                var screen = village(save, false).run(toFarmer + managePets + $"show {element}/LevelText\n");
                Assert.Contains("LevelText \"Lv.2\\nExp.150/200\"", screen);
            }
            finally { NTP.ahead = System.TimeSpan.Zero; }
        }
    }
}
