/*
 * A variant of EnemyWizard that rebuilds AttackA after base.Awake so it fires two bullets from
 * cog, with a 60-step wait between them, before moving on to AttackEnd.
 */
using System;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using static EasingLerps;
using app.bullet;
using app.character.action;
using app.gamemodel.action;
using app.manager;
using app;
using static Extentions;
using UnityEngine.Serialization;
using Sequence = app.gamemodel.action.Sequence;

namespace app
{
	public class EnemyWizardR : EnemyWizard
	{
		protected override void Awake()
		{
			base.Awake();

			var seqAttack = new Sequence().
				add( createBullet ).
				wait( 60 ).//1秒
				add( createBullet )
				;
			createState((int)EWState.AttackA).
				addSetupEvent(setupTargetDirection).
				add(new PlayAnimation3(MultiAnimationHashes.Attack)).
				add(seqAttack).
				addThinkFinishedEvent(()=>setState(EWState.AttackEnd));
		}

		void createBullet()
		{
			var angle = moveDirection;
			// Each shot starts from the current moveDirection and turns toward the player, limited
			// to 90 degrees in radians.
			requestBullet( BulletData.Index.EnemyWizard, cog, angle.angleTowards( getPlayerDirection(), 90.0f.deg2rad() ) );
		}
		
	}
}
