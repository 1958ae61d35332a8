/*
 * Shows the pooled list of stage entries for one stage, grouped into difficulty tabs.
 * GUIStageSelect activates this window, adds settings through addSetting and then calls setupTab.
 * setupTab shows only the tab buttons whose difficulty has entries and opens the highest available
 * one. Arena entries call back into onArenaClicked, which lists floor rewards in a yes/no box, and
 * the yes button starts the arena with the stored setting. Disabling the window clears the list
 * and returns the elements to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameDef;
using UniRx;

namespace app
{
    public class GUIStageSelectWindow : MonoBehaviour
    {
        [SerializeField]
        Transform Content;

        [SerializeField]
        GUIStageSelectElement Element;

        [SerializeField]
        Text DungeonName;

        [SerializeField]
        GUIMessageBox MBArena;

        [SerializeField]
        Text MBArenaReward;

        [SerializeField]
        Button[] Buttons;

        ObjectPool stageSelectPool { get; set; }
        List<GUIStageSelectElement> list { get; set; } = new List<GUIStageSelectElement>();
        GameDef.Difficulty mode { get; set; }
        SystemManager.StageSetting currentSetting { get; set; }

        /// <summary>
        /// Awake runs on the first activation, before OnEnable, so the pool and the subscriptions
        /// exist before any addSetting call; AddTo ties each subscription to this GameObject's
        /// lifetime.
        /// </summary>
        void Awake()
        {
            stageSelectPool = new ObjectPool(Element, Content);
            Buttons[0].OnClickAsObservable().Subscribe(_ => onEasy()).AddTo(gameObject);
            Buttons[1].OnClickAsObservable().Subscribe(_ => onNormal()).AddTo(gameObject);
            Buttons[2].OnClickAsObservable().Subscribe(_ => onHard()).AddTo(gameObject);
            Buttons[3].OnClickAsObservable().Subscribe(_ => onVeryHard()).AddTo(gameObject);
            MBArena.ButtonYes.OnClickAsObservable().Subscribe(_ => onArenaStart()).AddTo(gameObject);
            MBArena.ButtonNo.OnClickAsObservable().Subscribe(_ => MBArena.gameObject.SetActive(false)).AddTo(gameObject);
        }

        // Start is called before the first frame update
        void Start()
        {
            foreach (var i in Buttons)
            {
                i.colors = Singleton<SystemManager>.Instance.Color.ButtonColorTab;
            }
        }

        /// <summary>
        /// Ignores null settings and settings whose scenario progress is not yet reached.
        /// </summary>
        public void addSetting(SystemManager.StageSetting setting, StageType stageType)
        {
            if (setting == null)
            {
                return;
            }

            if (!Singleton<SystemManager>.Instance.scenario.isProgress(setting.activeSenario, setting.progress))
            {
                return;
            }

            var gui = stageSelectPool.request<GUIStageSelectElement>(Content);
            // The entry's index is the current list count, so entries are numbered 0, 1, 2… in the
            // order they are added.
            gui.setup(setting, list.Count, stageType, onArenaClicked);
            gui.transform.localScale = Vector3.one;
            list.Add(gui);

            // New entries start visible only on the Normal tab; setupTab then switches to the
            // chosen page.
            gui.gameObject.SetActive(setting.difficulty == GameDef.Difficulty.Normal);
        }

        /// <summary>
        /// Keeps the setting for onArenaStart and builds the reward text for floors 0 to 10 from
        /// the arenaReward row for this difficulty.
        /// </summary>
        void onArenaClicked(SystemManager.StageSetting setting)
        {
            currentSetting = setting;
            MBArena.gameObject.SetActive(true);
            MBArena.enableYesNo();

            string text = TextManager.getText(TextManager.Category.Message, 149) + "\n";
            for (int i = 0; i <= 10; ++i)
            {
                var reward = MasterTable.arenaReward[(int)setting.difficulty, i];
                // Floors where both reward amounts are zero are left out; for example, a pair
                // (100, 0) on floor 5 adds a "★5F" line followed only by the first reward's label
                // with "[100]".
                if (reward.Item1 != 0 || reward.Item2 != 0)
                {
                    text += "★" + i + "F\n";
                    if (reward.Item1 > 0)
                    {
                        text += TextManager.getText(TextManager.Category.System, 31) + "[" + reward.Item1 + "] ";
                    }
                    if (reward.Item2 > 0)
                    {
                        text += TextManager.getText(TextManager.Category.Material, 42) + "[" + reward.Item2 + "] ";
                    }
                    text += "\n";
                }
            }
            MBArenaReward.text = text;

            MBArena.text = TextManager.getText(TextManager.Category.Message, 148);
        }

        void onArenaStart()
        {
            Singleton<SystemManager>.Instance.startArena(currentSetting);
        }

        /// <summary>
        /// Button i is paired with the difficulty whose integer value is i; these are the same
        /// pairs setupPage and the four click handlers use.
        /// </summary>
        public void setupTab(int index)
        {
            DungeonName.text = TextManager.getText(TextManager.Category.DungeonName, 2 + index);

            // Marks each difficulty that has at least one entry, so empty tabs are hidden.
            bool[] difficultyFlag = new bool[Buttons.Length];

            foreach (var i in list)
            {
                difficultyFlag[(int)i.difficulty] = true;
            }

            for (int i = 0; i < Buttons.Length; ++i)
            {
                Buttons[i].gameObject.SetActive(difficultyFlag[i]);
            }

            // Opens the highest visible tab; if none of buttons 1 to 3 is shown, it falls back to
            // Normal.
            if (Buttons[3].gameObject.activeSelf)
            {
                setupPage(GameDef.Difficulty.SuperHard);
            }
            else if (Buttons[2].gameObject.activeSelf)
            {
                setupPage(GameDef.Difficulty.VeryHard);
            }
            else if (Buttons[1].gameObject.activeSelf)
            {
                setupPage(GameDef.Difficulty.Hard);
            }
            else
            {
                setupPage(GameDef.Difficulty.Normal);
            }
        }

        /// <summary>
        /// Makes the selected tab's button non-clickable and shows only the entries of that
        /// difficulty.
        /// </summary>
        void setupPage(GameDef.Difficulty def)
        {
            for (int i = 0; i < 4; ++i)
            {
                Buttons[i].interactable = !(i == (int)def);
            }

            foreach (var i in list)
            {
                i.gameObject.SetActive(def == i.difficulty);
            }
        }

        public void onEasy()
        {
            setupPage(GameDef.Difficulty.Normal);
        }

        public void onNormal()
        {
            setupPage(GameDef.Difficulty.Hard);
        }

        public void onHard()
        {
            setupPage(GameDef.Difficulty.VeryHard);
        }

        public void onVeryHard()
        {
            setupPage(GameDef.Difficulty.SuperHard);
        }

        /// <summary>
        /// Resets to the Normal page on every activation; the setupTab call that follows addSetting
        /// then picks the final page.
        /// </summary>
        void OnEnable()
        {
            onEasy();
        }

        /// <summary>
        /// Clearing the list here keeps the next stage's entry indexes starting from zero.
        /// </summary>
        void OnDisable()
        {
            this.list.Clear();
            stageSelectPool.disposeAll(false);
        }
    }
}
