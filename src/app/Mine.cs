/*
 * Runs the mine: materials accumulate with the time since the last collection and reach a
 * per-level maximum after 7200 seconds. They are granted when the player declines the video or
 * finishes a reward video. onInteract opens the dialog and pauses the base. calcCount must already
 * have filled targetCount and restSec for the text and buttons to reflect them. apply rolls each
 * unit into one of three materials, saves, and shows a summary. UniRx subscriptions tie button
 * clicks and button enabling to the current count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UniRx;

namespace app {
	public class Mine : MonoBehaviour, IUnityAdsListener {
		[SerializeField] private GUIMessageBox MBox;
		[SerializeField] private GUIMessageBox MBoxError;
		[SerializeField] private GameObject Information;
		[SerializeField] private Text InformationText;
		[SerializeField] private ButtonInteractable Interactable;

		private const float MAX_TIME = 7200f;

		private List<DropData> treasures { get; } = new List<DropData>();

		private bool isRegistered { get; set; }

		private int targetCount { get; set; }

		private int restSec { get; set; }

		private void Awake() {
			// Clicks pass only while there is something to collect. ObserveEveryValueChanged below
			// polls each frame to keep the buttons' enabled state in step.
			MBox.ButtonYes.OnClickAsObservable().Where( _ => this.advButtonInteractable == true ).Subscribe( _ => {
				this.seeAdvertisement();
			} ).AddTo( this.gameObject );

			MBox.ButtonNo.OnClickAsObservable().Where( _ => this.interactable == true ).Subscribe( _ => {
				this.dontShow();
			} ).AddTo( this.gameObject );

			MBoxError.ButtonOK.OnClickAsObservable().Subscribe( _ => {
				this.doError();
			} ).AddTo( this.gameObject );

			this.ObserveEveryValueChanged( x => x.advButtonInteractable ).Subscribe( x => {
				this.MBox.buttonYesEnabled = x;
			} ).AddTo( this.gameObject );

			this.ObserveEveryValueChanged( x => x.interactable ).Subscribe( x => {
				this.MBox.buttonNoEnabled = x;
			} ).AddTo( this.gameObject );

			// The countdown text is refreshed only while the dialog is visible.
			this.ObserveEveryValueChanged( x => x.restSec ).Where( _ => this.MBox.gameObject.activeSelf == true ).Subscribe( _ => {
				this.updateText();
			} ).AddTo( this.gameObject );

			this.Interactable.customIconDispCondition = this.isIconDisp;
		}

		private bool isIconDisp() {
			return this.targetCount > 0;
		}

		private void doError() {
			this.MBoxError.gameObject.SetActive( false );
			Singleton<BaseManager>.Instance.resume();
		}

		private void onError() {
			this.MBoxError.gameObject.SetActive( true );
			this.MBoxError.enableOK();
		}

		private bool advButtonInteractable => this.interactable;
		private bool interactable => this.targetCount > 0;

		private void updateText() {
			// For example, restSec 3725 gives 1 h, 2 min, 5 s, shown as 01:02:05.
			int restH = this.restSec / 3600;
			int restM = ( this.restSec - restH * 3600 ) / 60;
			int restS = this.restSec - ( restH * 3600 + restM * 60 );

			string time = string.Format( "{0:00}:{1:00}:{2:00}", restH, restM, restS );

			this.MBox.text = TextManager.getText( TextManager.Category.Message, 62 )
				.Replace( "[x]", AppString.build( this.targetCount.ToString() ).Append( '/' ).Append( MasterTable.mineGenerateData[Singleton<SystemManager>.Instance.userData.mineLevel].MaxValue.ToString() ).ToString() )
				.Replace( "[y]", time );
		}

		public void onInteract() {
			this.MBox.gameObject.SetActive( true );
			this.updateText();
			this.Information.SetActive( false );

			this.MBox.enableYesNo();

			// Purchased users get no video button; dontShow doubles their count instead.
			if ( Singleton<SystemManager>.Instance.purchased ) {
				this.MBox.ButtonYes.gameObject.SetActive( false );
			}

			Singleton<BaseManager>.Instance.pause();
		}

		private void seeAdvertisement() {
			Debug.LogWarning("点击了矿洞的观看视频按钮==========");

			Singleton<BaseManager>.Instance.onTreasureBoxFinished();
			// The dialog closes before the video is requested; nothing is granted here.
			this.MBox.gameObject.SetActive( false );

			SystemManager.ShowRewardVideo( "Mine" );
		}

		public void DoubleReward() {
			this.targetCount *= 2;
			this.apply();
		}

		private void dontShow() {
			this.MBox.gameObject.SetActive( false );

			if ( Singleton<SystemManager>.Instance.purchased ) {
				this.targetCount *= 2;
			}

			this.apply();
		}

		public void calcCount() {
			long timeDiff = Singleton<SystemManager>.Instance.currentTime - Singleton<SystemManager>.Instance.userData.mineTime;
			
			// Fraction of the full fill time that has elapsed. With MaxValue 10 and 3600 seconds
			// elapsed, res is 0.5, targetCount becomes 5 and restSec becomes 3600.
			float res = ( float ) timeDiff / MAX_TIME;

			// Remaining seconds clamp at zero once the mine is full.
			this.restSec = ( (int) ( MAX_TIME - timeDiff ) ).max( 0 );

			var tuple = MasterTable.mineGenerateData[Singleton<SystemManager>.Instance.userData.mineLevel];
			this.targetCount = 0;

			if ( res >= 1.0f ) {
				this.targetCount = tuple.MaxValue;

				return;
			}

			// The cast truncates, so a partial unit is not counted until it is complete.
			this.targetCount = (int) (float) ( tuple.MaxValue * res );
		}

		private void apply() {
			int level = Singleton<SystemManager>.Instance.userData.mineLevel;
			var tuple = MasterTable.mineGenerateData[level];

			int rare = 0;
			int epic = 0;
			int legend = 0;

			for ( int i = 0; i < this.targetCount; i++ ) {
				// Each unit draws once: values up to V0 go to the first material, up to V0 + V1 to
				// the second, and the rest to the third. For example, V0 0.7, V1 0.2 and a draw of
				// 0.85 gives the second.
				float rand = AppRandom.range( AppRandom.freeRandom, 0f, 1f );

				// 随机品质
				if ( rand <= tuple.V0 ) {
					// common
					rare++;
				} else if ( rand <= tuple.V0 + tuple.V1 ) {
					// rare
					epic++;
				} else {
					// epic
					legend++;
				}
			}

			// Low mine levels fold higher grades into the first material. At level 2 or below the
			// second grade is folded in, and at level 4 or below the third grade is too.
			if ( level <= 2 ) {
				rare += epic;
				epic = 0;
			}
			if ( level <= 4 ) {
				rare += legend;
				legend = 0;
			}

			InventoryManager.inventory.addMaterial( Inventory.Material.Material1, rare );
			InventoryManager.inventory.addMaterial( Inventory.Material.Material2, epic );
			InventoryManager.inventory.addMaterial( Inventory.Material.Material3, legend );

			// 保存的时候才取时间戳
			Singleton<SystemManager>.Instance.userData.mineTime = Singleton<SystemManager>.Instance.currentTime;
			Singleton<SystemManager>.Instance.requestSave();

			this.Information.gameObject.SetActive( true );

			var sb = AppString.build( TextManager.getText( TextManager.Category.Message, 70 ) )
				.Append( '\n' ).Append( TextManager.getText( TextManager.Category.Material, 34 ) ).Append( ' ' ).Append( rare );

			if ( epic > 0 ) {
				sb.Append( '\n' ).Append( TextManager.getText( TextManager.Category.Material, 35 ) ).Append( ' ' ).Append( epic );
			}

			if ( legend > 0 ) {
				sb.Append( '\n' ).Append( TextManager.getText( TextManager.Category.Material, 36 ) ).Append( ' ' ).Append( legend );
			}

			this.InformationText.text = sb.ToString();

			// Zeroing the count keeps the same haul from being granted twice.
			this.targetCount = 0;
		}

		public void onClose() {
			this.MBox.gameObject.SetActive( false );
			this.Information.gameObject.SetActive( false );

			Singleton<BaseManager>.Instance.resume();
		}

		#region IUnityAdsListener

		private void OnDestroy() {
			// Listener removal runs on both disable and destroy; the flag keeps it from running
			// twice.
			if ( this.isRegistered ) {
				Advertisement.RemoveListener( this );
				this.isRegistered = false;
			}
		}

		private void OnDisable() {
			if ( this.isRegistered ) {
				Advertisement.RemoveListener( this );
				this.isRegistered = false;
			}
		}

		public void OnUnityAdsReady( string placementId ) {
		}

		public void OnUnityAdsDidError( string message ) {
		}

		public void OnUnityAdsDidStart( string placementId ) {
		}

		public void OnUnityAdsDidFinish( string placementId, ShowResult showResult ) {
			// Only the rewarded-video placement matters here. A finished video doubles and grants
			// the haul, a skipped one closes without granting, and a failure shows the error box.
			if ( placementId != GamePlayAdvertisement.PlacementID_RewardedVideo ) {
				return;
			}

			if ( showResult == ShowResult.Finished ) {
				Singleton<SystemManager>.Instance.setExpUP();
				
				this.targetCount *= 2;
				this.apply();
			} else if ( showResult == ShowResult.Skipped ) {
				Singleton<SystemManager>.Instance.setExpUP();

				this.onClose();
			} else if ( showResult == ShowResult.Failed ) {
				this.onError();
			}
		}

		#endregion IUnityAdsListener
	}
}
