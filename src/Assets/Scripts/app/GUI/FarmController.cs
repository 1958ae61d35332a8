/*
 * Runs the pet farm scene. On Start it spawns a model for each saved pet work and registers the
 * player, the object pool parent and PauseTransform with a pause helper. search draws a candidate
 * pet from a seed into newPet, and purchase commits it to the saved works and spawns its model.
 * The dialog methods switch between the farmer message box, the shop, the pet list and the
 * inventory: opening the farmer or the inventory pauses, and closing them resumes. Each change to
 * owned or taken pets ends with a save request.
 */
using System.Collections.Generic;
using app.gui;
using app.manager;
using UnityEngine;

namespace app
{
    public class FarmController : Singleton<FarmController>
    {
        [SerializeField]
        List<Enemy> Enemies = null;

        [SerializeField]
        public List<Sprite> EnemyImages = null;

        [SerializeField]
        PooledObject[] GrassEffects = null;

        private PauseHelper helper
        {
            get;
            set;
        } = new PauseHelper();

        [SerializeField]
        private Transform PauseTransform = null;
        [SerializeField]
        ButtonInteractable FarmerInteractable = null;

        /// <summary>
        /// Spawned pet models in spawn order; removePet and breakup find a model here by its
        /// petWork reference.
        /// </summary>
        private LinkedList<Enemy> generated
        {
            get;
            set;
        } = new LinkedList<Enemy>();

        [SerializeField]
        private app.gui.GuiInventory Inventory = null;
        [SerializeField]
        GUIMessageBox Farmer = null;
        [SerializeField]
        GameObject Shop = null;
        [SerializeField]
        GameObject PetList = null;

        /// <summary>
        /// Candidate from the last search; null until search runs and again after a successful
        /// purchase.
        /// </summary>
        public PetData.Work newPet
        {
            get;
            set;
        }

        void Start()
        {
            var works = Singleton<SystemManager>.Instance.petData.works;
            // A null works list is skipped, so no pet models spawn.
            if (works != null)
            {
                foreach (var work in works)
                {
                    generatePet(work);
                }
            }
            Singleton<GameManager>.Instance.initializeGrasses(GrassEffects);
            helper.addTransform(GameManager.player.transform);
            helper.addTransform(GameManager.objectPoolParent);
            helper.addTransform(PauseTransform);
        }

        /// <summary>
        /// Returns null without spawning when work is null, when its category index has no entry in
        /// Enemies, or when that prefab is null. Otherwise the model is instantiated under
        /// GameManager.temp, linked to work, placed and appended to generated. Example: category 2
        /// with three prefabs uses Enemies[2]; with only two prefabs it returns null.
        /// </summary>
        GameModel generatePet(PetData.Work work)
        {
            if (work == null) return null;
            var category = (int)work.category;
            if (Enemies.Count <= category)
                return null;

            var enemyModel = Enemies[category];
            if (enemyModel == null)
                return null;


            var enemy = Instantiate<Enemy>(enemyModel, GameManager.temp);
            if (enemy == null) return null;

            enemy.petWork = work;

            // Placed at a random point in the safe area of the room returned for the origin, or at
            // the origin itself when there is no room or no safe area.
            var randomRoom = Singleton<GameManager>.Instance.stagegenerator.getRoom(Vector3.zero);
            if (randomRoom == null || randomRoom.safeArea == null)
                enemy.position = Vector3.zero;
            else
                enemy.position = randomRoom.safeArea.random(AppRandom.freeRandom);

            generated.AddLast(enemy);
            return enemy;
        }

        /// <summary>
        /// Drops the work from the saved list, releases it if it is the pet currently taken, and
        /// forgets the first spawned model with that work. The loop breaks right after Remove, so
        /// the list is not iterated again after it changes.
        /// </summary>
        public void removePet(PetData.Work pet)
        {
            Singleton<SystemManager>.Instance.petData.works.Remove(pet);
            if (Singleton<SystemManager>.Instance.pet == pet)
            {
                Singleton<SystemManager>.Instance.removePet();
            }
            foreach (var enemy in generated)
            {
                if (enemy.petWork == pet)
                {
                    generated.Remove(enemy);
                    break;
                }
            }

            Singleton<SystemManager>.Instance.requestSave(true);
        }

        /// <summary>
        /// Draws from the global Random state: a value up to 0.1 gives 3, up to 0.3 gives 2, and
        /// anything higher gives 1, so about 10%, 20% and 70%. The seed only matters when it is 0,
        /// which forces rank 1. Example: a draw of 0.25 yields 2 for seed 7 but 1 for seed 0.
        /// </summary>
        byte getSkillRank(int seed)
        {
            var rank = Random.Range(0f, 1f);
            int value = 0;
            if (rank <= 0.1f)
            {
                value = 3;
            }
            else if (rank <= 0.3f)
            {
                value = 2;
            }
            else
            {
                value = 1;
            }

            if (seed == 0)
                value = 1;

            return (byte)value;
        }

        /// <summary>
        /// Seeding Random first makes the whole draw repeatable, so the same seed gives the same
        /// category, skills and ranks. Seed 0 gives the first category and rank 1 for both skills.
        /// </summary>
        public void search(int seed)
        {
            Random.InitState(seed);

            newPet = new PetData.Work();

            var category = Random.Range(0, MasterTable.PetCategories.Length);
            if (seed == 0)
                category = 0;

            newPet.category = MasterTable.PetCategories[category];

            newPet.name = TextManager.getText(TextManager.Category.Monster, ((int)newPet.category)+2);
            newPet.setupSkill((MasterTable.PetSkills)(Random.Range(0, 7)), getSkillRank(seed));
            // The user's ID counter is incremented before use, so each search takes a new ID even
            // if the pet is never purchased.
            newPet.uniqueID = ++Singleton<SystemManager>.Instance.userData.uniqIDs;

            MasterTable.PetSkills skill;
            // Redraws from skill values 0 to 6 until hasSkill reports the value is not already
            // set, so the second skill differs from the first.
            do
            {
                skill = (MasterTable.PetSkills)(Random.Range(0, 7));
            }
            while (newPet.hasSkill(skill));
            newPet.setupSkill(skill, getSkillRank(seed));
            Singleton<SystemManager>.Instance.requestSave(true);
        }

        /// <summary>
        /// The farmer dialog pauses the registered objects; disableFarmar is the matching resume.
        /// </summary>
        public void enableFarmer()
        {
            enableFarmerCore();
            helper.pause();
        }

        void enableFarmerCore()
        {
            Farmer.gameObject.SetActive(true);
            Farmer.enableOK();
            Farmer.enableYesNo();
        }

        public void disableFarmar()
        {
            Farmer.gameObject.SetActive(false);
            helper.resume();
        }

        /// <summary>
        /// Swaps the farmer dialog for the shop without resuming, so the pause from enableFarmer
        /// stays in effect; disableShop brings the farmer dialog back. The pet list pair works the
        /// same way.
        /// </summary>
        public void enableShop()
        {
            Shop.gameObject.SetActive(true);
            Farmer.gameObject.SetActive(false);
        }

        public void disableShop()
        {
            enableFarmerCore();
            Shop.gameObject.SetActive(false);
        }

        public void enablePetList()
        {
            PetList.gameObject.SetActive(true);
            Farmer.gameObject.SetActive(false);
        }

        public void disablePetList()
        {
            enableFarmerCore();
            PetList.gameObject.SetActive(false);
        }

        /// <summary>
        /// Besides hiding the farmer and resuming like disableFarmar, this passes the PetFarm type
        /// to FarmerInteractable through setupOuter.
        /// </summary>
        public void enableTutorial()
        {
            Farmer.gameObject.SetActive(false);
            helper.resume();
            FarmerInteractable.setupOuter((int)ButtonInteractable.IntaractableType.PetFarm);
        }

        /// <summary>
        /// Returns false and keeps newPet when there is none or petData reports full. On success
        /// the work is saved with the current time, and its model is spawned and added to the pause
        /// helper so later pauses include it. newPet is then cleared, so a repeated call returns
        /// false.
        /// </summary>
        public bool purchase()
        {
            if (newPet == null) return false;

            if (Singleton<SystemManager>.Instance.petData.isFull) return false;

            Singleton<SystemManager>.Instance.petData.works.Add(newPet);

            newPet.lastTime = Singleton<SystemManager>.Instance.currentTime;

            var model = generatePet(newPet);
            if (model != null)
            {
                helper.addPauseObject(model.gameObject);
            }

            newPet = null;
            Singleton<SystemManager>.Instance.requestSave(true);
            return true;
        }

        /// <summary>
        /// Acts as a toggle: taking the pet that is already taken releases it instead.
        /// </summary>
        public void take(PetData.Work pet)
        {
            if (Singleton<SystemManager>.Instance.pet == pet)
            {
                Singleton<SystemManager>.Instance.removePet();
            }
            else
            {
                Singleton<SystemManager>.Instance.takePet(pet);
            }

            Singleton<SystemManager>.Instance.requestSave(true);
        }

        /// <summary>
        /// Destroys the first spawned model for the pet, then removePet drops the work and its
        /// generated entry and requests a save; the request at the end asks again.
        /// </summary>
        public void breakup(PetData.Work pet)
        {
            if (Singleton<SystemManager>.Instance.pet == pet)
            {
                Singleton<SystemManager>.Instance.removePet();
            }
            foreach (var enemy in generated)
            {
                if (enemy.petWork == pet)
                {
                    Enemies.Remove(enemy);
                    Destroy(enemy.gameObject);
                    break;
                }
            }
            Singleton<FarmController>.Instance.removePet(pet);

            Singleton<SystemManager>.Instance.requestSave(true);
        }

        public void returnToBase()
        {
            Singleton<SystemManager>.Instance.gotoBase();
        }

        /// <summary>
        /// The cancel handler is set each time the inventory opens, so closing it runs
        /// onInventoryExit, which disposes the inventory and resumes.
        /// </summary>
        public void onInventoryRequested()
        {
            helper.pause();

            Inventory.gameObject.SetActive(true);
            Inventory.cancelHandler = onInventoryExit;
        }

        public void onInventoryExit()
        {
            Inventory.dispose();
            helper.resume();
        }
    }
}
