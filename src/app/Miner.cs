/*
 * Offers to upgrade the mine level. onMessageEnd opens a Yes/No dialog priced from
 * mineLevelupPrice at the current level and pauses the base. onYes spends the coins, raises the
 * level, records Miner progress and saves. At level 0 the dialog also shows OK, which requests a
 * reward video instead. checkScenario supplies the codes that ButtonInteractable uses to enable
 * the button and its icon, and level 6 is the cap.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UniRx;

namespace app {
	public class Miner : MonoBehaviour {
		[SerializeField] private GUIMessageBox Message;
		[SerializeField] private Text ButtonText;
		[SerializeField] private ButtonInteractable Interactable;

		private void Awake() {
			// The OK handler is wired only when the level is 0 at Awake.
			if ( Singleton<SystemManager>.Instance.userData.mineLevel == 0 ) {
				Debug.LogWarning("这是第一次挖矿===========");

				this.Message.ButtonOK.OnClickAsObservable().Subscribe( _ => {
					this.onFirstYes();
				} ).AddTo( this.gameObject );
			}

			this.Message.ButtonYes.OnClickAsObservable().Where( _ => this.hasEnoughCoin() == true ).Subscribe( _ => {
				this.onYes();
			} ).AddTo( this.gameObject );

			this.Message.ButtonNo.OnClickAsObservable().Subscribe( _ => {
				this.onNo();
			} ).AddTo( this.gameObject );

			this.Interactable.customCondition = this.checkScenario;
			this.Interactable.customIconDispCondition = this.isIconDisp;
		}

		private bool isIconDisp() {
			int result = this.checkScenario();
			// The icon shows for codes 0 and 4, but not for 1.
			return result == 0 || result == 4;
		}

		private int checkScenario() {
			// On a second run, levels up to 5 return 4 before any scenario check.
			if ( Singleton<SystemManager>.Instance.userData.mineLevel <= 5 && Singleton<SystemManager>.Instance.isSecondRun ) {
				return 4;
			}

			// Checks run in order and the first match wins. For example, at mineLevel 2 with the
			// sea flag set, the cave and swamp checks fail on level, and the sea check returns 4.
			if ( this.checkUpdate( Scenario.ScenarioFlag.MainScenario00_Cave, 0 ) ) {
				return 0;
			} else if ( this.checkUpdate( Scenario.ScenarioFlag.MainScenario02_Swamp, 1 ) ) {
				return 4;
			} else if ( this.checkUpdate( Scenario.ScenarioFlag.MainScenario04_Sea, 2 ) ) {
				return 4;
			} else if ( this.checkUpdate( Scenario.ScenarioFlag.MainScenario06_Castle, 3 ) ) {
				return 4;
			} else if ( this.checkUpdate( Scenario.ScenarioFlag.MainSenarioEnd, 4 ) ) {
				return 4;
			}

			return 1;
		}

		private bool checkUpdate( Scenario.ScenarioFlag s, int level ) {
			Scenario scenario = Singleton<SystemManager>.Instance.scenario;
			int mineLevel = Singleton<SystemManager>.Instance.userData.mineLevel;

			// Only checkpoints at or above the current mine level count.
			if ( level < mineLevel ) {
				return false;
			}

			if ( !scenario.isScenario( s ) ) {
				return false;
			}

			return true;
		}

		private bool hasEnoughCoin() {
			// At the cap no upgrade is affordable, and the price table is not consulted.
			if ( this.isMaxLevel ) {
				return false;
			}

			return Singleton<SystemManager>.Instance.userData.coins >= MasterTable.mineLevelupPrice[Singleton<SystemManager>.Instance.userData.mineLevel];
		}

		private bool isMaxLevel => Singleton<SystemManager>.Instance.userData.mineLevel >= 6;

		private void onFirstYes() {
			Debug.LogWarning("第一次点击了挖矿==========");

			this.Message.gameObject.SetActive( false );
			Singleton<BaseManager>.Instance.resume();

			SystemManager.ShowRewardVideo( "Miner" );
		}

		private void FirstYesReward() {
			Debug.LogWarning("获得了第一次挖矿的奖励==========");

			if ( !this.isMaxLevel ) {
				// Performs the same upgrade as onYes, but with no coin cost.
				Singleton<SystemManager>.Instance.userData.addMineLevel();
				Singleton<SystemManager>.Instance.scenario.addCharacterProgress( Scenario.Characters.Miner, 0 );
				Singleton<SystemManager>.Instance.requestSave();
			}
		}

		private void onYes() {
			if ( !this.isMaxLevel ) {
				// The price is read before addMineLevel, so the current level's price is the one
				// charged.
				Singleton<SystemManager>.Instance.userData.subCoin( (uint) MasterTable.mineLevelupPrice[Singleton<SystemManager>.Instance.userData.mineLevel] );

				Singleton<SystemManager>.Instance.userData.addMineLevel();
				Singleton<SystemManager>.Instance.scenario.addCharacterProgress( Scenario.Characters.Miner, 0 );
				Singleton<SystemManager>.Instance.requestSave();
			}

			this.Message.gameObject.SetActive( false );
			Singleton<BaseManager>.Instance.resume();
		}

		private void onNo() {
			this.Message.gameObject.SetActive( false );
			Singleton<BaseManager>.Instance.resume();
		}

		public void onMessageEnd() {
			if ( this.isMaxLevel ) {
				return;
			}

			this.Message.gameObject.SetActive( true );

			this.Message.enableYesNo();
			if ( Singleton<SystemManager>.Instance.userData.mineLevel == 0 ) {
				this.Message.enableOK();
			}

			// Yes stays disabled when coins fall short or the level is capped.
			this.Message.buttonYesEnabled = this.hasEnoughCoin();
			this.ButtonText.text = TextManager.getText( TextManager.Category.Message, 64 ).Replace( "[x]", MasterTable.mineLevelupPrice[Singleton<SystemManager>.Instance.userData.mineLevel].ToString() );

			Singleton<BaseManager>.Instance.pause();
		}
	}
}
