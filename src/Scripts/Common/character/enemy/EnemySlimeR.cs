/*
 * A variant of EnemySlime that builds its Attack state again after base.Awake: it lunges straight
 * ahead with an always-on collision request, then returns to Wait and clears attackTimer.
 */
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

namespace app
{
	public class EnemySlimeR : EnemySlime
	{
		protected override void Awake()
		{
			base.Awake();

			createState((int)State.Attack).
				add( new PlayAnimation( AnimationHashes.Attack ) ). 
				add( new MoveStraight( PetChaseRange.block(), 10.0f ) ). 
				add( new RequestCollision( 1 ) { always = true } ). 
				add( new AddTempStatus( CharacterTempStatus.Attack) ). 
				addThinkFinishedEvent(()=>
				{
					setState(State.Wait);
					attackTimer = 0;
				});
		}
	}
}
