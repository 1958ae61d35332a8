/*
 * A variant of EnemyIceMini that rebuilds AttackWait, Attack and Attack2 after the base Awake. The
 * attack faces its target and repeats a sound every 16 counts. After a 10-count wait it slides 3
 * blocks over 60 counts at linear speed, with collision 1 held throughout. Attack2 then plays the
 * end animation and returns to Wait with the attack timer cleared.
 */
using UnityEngine;
using app.character.action;
using app.enemy.action;
using app.gamemodel.action;
using app.gamemodel;
using app.manager;
using app.think;
using static app.Character;
using Easing = EasingLerps.EasingInOutType;
using Attack = app.Character.CharacterTempStatus;

namespace app
{
	public class EnemyIceMiniR : EnemyIceMini
	{
		protected override void Awake()
		{
			base.Awake();

			createState((int)EIState.AttackWait)//*★攻撃前
			.add(new PlayAnimation(AnimationHashes.AttackStart))
			.add(new Timer(24))
			.add(new SetWeight(400.0f))
			.add(new AddTempStatus(Attack.AttackStart | Attack.NoKnockBack))
			.addThinkFinishedEvent(() =>
			{
				this.setState(EIState.Attack);
			})
			;

			var Attack3Timer = new Sequence()
			.wait(10, false)
			.add(new MoveStraight(Extentions.block(3.0f), 60) { easing = Easing.Linear, useEasing = true }, false);

			var s1 = createState((int)EIState.Attack)
			.add(setupTargetDirection)
			.add(new RequestCommonSE(3, 2) { loopTimer = 16.0f, always = true })
			.add(new PlayAnimation(AnimationHashes.Attack))
			.add(Attack3Timer);
			s1
			.add(new RequestCollision(1) { always = true })
			.add(new SetWeight(400.0f))
			.add(new AddTempStatus(Attack.Attack | Attack.NoKnockBack))
			.addThinkFinishedEvent(() =>
			{
				this.setState(EIState.Attack2);
			})
			;
			createState((int)EIState.Attack2)//★攻撃
			.add(new PlayAnimation(AnimationHashes.AttackEnd))
			.addThinkFinishedEvent(() =>
			{
				this.setState(EIState.Wait);
				attackTimer = 0;
			})
			;
		}
		/// <summary>
		/// The wall check runs every frame, so the inherited Wait logic and the Chase condition see
		/// an up-to-date isWall.
		/// </summary>
		protected override void Update()
		{
			base.Update();
			updateWall();
		}
	}
}
