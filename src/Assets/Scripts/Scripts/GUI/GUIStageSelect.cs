/*
 * Builds the stage-select map. When enabled, it first adds scenario flags that earlier progress
 * unlocks, then shows or hides up to ten stage buttons and the cloud overlays from the current
 * scenario state. Each visible button gets a click subscription that fills the shared
 * GUIStageSelectWindow with that stage's difficulty settings. The subscriptions are held in a list
 * and disposed when this object is disabled. Disabling also closes the window, and the window then
 * clears its own entries, so each enable rebuilds everything from current progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using GameDef;

namespace app
{
    public class GUIStageSelect : MonoBehaviour
    {
        [SerializeField]
        GUIStageSelectWindow Window;

        [SerializeField]
        Button[] Buttons;

        [SerializeField]
        GameObject CloudRuin;

        [SerializeField]
        GameObject CloudVolcano;

        [SerializeField]
        GameObject CloudCastle;

        /// <summary>
        /// Holds the button click subscriptions made in OnEnable; OnDisable disposes and clears
        /// them so that re-enabling does not stack a second handler on each button.
        /// </summary>
        List<IDisposable> disposables { get; set; } = new List<IDisposable>();

        /// <summary>
        /// Decides whether one stage setting is unlocked for its difficulty by checking scenario
        /// progress against a fixed threshold for each scenario; any difficulty or scenario not
        /// listed is unlocked.
        /// </summary>
        bool checkScenario(SystemManager.StageSetting setting)
        {
            // A null setting is treated as locked, so empty table cells never produce a button or
            // a window entry.
            if (setting == null)
            {
                return false;
            }

            var scenario = Singleton<SystemManager>.Instance.scenario;

            switch (setting.difficulty)
            {
                case Difficulty.Normal:
                    switch (setting.activeSenario)
                    {
                        case Scenario.ScenarioFlag.MainScenario08_Sanctuary:
                            return scenario.isProgress(Scenario.ScenarioFlag.MainSenarioEnd, 0);

                        default:
                            return true;
                    }

                // For example, a Hard setting for the Cave or Forest scenario is unlocked only
                // once MainScenario03_Ruin has reached progress 2.
                case Difficulty.Hard:
                    switch (setting.activeSenario)
                    {
                        case Scenario.ScenarioFlag.MainScenario00_Cave:
                        case Scenario.ScenarioFlag.MainScenario01_Forest:
                            return scenario.isProgress(Scenario.ScenarioFlag.MainScenario03_Ruin, 2);
                        case Scenario.ScenarioFlag.MainScenario02_Swamp:
                        case Scenario.ScenarioFlag.MainScenario03_Ruin:
                        case Scenario.ScenarioFlag.Arena:
                            return scenario.isProgress(Scenario.ScenarioFlag.MainScenario04_Sea, 2);
                        case Scenario.ScenarioFlag.MainScenario04_Sea:
                        case Scenario.ScenarioFlag.MainScenario05_Volcano:
                        case Scenario.ScenarioFlag.MainScenario07_IceCave:
                            return scenario.isProgress(Scenario.ScenarioFlag.MainScenario05_Volcano, 3);
                        default:
                            return true;
                    }

                case Difficulty.VeryHard:
                    switch (setting.activeSenario)
                    {
                        case Scenario.ScenarioFlag.MainScenario00_Cave:
                        case Scenario.ScenarioFlag.MainScenario01_Forest:
                        case Scenario.ScenarioFlag.MainScenario02_Swamp:
                        case Scenario.ScenarioFlag.MainScenario03_Ruin:
                        case Scenario.ScenarioFlag.MainScenario04_Sea:
                        case Scenario.ScenarioFlag.MainScenario05_Volcano:
                        case Scenario.ScenarioFlag.MainScenario07_IceCave:
                        case Scenario.ScenarioFlag.Arena:
                            return scenario.isProgress(Scenario.ScenarioFlag.MainSenarioEnd, 0);
                        case Scenario.ScenarioFlag.MainScenario06_Castle:
                            return scenario.isLastDungeonAppeared();
                        case Scenario.ScenarioFlag.MainScenario08_Sanctuary:
                            return scenario.isProgress(Scenario.ScenarioFlag.MainScenario06_Castle, 6);
                        default:
                            return true;
                    }

                // SuperHard ignores which scenario the setting belongs to and only requires
                // MainScenario08_Sanctuary progress 10.
                case Difficulty.SuperHard:
                    return scenario.isProgress(Scenario.ScenarioFlag.MainScenario08_Sanctuary, 10);

                default:
                    return true;
            }
        }

        void OnEnable()
        {
            var scenario = Singleton<SystemManager>.Instance.scenario;

            // These flags are added before the button loop below so that stages unlocked by them
            // already show up on this same enable.
            if (scenario.isScenario(Scenario.ScenarioFlag.MainScenario03_Ruin))
            {
                scenario.addSenario(Scenario.ScenarioFlag.Arena);
                scenario.addSenario(Scenario.ScenarioFlag.MainScenario07_IceCave);
            }

            if (scenario.isScenario(Scenario.ScenarioFlag.MainSenarioEnd))
            {
                scenario.addSenario(Scenario.ScenarioFlag.MainScenario08_Sanctuary);
            }

            // Ten is the fixed number of stage slots; each slot i uses row i of
            // MasterTable.settings and Buttons[i].
            for (int index = 0; index < 10; index++)
            {
                // A missing table row or button logs an error and skips the slot without changing
                // that button's active state.
                if (MasterTable.settings.GetLength(0) <= index)
                {
                    Debug.LogError("ステージの設定に漏れがある可能性があります、修正してください");
                    continue;
                }

                if (Buttons.Length <= index)
                {
                    Debug.LogError("ステージの設定に漏れがある可能性があります、修正してください");
                    continue;
                }

                // Only the row's first setting decides whether the stage button is shown: its
                // scenario must be reached and it must pass the difficulty gate.
                if (scenario.isScenario(MasterTable.settings[index,0].activeSenario) && checkScenario(MasterTable.settings[index,0]))
                {
                    Buttons[index].gameObject.SetActive(true);

                    // The loop variable is copied because the lambda would otherwise capture the
                    // single shared index and see its final value when clicked.
                    var stageIndex = index;

                    disposables.Add
                    (
                        Buttons[index].OnClickAsObservable().Subscribe
                        (
                            _ =>
                            {
                                setupScenario(stageIndex);
                            }
                        )
                    );

                    // The "new" marker shows when the overload below reports that some unlocked
                    // setting of this stage is neither visited nor cleared.
                    Buttons[index].GetComponent<GUIButtonStageSelect>().NewText.gameObject.SetActive(!checkScenario(stageIndex));
                }
                else
                {
                    Buttons[index].gameObject.SetActive(false);
                }
            }

            // Each cloud stays over its area until the matching scenario flag is set.
            CloudRuin.gameObject.SetActive(!Singleton<SystemManager>.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainScenario03_Ruin));
            CloudVolcano.gameObject.SetActive(!Singleton<SystemManager>.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainScenario05_Volcano));
            CloudCastle.gameObject.SetActive(!Singleton<SystemManager>.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainScenario06_Castle));
        }

        /// <summary>
        /// Returns false if any setting of the stage passes the difficulty gate and has its
        /// scenario progress reached, yet is neither recorded as visited nor cleared, meaning
        /// progress + 1 has not been reached.
        /// </summary>
        bool checkScenario(int index)
        {
            // Counts only the settings that pass the first check, so the number given to
            // isStageProgress matches the index GUIStageSelectWindow.addSetting gives the same
            // setting via its list count.
            int stage = 0;

            for (int i = 0; i < MasterTable.settings.GetLength(1); ++i)
            {
                var setting = MasterTable.settings[index, i];

                if (checkScenario(setting) && Singleton<SystemManager>.Instance.scenario.isProgress(setting.activeSenario, setting.progress))
                {
                    if (!Singleton<SystemManager>.Instance.scenario.isStageProgress((StageType)index, stage++)
                        && !Singleton<SystemManager>.Instance.scenario.isProgress(setting.activeSenario, setting.progress+1))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Opens the window for one stage and passes it every setting of that row that passes the
        /// difficulty gate; the window then drops any setting whose scenario progress is not
        /// reached.
        /// </summary>
        void setupScenario(int index)
        {
            // The window is activated first because its Awake creates the element pool that
            // addSetting uses.
            Window.gameObject.SetActive(true);

            for (int i = 0; i < MasterTable.settings.GetLength(1); ++i)
            {
                var setting = MasterTable.settings[index, i];

                if (checkScenario(setting))
                {
                    Window.addSetting(setting, (StageType)index);
                }
            }

            // Runs after all settings are added so the tab buttons reflect the difficulties
            // actually present.
            Window.setupTab(index);
        }

        void OnDisable()
        {
            foreach (var i in disposables)
            {
                i.Dispose();
            }

            disposables.Clear();
            // Closing the window triggers its OnDisable, which returns all pooled entries.
            Window.gameObject.SetActive(false);
        }
    }
}
