/*
 * Drives the result screen shown after a stage or arena run. Start wires the village, world-map
 * and retry buttons, each made clickable after a one-second timer and routed to SystemManager
 * scene moves, then fills in the title and play time. In arena mode it also pays the coin and
 * old-coin rewards and computes a score from kills, remaining time and difficulty. It then updates
 * the stored high score, builds the record text and hooks leaderboard registration up to a message
 * box. Every subscription is tied to this GameObject with AddTo, so it stops when the screen is
 * destroyed.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using UniRx.Triggers;
using UniRx;

namespace app.gui
{
    //--------------------------------------------------------------------------------
    // クリア後でリザルト
    //--------------------------------------------------------------------------------
    public class GUIResult : MonoBehaviour
    {
        [SerializeField]
        private  Button    VillageButton = default;
        [SerializeField]
        private  Button    WorldMapButton = default;

        [SerializeField]
        private  Button    ButtonRetry = default;
        [SerializeField]
        private  Button    ButtonRetryStageBoss = default;
        
        [SerializeField]
        private  Button    ButtonRegister = default;
        [SerializeField]
        private  Button    ButtonLeaderboard = default;
        
        [SerializeField]
        private  GUIMessageBox   MBLeaderboard = default;

        [SerializeField]
        private  Text      PlayTimeLabel = default;
        [SerializeField]
        private  Text      PlayTime = default;
        [SerializeField]
        private  Text      Title = default;
        [SerializeField]
        private  Text      Coin = default;
        [SerializeField]
        private  GameObject CoinLabel = default;
        [SerializeField]
        private  Text      OldCoin = default;
        [SerializeField]
        private  GameObject OldCoinLabel = default;

        [SerializeField]
        private  Text      TextHighScore = default;

        [SerializeField]
        private  Text      ArenaFloor = default;

        /// <summary>
        /// Set in the Inspector. It switches Start between the arena layout (rewards, score,
        /// leaderboard) and the normal stage layout with optional retry buttons.
        /// </summary>
        [SerializeField]
        private  bool      IsArenaMode = default;
//--------------------------------------------------------------------------------

        void Start()
        {
            // The button becomes clickable one second after the screen starts. The world-map
            // button gets the same delay, and so do retry buttons through setupRetryButton.
            Observable.Timer( System.TimeSpan.FromSeconds( 1.0f ) )
                .Subscribe( _ => { this.VillageButton.interactable = true; } )
                .AddTo( this.gameObject );

            // Village goes to the base with the world map closed; the world-map button below does
            // the same with it open.
            this.VillageButton.OnClickAsObservable()
                .Subscribe( _ => { exit(); } )
                .AddTo( this.gameObject );

            this.VillageButton.colors = Singleton<SystemManager>.Instance.Color.ButtonColors;
    

            Observable.Timer( System.TimeSpan.FromSeconds( 1.0f ) )
                .Subscribe( _ => { this.WorldMapButton.interactable = true; } )
                .AddTo( this.gameObject );

            this.WorldMapButton.OnClickAsObservable()
                .Subscribe( _ => { exitWorldMap(); } )
                .AddTo( this.gameObject );

            this.WorldMapButton.colors = Singleton<SystemManager>.Instance.Color.ButtonColors;


            // In arena mode the single retry button restarts the arena and the boss retry button
            // is hidden. A null retry button is skipped inside setupRetryButton.
            if( IsArenaMode )
            {
                setupRetryButton( ButtonRetry, () => { retryArena(); } );
                if( ButtonRetryStageBoss != null )
                {
                    ButtonRetryStageBoss.gameObject.SetActive( false );
                }
            }
            else
            {
                // Outside the arena, each retry button is shown only when SystemManager enables
                // that kind of retry, and it is wired only when shown.
                if( ButtonRetry != null )
                {
                    if( Singleton<SystemManager>.Instance.isStageRetryEnabled )
                    {
                        ButtonRetry.gameObject.SetActive( true );
                        setupRetryButton( ButtonRetry, () => { retryStage(); } );
                    }
                    else
                    {
                        ButtonRetry.gameObject.SetActive( false );
                    }
                }

                if( ButtonRetryStageBoss != null )
                {
                    if( Singleton<SystemManager>.Instance.isBossRetryEnabled )
                    {
                        ButtonRetryStageBoss.gameObject.SetActive( true );
                        setupRetryButton( ButtonRetryStageBoss, () => { retryBoss(); } );
                    }
                    else
                    {
                        ButtonRetryStageBoss.gameObject.SetActive( false );
                    }
                }
            }

            // Normal play time goes on the label first; in arena mode it is later replaced by the
            // remaining arena time.
            var totalSec = (float)Singleton<SystemManager>.Instance.playtime;
            this.PlayTime.text = History.getPlayTimeString( totalSec );

            // The title comes from the System2 text table, with one entry for a cleared run and
            // another for an uncleared one.
            if( app.manager.GameManager.Instance.isCleared )
            {
                Title.text = TextManager.getText( TextManager.Category.System2, 7 );
            }
            else
            {
                Title.text = TextManager.getText( TextManager.Category.System2, 12 );
            }

            if( IsArenaMode )
            {
                var difficulty = Singleton<SystemManager>.Instance.setting.difficulty;
                // The reward table is indexed by difficulty and the reached wave. Item1 is paid as
                // coins and Item2 as old coins, and a zero entry hides that reward row.
                var r = MasterTable.arenaReward[(int)difficulty, app.manager.GameManager.Instance.arenaWave];
    
                ArenaFloor.text = app.manager.GameManager.Instance.arenaWave.ToString() + "F";
                if( r.Item1 > 0 )
                {
                    CoinLabel.SetActive( true );
                    this.Coin.gameObject.SetActive( true );
                    // The coins are added before the text is built, so the bracketed total already
                    // includes them, e.g. +50(1250).
                    Singleton<SystemManager>.Instance.userData.addCoin( (uint)r.Item1 );
                    this.Coin.text =  "+" + r.Item1.ToString() + "(" + Singleton<SystemManager>.Instance.userData.coins + ")";
                }
                else
                {
                    CoinLabel.SetActive( false );
                    this.Coin.gameObject.SetActive( false );
                }
                if( r.Item2 > 0 )
                {
                    OldCoinLabel.SetActive( true );
                    OldCoin.gameObject.SetActive( true );
                    app.manager.GameManager.inventory.addMaterial( Inventory.Material.OldCoin, r.Item2 );
                    OldCoin.text =  "+" + r.Item2 + "(" + app.manager.GameManager.inventory.getMaterialNum( Inventory.Material.OldCoin ) + ")";
                }
                else
                {
                    OldCoinLabel.SetActive( false );
                    OldCoin.gameObject.SetActive( false );
                }
    
                // Every kind of kill counts, times 10: 5 normal + 2 special + 1 boss kills gives
                // 80.
                var kill  = ( app.manager.GameManager.inventory.killCount + app.manager.GameManager.inventory.sEnemykillCount + app.manager.GameManager.inventory.bosskillCount ) * 10;
                // Remaining time times 10, truncated to an int, so 12.34 s gives 123. It is zeroed
                // below when the run was not cleared, so a failed run scores kills only.
                var time  = (int)(app.manager.GameManager.Instance.arenaRestTime * 10);

                PlayTime.text = History.getPlayTimeString( (int)app.manager.GameManager.Instance.arenaRestTime );
                PlayTimeLabel.text = TextManager.getText( TextManager.Category.System2, 59 );

                var isCleared = app.manager.GameManager.Instance.isCleared;
                if( isCleared == false )
                {
                    time = 0;
                }


                // The final score is (kill + time) times the grade. The grade is 1 for Easy or any
                // unlisted difficulty, 3 for Normal and 12 for Hard, so cleared Normal with 80 and
                // 123 gives 609. A cleared run also sets the matching arena achievement.
                int score = kill + time;
                int grade = 1;

                switch( Singleton<SystemManager>.Instance.setting.difficulty )
                {
                case GameDef.Difficulty.Easy:
                    if( isCleared ) Singleton<SystemManager>.Instance.achievement.setAchievement( Achievement.Flag.ArenaEasy );
                    break;
                case GameDef.Difficulty.Normal:
                    if( isCleared ) Singleton<SystemManager>.Instance.achievement.setAchievement( Achievement.Flag.ArenaNormal );
                    grade = 3;
                    break;
                case GameDef.Difficulty.Hard:
                    if( isCleared ) Singleton<SystemManager>.Instance.achievement.setAchievement( Achievement.Flag.ArenaHard );
                    grade = 12;
                    break;
                }

                score *= grade;
                
                // The register and leaderboard buttons follow the sign-in state each frame, so
                // they enable as soon as isAuthed turns true.
                Singleton<SystemManager>.Instance.ObserveEveryValueChanged( s => s.isAuthed )
                    .Subscribe( (bool x) => {
                        this.ButtonRegister.interactable = x;
                        this.ButtonLeaderboard.interactable = x;
                    } )
                    .AddTo( this.gameObject );

                // The lambda captures the score computed here, so registering sends this run's
                // score, not the stored high score.
                this.ButtonRegister.OnClickAsObservable()
                    .Subscribe( _ => { this.onRegisterButtonClicked( score ); } )
                    .AddTo( this.gameObject );
                this.ButtonLeaderboard.OnClickAsObservable()
                    .Subscribe( _ => { 
                        Singleton<SystemManager>.Instance.showLeaderboard(); 
                    } )
                    .AddTo( this.gameObject );
                
                var msg = new StringBuilder( TextManager.getText( TextManager.Category.System2, 61 ) )    // 今回の記録
                    .Append( '\n' )
                    .Append( '◆' )
                    .Append( TextManager.getText( TextManager.Category.System2, 58 ) )    // 討伐数
                    .Append( "×10[+" + kill + "]" )
                    .Append( '\n' );

                // The survival-time line is left out when time is zero, which includes every
                // uncleared run.
                if( time != 0 )
                {
                    msg.Append( '◆' )
                        .Append( TextManager.getText( TextManager.Category.System2, 59 ) )    // 生存時間
                        .Append( "×10[+" + time + "]" )
                        .Append( '\n' );
                }

                msg
                    .Append( '◆' )
                    .Append( TextManager.getText( TextManager.Category.System2, 60 ) )    // 難易度補正
                    .Append( "[×" + grade + "]" )
                    .Append( '\n' )
                    .Append( '\n' );

                // Only a strictly higher score replaces the stored high score and gets the NEW!
                // mark; an equal score does not. The high-score line below reads the value after
                // this update.
                if( score > Singleton<SystemManager>.Instance.userData.arenaHighScore )
                {
                    Singleton<SystemManager>.Instance.userData.arenaHighScore = score;

                    msg
                        .Append( TextManager.getText( TextManager.Category.System2, 62 ) )    // スコア
                        .Append( '[' )
                        .Append( score )
                        .Append( "] NEW!" )
                        .Append( '\n' );
                }
                else
                {
                    msg
                        .Append( TextManager.getText( TextManager.Category.System2, 62 ) )    // スコア
                        .Append( '[' )
                        .Append( score )
                        .Append( ']' )
                        .Append( '\n' );
                }

                msg
                    .Append( TextManager.getText( TextManager.Category.System2, 64 ) )    // ハイスコア
                    .Append( '[' )
                    .Append( Singleton<SystemManager>.Instance.userData.arenaHighScore )
                    .Append( ']' );
                
                this.TextHighScore.text = msg.ToString();

                // Closes the registration message box. onRegisterFinished enables the OK button
                // once the request ends.
                this.MBLeaderboard.ButtonOK.OnClickAsObservable()
                    .Subscribe( _ => { this.MBLeaderboard.gameObject.SetActive( false ); } )
                    .AddTo( this.gameObject );
            }
        }

        /// <summary>
        /// Shared wiring for retry buttons: it ignores a null button, enables the button after one
        /// second, forwards clicks to the callback and applies the common button colors.
        /// </summary>
        private void setupRetryButton( Button button, Action callback )
        {
            if( button == null ) return;

            Observable.Timer( System.TimeSpan.FromSeconds( 1.0f ) )
            .Subscribe( _ => { button.interactable = true; } )
            .AddTo( this.gameObject );

            button.OnClickAsObservable()
                .Subscribe( _ => { callback?.Invoke(); } )
                .AddTo( this.gameObject );

            button.colors = Singleton<SystemManager>.Instance.Color.ButtonColors;            
        }

        /// <summary>
        /// Shows the message box with the in-progress text, then asks SystemManager to submit the
        /// score; the outcome arrives in onRegisterFinished.
        /// </summary>
        private void onRegisterButtonClicked( int score )
        {
            this.MBLeaderboard.text = TextManager.getText( TextManager.Category.Message, 152 );
            // "記録を登録中…"
            this.MBLeaderboard.gameObject.SetActive( true );
            Singleton<SystemManager>.Instance.registerArenaScore( score, this.onRegisterFinished );
        }
        
        /// <summary>
        /// Replaces the in-progress text with the success or failure text and enables OK so the
        /// player can close the box.
        /// </summary>
        private void onRegisterFinished( bool success )
        {
            if( success )
            {
                this.MBLeaderboard.text = TextManager.getText( TextManager.Category.Message, 153 );
                // "記録を登録しました！"
            }
            else
            {
                this.MBLeaderboard.text = TextManager.getText( TextManager.Category.Message, 154 );
                // "記録の登録に失敗しました…"
            }

            this.MBLeaderboard.enableOK();
        }
        
        //--------------------------------------------------------------------------------
        void exit()
        {
            // The flag is set before moveToBase is called; exitWorldMap differs only in setting it
            // to true.
            Singleton<SystemManager>.Instance.showWorldMap = false;
            Singleton<SystemManager>.Instance.moveToBase();
        }

        void exitWorldMap()
        {
            Singleton<SystemManager>.Instance.showWorldMap = true;
            Singleton<SystemManager>.Instance.moveToBase();
        }

        /// <summary>
        /// Each retry saves first with SaveOption.Normal and then calls the matching SystemManager
        /// retry.
        /// </summary>
        void retryArena()
        {
            Singleton<SystemManager>.Instance.requestSave( true, AppSaveData.SaveOption.Normal );
            Singleton<SystemManager>.Instance.retryArena();
        }
        
        void retryStage()
        {
            Singleton<SystemManager>.Instance.requestSave( true, AppSaveData.SaveOption.Normal );
            Singleton<SystemManager>.Instance.retryNormal();
        }

        void retryBoss()
        {
            Singleton<SystemManager>.Instance.requestSave( true, AppSaveData.SaveOption.Normal );
            Singleton<SystemManager>.Instance.retryBossBattle();
        }
        //--------------------------------------------------------------------------------

        void Update()
        {
            // Cancel input leaves like the village button, and it works even during the one-second
            // delay before the buttons become clickable.
            if ( AppInput.Instance.isCancel ) 
            {
                exit();
            }
        }
    }
}
