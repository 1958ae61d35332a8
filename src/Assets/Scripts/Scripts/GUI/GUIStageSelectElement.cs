/*
 * Shows one selectable stage entry in the stage-select window, filled by setup from a stage
 * setting, its position and the stage type. The labels give the place, the difficulty and the
 * recommended level, plus a "Cleared!" or "New" badge taken from scenario and stage progress. A
 * click records the entry as visited, then either hands the setting back to the window's arena
 * callback or starts a boss battle or a normal game through SystemManager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GameDef;

namespace app
{
    public class GUIStageSelectElement : PooledObject
    {
        [SerializeField]
        Text PlaceName;

        [SerializeField]
        Text Difficulty;

        [SerializeField]
        Text Depth;

        [SerializeField]
        Text NewText;

        SystemManager.StageSetting setting { get; set; }

        public bool isBoss { get; private set; }
        public bool isArena { get; private set; }

        public Difficulty difficulty
        {
            get
            {
                return setting.difficulty;
            }
        }

        public int index { get; set; }
        public StageType stageType { get; set; }

        Action<SystemManager.StageSetting> onClicked { get; set; }

        /// <summary>
        /// The index is the entry's position in the window's list and, paired with stageType, is
        /// the key used for visited-stage progress.
        /// </summary>
        public void setup(SystemManager.StageSetting setting, int index, StageType stageType, Action<SystemManager.StageSetting> onClicked)
        {
            this.setting = setting;
            this.index = index;
            this.stageType = stageType;
            this.onClicked = onClicked;

            // Boss stages are recognised by the stage name's enum text containing "Boss".
            this.isBoss = setting.stageName.ToString().Contains("Boss");
            this.isArena = setting.stageName == StageName.Arena;

            if (isBoss)
            {
                PlaceName.text = TextManager.getText(TextManager.Category.System, 49);
            }
            else if (setting.stageName == StageName.BossRotwolf)
            {
                PlaceName.text = TextManager.getText(TextManager.Category.System, 54 + setting.stageVariation);
            }
            else if (setting.stageVariation == 1)
            {
                PlaceName.text = TextManager.getText(TextManager.Category.System, 48);
            }
            else
            {
                PlaceName.text = TextManager.getText(TextManager.Category.System, 47);
            }

            Difficulty.text = TextManager.getText(TextManager.Category.System, 3);
            // SuperHard hides the depth; the other difficulties show the recommended level.
            if (setting.difficulty == GameDef.Difficulty.SuperHard)
            {
                Depth.text = "？？？";
            }
            else
            {
                int level = setting.recommendedLevel;
                if (Singleton<SystemManager>.Instance.isManiacMode)
                {
                    // In maniac mode the shown level is raised by 55, so a recommendedLevel of 20
                    // displays as 75.
                    level += 55;
                }
                Depth.text = TextManager.getText(TextManager.Category.System, 6) + level;
            }

            // "Cleared!" takes precedence over "New": reaching progress + 1 counts as cleared even
            // if the entry was never recorded as visited.
            if (Singleton<SystemManager>.Instance.scenario.isProgress(setting.activeSenario, setting.progress + 1))
            {
                NewText.gameObject.SetActive(true);
                NewText.text = "Cleared!";
            }
            else if (!Singleton<SystemManager>.Instance.scenario.isStageProgress(stageType, index))
            {
                NewText.gameObject.SetActive(true);
                NewText.text = "New";
            }
            else
            {
                NewText.gameObject.SetActive(false);
            }
        }

        public void onButtonClicked()
        {
            // Progress is recorded before dispatch, so the "New" badge is gone the next time the
            // list is built, even if the arena prompt is then declined.
            Singleton<SystemManager>.Instance.scenario.addStageProgress(this.stageType, index);

            // Arena entries do not start play here; the window's callback shows a confirmation box
            // first.
            if (isArena)
            {
                onClicked?.Invoke(this.setting);
            }
            else if (isBoss)
            {
                this.onBossStageStarted();
            }
            else
            {
                this.onGameStarted();
            }
        }

        void onBossStageStarted()
        {
            Singleton<SystemManager>.Instance.setupStage(setting);

            var level = setting.bossLevel;
            // SuperHard runs at the player's current level instead of the setting's bossLevel; the
            // same rule applies in onGameStarted.
            if (setting.difficulty == GameDef.Difficulty.SuperHard)
            {
                level = Singleton<SystemManager>.Instance.userData.level;
            }

            Singleton<SystemManager>.Instance.startBossBattleFromBase(setting.stageName.ToString(), level);
        }

        void onGameStarted()
        {
            Singleton<SystemManager>.Instance.setupStage(setting);

            var level = setting.bossLevel;
            if (setting.difficulty == GameDef.Difficulty.SuperHard)
            {
                level = Singleton<SystemManager>.Instance.userData.level;
            }

            Singleton<SystemManager>.Instance.startGame(level);
        }
    }
}
