/*
 * Defines the squid boss, which has two tentacles (TentacleL and TentacleR) and a set of bullet
 * patterns. Awake builds every state action chain and the weighted think table, so it must finish
 * before Update runs. start enters Appear, and Appear ends in Wait. updateWait counts up
 * thinkTimer and runs the think table once 60 units of deltaTime have passed; the chosen attack
 * state then returns through gotoWait, which resets that count. onDie fades the body and both
 * tentacles, sets the tentacles to Die, and starts a repeating sound that lasts as long as the
 * GameObject exists.
 */
using System;
using app.bullet;
using app.gamemodel.action;
using app.manager;
using app.squid.action;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Achievement = app.Achievement;
using Sequence = app.gamemodel.action.Sequence;

namespace app
{
	public class EnemySquid : Enemy
	{
		/// <summary>
		/// setupThink refers to these values by their int cast, so the ints that the think table
		/// picks are these same members.
		/// </summary>
		public enum ESState
		{
			Wait,
			Damage,
			DamageEnd,
			Appear,
			AttackL,
			AttackR,
			AttackLR,
			AttackComboLStart,
			AttackComboRStart,
			AttackBubbleEasy,
			AttackBubbleNormal,
			AttackTornade,
			StingerEasy,
			StingerL3,
			StingerR3,
			StingerLR,

			Die,
		}

		[SerializeField] private BulletBubble Bubble;

		[SerializeField] private UnityEngine.Vector3[] BubblePositions;

		[SerializeField] private BulletStinger Stinger;

		/// <summary>
		/// The stinger states pass indices 0 to 5 into both StingerPositions and StingerDirections,
		/// so both arrays need at least six matching entries.
		/// </summary>
		[SerializeField] private UnityEngine.Vector3[] StingerPositions;

		[SerializeField] private UnityEngine.Vector3[] TornadePositions;

		[SerializeField] private float[] StingerDirections;

		[SerializeField] private BulletTornade Tornade;
		
		public EnemyTentacle TentacleL;

		public EnemyTentacle TentacleR;

		private float createTimer { get; set; }

		private ObjectPool bubblePool { get; set; }


		private ObjectPool stingerPool { get; set; }

		private ObjectPool tornadePool { get; set; }

		private int stingerIndex { get; set; }

		private static int SQWait = Animator.StringToHash("SQWait");
		private static int BlinkStart = Animator.StringToHash("BlinkStart");
		private static int BlinkEnd = Animator.StringToHash("BlinkEnd");
		private static int Close = Animator.StringToHash("Close");

		protected override void Awake()
		{
			base.Awake();

			// The boss level is copied into both tentacles here, so the body and its tentacles
			// share one difficulty value.
			level = Singleton<SystemManager>.Instance.bossLevel;
			TentacleL.level = level;
			TentacleR.level = level;
			autoDieDisabled = true;
			isNoTerrainHit = true;

			// Each pool is built from its serialized prefab, and every bullet it hands out is
			// requested under GameManager.temp.
			bubblePool = new ObjectPool(Bubble, app.manager.GameManager.temp);
			stingerPool = new ObjectPool(Stinger, app.manager.GameManager.temp);
			tornadePool = new ObjectPool(Tornade, app.manager.GameManager.temp);

			// The state list must exist before any createState call below.
			this.createStateList<ESState>();

			// The entry movement eases toward targetPos over 180, then both tentacles are told to
			// appear, followed by the blink-end animation and a 120 timer.
			var appear = new Sequence()
				.add(new LerpPosition(180) {useEasing = true, easing = EasingLerps.EasingInOutType.One}, false)
				.add(() => { TentacleL.setState(EnemyTentacle.ETState.Appear); }, false, false)
				.add(() => { TentacleR.setState(EnemyTentacle.ETState.Appear); })
				.add(new PlayAnimation(BlinkEnd))
				.add(new Timer(120), true);

			// targetPos is set in a setup event, so the lerp in the appear sequence has its goal
			// of (0, 52.4, 0) before it runs.
			createState(ESState.Appear)
				.add(new PlayAnimation(Close))
				.addSetupEvent(() => { targetPos = new Vector3(0f, 52.4f, 0f); })
				.add(appear)
				.add(new app.character.action.AddTempStatus(Character.CharacterTempStatus.NoDamage, false)) // 触手が全部出てくるまで無敵
				.addThinkFinishedEvent(() => { setState(ESState.Wait); });

			// Wait loops its idle animation without finishing on its own; only updateWait can
			// leave it, by way of the think table.
			createState(ESState.Wait)
				.add(new PlayAnimation(EnemySquid.SQWait) {noAutoFinish = true})
				.addThinkEvent(updateWait);

			// A hit plays BlinkStart for 120, then DamageEnd plays BlinkEnd, and only after that
			// does the boss return to Wait through gotoWait.
			createState(ESState.Damage)
				.add(new PlayAnimation(BlinkStart))
				.add(new Timer(120))
				.addThinkFinishedEvent(() => { setState(ESState.DamageEnd); });

			createState(ESState.DamageEnd)
				.add(new PlayAnimation(BlinkEnd))
				.addThinkFinishedEvent(gotoWait);

			createState(ESState.AttackL)
				.add(new AttackTentacle(true))
				.add(new Timer(60))
				.addThinkFinishedEvent(gotoWait);

			createState(ESState.AttackR)
				.add(new AttackTentacle(false))
				.add(new Timer(60))
				.addThinkFinishedEvent(gotoWait);

			createState(ESState.AttackLR)
				.add(new AttackTentacle(true))
				.add(new AttackTentacle(false))
				.add(new Timer(60))
				.addThinkFinishedEvent(gotoWait);

			// Alternates tentacle attacks true, false, true, false, with 75 between them; comboEnd
			// below is the same pattern starting from false.
			var comboStart = new Sequence()
				.add(new AttackTentacle(true), false)
				.add(new Timer(75), false)
				.add(new AttackTentacle(false), false)
				.add(new Timer(75), false)
				.add(new AttackTentacle(true), false)
				.add(new Timer(75), false)
				.add(new AttackTentacle(false), false);

			createState(ESState.AttackComboLStart)
				.add(comboStart)
				.addThinkFinishedEvent(gotoWait);

			var comboEnd = new Sequence()
				.add(new AttackTentacle(false), false)
				.add(new Timer(75), false)
				.add(new AttackTentacle(true), false)
				.add(new Timer(75), false)
				.add(new AttackTentacle(false), false)
				.add(new Timer(75), false)
				.add(new AttackTentacle(true), false);


			createState(ESState.AttackComboRStart)
				.add(comboEnd)
				.addThinkFinishedEvent(gotoWait);

			// The easy and normal bubble states differ only in the arguments passed to Bubble: (5,
			// 60) for easy and (7, 45) for normal.
			createState(ESState.AttackBubbleEasy)
				.add(new Bubble(5, 60))
				.addThinkFinishedEvent(gotoWait);

			createState(ESState.AttackBubbleNormal)
				.add(new Bubble(7, 45))
				.addThinkFinishedEvent(gotoWait);

			// Uses stinger slots 1 and 4, one from each half of the six-entry arrays.
			createState(ESState.StingerEasy)
				.add(new Stinger(1))
				.add(new Stinger(4))
				.add(new Timer(60))
				.addThinkFinishedEvent(gotoWait);

			// The tornado is spawned once in the setup event, and the state then only waits 60.
			createState(ESState.AttackTornade)
				.addSetupEvent(createTornade)
				.add(new Timer(60))
				.addThinkFinishedEvent(gotoWait);

			// Fires slots 0, 1 and 2 with 10 between them; stinger3R mirrors this with 5, 4 and 3.
			var stinger3L = new Sequence()
				.add(new Stinger(0), false)
				.add(new Timer(10), false)
				.add(new Stinger(1), false)
				.add(new Timer(10), false)
				.add(new Stinger(2), false);

			createState(ESState.StingerL3)
				.add(stinger3L)
				.add(new Timer(60))
				.addThinkFinishedEvent(gotoWait);

			var stinger3R = new Sequence()
				.add(new Stinger(5), false)
				.add(new Timer(10), false)
				.add(new Stinger(4), false)
				.add(new Timer(10), false)
				.add(new Stinger(3), false);

			createState(ESState.StingerR3)
				.add(stinger3R)
				.add(new Timer(60))
				.addThinkFinishedEvent(gotoWait);

			// Fires the mirrored slots in pairs, (0, 5), (1, 4) and (2, 3), so both sides close in
			// together.
			var stinger6 = new Sequence()
				.add(new Stinger(0), false)
				.add(new Stinger(5), false)
				.add(new Timer(10), false)
				.add(new Stinger(1), false)
				.add(new Stinger(4), false)
				.add(new Timer(10), false)
				.add(new Stinger(2), false)
				.add(new Stinger(3), false);

			createState(ESState.StingerLR)
				.add(stinger6)
				.add(new Timer(60))
				.addThinkFinishedEvent(gotoWait);
			
			// The Die state ends in finishBossDie after a 180 timer.
			createState(ESState.Die)
				.add(new PlayAnimation(BlinkStart))
				.add(new Timer(180))
				.addThinkFinishedEvent(finishBossDie);

			// This must run last in Awake, because Update reads thinkTable on every frame.
			setupThink();
		}

		protected override void start()
		{
			base.start();

			setState(ESState.Appear);
		}

		/// <summary>
		/// Resetting thinkTimer makes each return to Wait hold for a full 60 before the next think.
		/// </summary>
		void gotoWait()
		{
			setState(ESState.Wait);
			thinkTimer = 0f;
		}

		public void setTentacleAttack(bool isLeft)
		{
			if (isLeft)
			{
				TentacleL.setState(EnemyTentacle.ETState.AttackAim);
			}
			else
			{
				TentacleR.setState(EnemyTentacle.ETState.AttackAim);
			}
		}

		public void createBubble()
		{
			var bubble = bubblePool.request<BulletBubble>(app.manager.GameManager.temp);
			// The spawn point is picked at random from BubblePositions, and scale starts at zero.
			bubble.position = BubblePositions[AppRandom.range(AppRandom.freeRandom, 0, BubblePositions.Length)];
			bubble.transform.localScale = Vector3.zero;
			bubble.level = level;
		}


		/// <summary>
		/// For example, if the converted angle is 0, direction is (1, 0, 0) and the bullet starts
		/// block(5) to the negative-x side of its slot, with targetPos set to the slot itself.
		/// </summary>
		public void createStinger(int index)
		{
			var pos = StingerPositions[index];
			var rad = StingerDirections[index].rad();
			var bullet = stingerPool.request<BulletStinger>(app.manager.GameManager.temp);
			// Taking the cos and sin of the same value gives a unit vector in the XY plane, so
			// block(5) is the exact distance from the start point back to the slot.
			var direction = new Vector3(rad.cos(), rad.sin(), 0);
			bullet.moveDirection = rad;
			bullet.targetPos = pos;
			bullet.position = pos - direction * Extentions.block(5);
			bullet.level = level;
		}

		private void createTornade()
		{
			var bullet = tornadePool.request<BulletTornade>(app.manager.GameManager.temp);
			bullet.position = TornadePositions[AppRandom.range(AppRandom.freeRandom, 0, TornadePositions.Length)];
			bullet.level = level;
		}


		private float thinkTimer { get; set; }

		/// <summary>
		/// thinkTimer is not reset here. Once it passes 60, execute runs on every Wait update until
		/// a chosen state leads back through gotoWait.
		/// </summary>
		private void updateWait()
		{
			thinkTimer += deltaTime;

			if (thinkTimer >= 60)
			{
				thinkTable.execute();
			}
		}

		private app.think.Manager thinkTable { get; set; }

		private void setupThink()
		{
			thinkTable = new app.think.Manager(this);

			// These State objects are shared between the pickers: both stinger-3 states appear in
			// random1 and random2, and bubble2T2 and tornade appear in random2 and random3.
			var l1T2 = new app.think.State((int) ESState.AttackL).once(0);
			var r1T2 = new app.think.State((int) ESState.AttackR).once(0);
			var lr1T2 = new app.think.State((int) ESState.AttackLR).once(0);
			var bubble1T2 = new app.think.State((int) ESState.AttackBubbleEasy).once(1);
			var bubble2T2 = new app.think.State((int) ESState.AttackBubbleNormal).once(1);
			var stinger1T2 = new app.think.State((int) ESState.StingerEasy).once(2);
			var steingerL3T2 = new app.think.State((int) ESState.StingerL3).once(2);
			var stingerR3T2 = new app.think.State((int) ESState.StingerR3).once(2);
			var stingerLRT2 = new app.think.State((int) ESState.StingerLR).once(2);
			var tornade = new app.think.State((int) ESState.AttackTornade).timer(3, 7 * 60);
			var comboStartT3 = new app.think.State((int) ESState.AttackComboLStart).timer(0, 7 * 60);
			var comboEndT3 = new app.think.State((int) ESState.AttackComboRStart).timer(0, 7 * 60);

			// Each of the three pickers is tagged with level 0, 1 or 2, and every entry in it
			// carries the same weight of 50.
			var random1 = new app.think.Random().level<app.think.Random>(0)
				.add(l1T2, 50)
				.add(r1T2, 50)
				.add(bubble1T2, 50)
				.add(steingerL3T2, 50)
				.add(stingerR3T2, 50);

			var random2 = new app.think.Random().level<app.think.Random>(1)
				.add(lr1T2, 50)
				.add(bubble2T2, 50)
				.add(tornade, 50)
				.add(steingerL3T2, 50)
				.add(stingerR3T2, 50);

			var random3 = new app.think.Random().level<app.think.Random>(2)
				.add(comboEndT3, 50)
				.add(comboStartT3, 50)
				.add(bubble2T2, 50)
				.add(tornade, 50)
				.add(stingerLRT2, 50);

			// Only random1 is added to the table; random2 and random3 are reached through this
			// next chain.
			random1.next(random2).next(random3);

			thinkTable.add(random1);
		}

		protected override void Update()
		{
			base.Update();

			// The level is refreshed before each update, so a change from getThinkLevel applies on
			// that same frame.
			thinkTable.level = getThinkLevel();
			thinkTable.update(deltaTime);
		}

		/// <summary>
		/// base.onDie runs first, then the Die state and effect 0 are started before the fades
		/// begin.
		/// </summary>
		protected override void onDie(GameModel owner)
		{
			base.onDie(owner);
			setState(ESState.Die);
			requestEffect(0);

			// Each sprite flashes to orange over 60 and then fades to clear over 120; s only holds
			// the latest sequence and is never used.
			var s = DOTween.Sequence()
				.Append(LinkedSprites[0].DOColor(ColorResource.orange, 60))
				.Append(LinkedSprites[0].DOColor(Color.clear, 120));
			s = DOTween.Sequence()
				.Append(cachedSprite.DOColor(ColorResource.orange, 60))
				.Append(cachedSprite.DOColor(Color.clear, 120));


			// The tentacle lighting skips the orange flash and fades straight to clear over the
			// same 120.
			TentacleR.Lighting.DOColor(Color.clear, 120);
			TentacleL.Lighting.DOColor(Color.clear, 120);

			s = DOTween.Sequence()
				.Append(TentacleL.cachedSprite.DOColor(ColorResource.orange, 60))
				.Append(TentacleL.cachedSprite.DOColor(Color.clear, 120));

			foreach (var part in TentacleL.ChildParts)
			{
				var sprite = part.GetComponent<SpriteRenderer>();
				s = DOTween.Sequence()
					.Append(sprite.DOColor(ColorResource.orange, 60))
					.Append(sprite.DOColor(Color.clear, 120));
			}

			s = DOTween.Sequence()
				.Append(TentacleR.cachedSprite.DOColor(ColorResource.orange, 60))
				.Append(TentacleR.cachedSprite.DOColor(Color.clear, 120));

			foreach (var part in TentacleR.ChildParts)
			{
				var sprite = part.GetComponent<SpriteRenderer>();
				s = DOTween.Sequence()
					.Append(sprite.DOColor(ColorResource.orange, 60))
					.Append(sprite.DOColor(Color.clear, 120));
			}

			TentacleL.setState(EnemyTentacle.ETState.Die);
			TentacleR.setState(EnemyTentacle.ETState.Die);

			// The null-conditional means a missing BgmManager skips the music stop, while the
			// achievement is still set.
			Singleton<BgmManager>.Instance?.stopBGM();
			Singleton<SystemManager>.Instance.achievement.setAchievement(Achievement.Flag.SeaBoss);


			// The sound repeats every 300 ms, and AddTo(gameObject) ends the subscription when
			// this GameObject is destroyed.
			Observable.Interval(TimeSpan.FromMilliseconds(300))
				.Subscribe(_ =>
				{
					Singleton<SEManager>.Instance.RequestSE(3, 10);
				}).AddTo(gameObject);
		}
	}
}
