/*
 * Controls one hand of the forest boss as a chain of states built in Awake. Wait does nothing on
 * its own, so only setChase or setPress start an attack. Chase hovers DefaultHeight above the
 * player, Stomp drops by the same height with collision, effect, shake and sound, and Return eases
 * back to the start position before Wait. Press moves to one side at a height set by pattern,
 * turns, winds up and sweeps across. Incoming damage is halved, and most states add NoDamage.
 */
using UnityEngine;
using app.gamemodel.action;
using app.enemy.action;
using app.character.action;
using app.forestboss.action;
using app.manager;

namespace app
{
	/// <summary>
	/// 森ボスの手
	/// </summary>
	public class ForestBossHand : Enemy
	{
		#region 変数
		// [デバッグ用] StateのHash値
		static int[] stateHashes;     // 文字列のハッシュ値

		public enum FBState
		{
			Wait,
			Damage,
			Chase,
			Stomp,
			Return,
			PressSetup,
			PressWait,
			Press,
		}
		/// <summary>
		/// This is the hover height above the player in Chase and the drop distance in Stomp.
		/// </summary>
		public const float DefaultHeight = 128;
		#endregion
		#region インスペクタ 変数
		[SerializeField] bool IsLeftHand;
		#endregion
		#region プロパティ
		/// <summary>
		/// Captured in Start and used as the Return target.
		/// </summary>
		Vector3 initPosition { get; set; }
        // 攻撃パターン
		public bool pattern { get; set; }
		#endregion
		#region メソッド
		protected override void Awake()
		{
			base.Awake();

			level = Singleton<SystemManager>.Instance.bossLevel;
			isNoTerrainHit = true;

			// StateのHash値を取得する
			createStateHash<FBState>(ref stateHashes);

			// 待機
			var st = createState((int)FBState.Wait);
			st.add(new PlayAnimation(AnimationHashes.Wait));
			st.add(new ShadowControl());
			st.add(new AddTempStatus(Character.CharacterTempStatus.NoDamage, false));
			st.addThinkEvent(thinkWait);

			// 被ダメ
			st = createState((int)FBState.Damage);
			st.add(new ShadowControl());
			st.add(new AddTempStatus(Character.CharacterTempStatus.NoDamage, false));
			// Damage adds no timed action of its own, and when it finishes it goes straight to
			// Chase.
			st.addThinkFinishedEvent(() => { setState(FBState.Chase); });

            // プレイヤー追尾
            st = createState((int)FBState.Chase);
            st.add(new ShadowControl());
            // The target is taken once on entry, so the hand moves to where the player was then,
            // not where they are after.
            st.addSetupEvent(() => { targetPos = GameManager.player.position + new Vector3(0, DefaultHeight, 0); });
            st.add(new FixedMove() { duration = 30 });
            st.add(new AddTempStatus(Character.CharacterTempStatus.NoDamage, false));
            st.addThinkFinishedEvent(() => { setState(FBState.Stomp); });

            // 追突攻撃
            var seq = new Sequence();
            seq.add(new Timer(30), true);
            seq.add(new AddTempStatus(Character.CharacterTempStatus.NoDamage, false), true);
            seq.add(new PlayAnimation(AnimationHashes.Attack), false);
            seq.add(new Timer(20), false);
            seq.add(new AddTempStatus(Character.CharacterTempStatus.NoDamage, false), true);
            seq.add(new RequestSE(0, 0), true);
            // This bundle makes up the impact: collision 1, effect, camera shake, sound, object 0,
            // then a 30 timer. It is added to the sequence after the drop move.
            var act1 = new ActionHolder();
            act1.add(new RequestCollision(1));
            act1.add(new RequestEffect(0, false) { autoStop = true });
            act1.add(new RequestCameraShake(2.5f, 0.2f));
            act1.add(new RequestSE(0, 1));
            act1.add(new ActivateObject(0, default(Vector3)));
            act1.add(new Timer(30));
            var act2 = new ActionHolder();
            act2.add(new FixedMove() { duration = 10 });
            var act3 = act2.add(new ShadowControl() { duration = 10 });
            seq.add(act3, false);
            seq.add(act1, false);
            st = createState((int)FBState.Stomp);
            // This is taken from the position at entry, which is over the player after Chase, so
            // the hand drops onto that spot.
            st.addSetupEvent(() => { targetPos = position + new Vector3(0, -DefaultHeight, 0); });
            st.add(seq);
            st.addThinkFinishedEvent(() => { setState(FBState.Return); });

            // 帰還
            st = createState((int)FBState.Return);
            st.addSetupEvent(() => { targetPos = initPosition; });
            st.add(new AddTempStatus(Character.CharacterTempStatus.NoDamage, false));
            st.add(new PlayAnimation(AnimationHashes.Wait));
            st.add(new ShadowControl() { duration = 60, reverse = true });
            st = st.add(new FixedMove() { duration = 60, easing = EasingLerps.EasingInOutType.Cubic });
            st.add(new ChangeRotationZ() { degZ = 0, duration = 30 });
            st.addThinkFinishedEvent(() => { setState(FBState.Wait); });

            // 押さえの準備
            float endDeg = IsLeftHand ? -90 : 90;
            seq = new Sequence();
            seq.add(new FixedMove() { duration = 30 }, false);
            seq.add(new Timer(60), false);
            st = createState((int)FBState.PressSetup);
            st.addSetupEvent(pressSetup);
            st.add(seq);
            st.add(new ShadowControl() { duration = 30, offsetY = -1f.block() });
            st = st.add(new ChangeRotationZ() { degZ = endDeg, duration = 10 });
            st.addThinkFinishedEvent(() => { setState(FBState.PressWait); });

            // 押さえの予備動作
            seq = new Sequence();
            seq.add(new PlayAnimation(AnimationHashes.Attack), false);
            seq.add(new Timer(20), false);
            st = createState((int)FBState.PressWait);
            st.add(seq);
            st.add(new ShadowControl() { reverse = true, offsetY = -1f.block() });
            st.addThinkFinishedEvent(() => { setState(FBState.Press); });

            // 押さえ
            st = createState((int)FBState.Press);
            st.addSetupEvent(press);
            st.add(new FixedMove() { duration = 10 });
            st = st.add(new ShadowControl() { reverse = true, offsetY = -1f.block() });
            st = st.add(new RequestCameraShake(2.5f, 0.2f));
            st = st.add(new RequestSE(0, 0));
            st = st.add(new RequestEffect(0, false) { autoStop = true });
            st.add(new RequestCollision(1) { always = true });
            st.addThinkFinishedEvent(() => { setState(FBState.Return); });

            // 待機から開始
            setState(FBState.Wait);

			// Sets cogOffset to 0 once Awake has built the states.
			cogOffset = 0;
		}

        public void pressSetup()
        {
            // Pattern true puts the hand at -6 blocks high, otherwise -4. Left starts at +5 blocks
            // x and press moves it to -5, mirrored for the right; these values are set as
            // targetPos directly, not added to position.
            float offY = pattern ? -6f.block() : -4f.block();
            targetPos = IsLeftHand ? new Vector3(5f.block(), offY) : new Vector3(-5f.block(), offY);
        }
        public void press()
        {
            float offY = pattern ? -6f.block() : -4f.block();
            targetPos = IsLeftHand ? new Vector3(-5f.block(), offY) : new Vector3(5f.block(), offY);
        }

		protected override void Start()
		{
			base.Start();
			initPosition = position;

            requestShadow();
            // The shadow base is 3 blocks, scaled to 0.5 and drawn at priority -1.
            shadow.setBaseSize(3f.block());
            shadow.setSize(0.5f);
            shadow.setDrawPriority(-1);
        }

		protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
		{
			// Halves the damage and passes it to setDamageEffect, without calling the base
			// handler.
			data.damage *= 0.5f;
            setDamageEffect(data);
        }

        /// <summary>
        /// Public entry points, because thinkWait never changes state.
        /// </summary>
        public void setChase()
        {
            setState(FBState.Chase);
        }
        public void setPress()
        {
            setState(FBState.PressSetup);
        }

		protected override void Update()
		{
			base.Update();
			// NoBadStatus is added again every frame.
			addTempStatus(Character.CharacterTempStatus.NoBadStatus);
		}

		void thinkWait()
		{
		}
		#endregion
	}
}
