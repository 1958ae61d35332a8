/*
 * Runs a stationary enemy that waits until the player is found, then counts attackTimer up to
 * param.AttackTiming. It then plays AttackStart for 48, fires six straight bullets spaced evenly
 * around its centre, and returns to Wait with the timer reset. Bullets come from a pool built in
 * Awake and disposed in OnDestroy.
 */
using UnityEngine;
using app.gamemodel.action;
using app.character.action;
using app.manager;
using app.bullet;

namespace app
{
	public class EnemyIso : Enemy
	{
		private const int DIV_BULLET = 6;

		protected override void Awake()
		{
			base.Awake();

			createStateList<State>(-1);

			//---------------------------------------------------------
			// 待機
			//---------------------------------------------------------
			createState((int)State.Wait)
				.add(new PlayAnimation(AnimationHashes.Wait){ noAutoFinish = true })
				.addThinkEvent(updateWait)
				;
			//---------------------------------------------------------
			// ダメージ
			//---------------------------------------------------------
			createState((int)State.Damage)
				.add(new PlayAnimation(AnimationHashes.Damage))
				.add(new Timer(60f))
				.addThinkFinishedEvent(gotoWait)
				;

			//---------------------------------------------------------
			// 攻撃：遠距離攻撃
			//---------------------------------------------------------
			createState((int)State.AttackStart)
				.add(new PlayAnimation(AnimationHashes.AttackStart))
				.add(new Timer(48f))
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => setState(State.Attack))
				;

			createState((int)State.Attack)
				.addSetupEvent(() => moveDirection = -0.5f * Mathf.PI)
				.add(new PlayAnimation(AnimationHashes.Attack))
				.add(createBullet)
				.add(new RequestCommonSE(SESheetType.GameCommon, 8))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.addThinkFinishedEvent(() => setState(State.AttackEnd))
				;

			createState((int)State.AttackEnd)
				.add(new PlayAnimation(AnimationHashes.AttackEnd))
				.addThinkFinishedEvent(gotoWait)
				;

			// Without a GameManager instance the pool stays null, which OnDestroy checks.
			if (Singleton<GameManager>.Instance != null)
			{
				this.straightPool = new ObjectPool(Bullets[0], GameManager.temp);
			}

			// Random start between 0 and 180, so instances created together reach their first
			// attack at different times.
			attackTimer = AppRandom.range(AppRandom.freeRandom, 0f, 180f);
		}

		private ObjectPool straightPool {get;set;}
		public void createBullet()
		{
			int num = DIV_BULLET;
			// r = 2π / 6 = π/3, so bullets leave at 0°, 60° … 300°.
			var r = 2 * Mathf.PI / num;
			for (int i = 0; i < num; ++i)
			{
				var go = straightPool.request<BulletStraight>(GameManager.temp);
				go.rotationZ = go.moveDirection = r * i;
				go.transform.position = cog;
				go.level = level;
			}
		}

		protected override void OnDestroy()
		{
			if (straightPool != null)
			{
				straightPool.disposeAll(false);
			}
			base.OnDestroy();
		}

		private void gotoWait()
		{
			setState(State.Wait);
			// Resetting here makes every attack cycle wait the full AttackTiming again.
			attackTimer = 0;
		}

		private void updateWait()
		{
			if (!isFind)
			{
				return;
			}

			attackTimer += deltaTime;
			if (attackTimer >= param.AttackTiming)
			{
				setState( State.AttackStart);
			}
		}
	}

}
