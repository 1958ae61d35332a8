/*
 * Builds the Attack state after the base Awake: it plays a sound and the attack animation, fires
 * two bullets offset one block to each side, then returns to Wait with the attack timer cleared.
 */
using app.bullet;
using app.character.action;
using app.enemy.action;
using app.gamemodel;
using app.gamemodel.action;
using app.manager;
using UnityEngine;
using static app.Character;
using Attack = app.Character.CharacterTempStatus;

namespace app
{
	public class EnemyGhostIce : EnemyGhost
	{
		protected override void Awake()
		{
			base.Awake();

			createState((int)Enemy.State.Attack)
			.add(new RequestCommonSE(1, 4))
			.add(new PlayAnimation3(MultiAnimationHashes.Attack))
			.add(new CreateBulletOffsetX(0, Extentions.block(1f)))
			.add(new CreateBulletOffsetX(0, -Extentions.block(1f)))
			.add(new SetWeight(400.0f))
			.add(new AddTempStatus(Attack.Attack))
			.addThinkFinishedEvent(() =>
			{
				setState(Enemy.State.Wait);
				attackTimer = 0;
			})
			;
		}
	}
}
