/*
 * Runs a floating enemy that chases the player and attacks with a short straight dash. While the
 * Attack temp status holds, an electric ring around it grows, and the ring's scale doubles as
 * attackRange. Outside an attack the ring fades and attackRange is 0. Non-pets wait, chase when
 * the player is farther than ChaseRange + 0.5 blocks, and after AttackTiming aim at the player for
 * 24 before dashing. Pets rebuild Run with PetChaseRange in Start and run toward a safe position
 * when checkPetRun allows.
 */
using UnityEngine;

using app.gamemodel.action;
using app.character.action;
using app.manager;
using app.enemy.action;
using Chase = app.enemy.action.Chase;

namespace app
{
	public class EnemyJerryFish : Enemy
	{
		[SerializeField] SpriteRenderer Ring;

		/// <summary>
		/// Yellow faded toward this gives the ring's fade-out colour.
		/// </summary>
		private Color transparent  = new Color(1, 1, 1, 0f);
        
		private float ringTimer     {get;set;}
		private float colorTimer    {get;set;}
        
		private const float AttackWaitTime = 24f;
		private const float RingTime = 20f;
		/// <summary>
		/// Kept between frames; it is not reset while the ring fades, so the next attack resumes
		/// from the last scale.
		/// </summary>
		private Vector3 ringScale;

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
				.add(new Timer(120f))
				.add( new ApplyKnockBack() )
				.addThinkFinishedEvent(()=>setState(State.Wait))
				;

			//---------------------------------------------------------
			// 攻撃：近距離
			//---------------------------------------------------------
			createState((int)State.Attack)
				.add(new PlayAnimation(AnimationHashes.Attack))
				.add(new RequestCollision(1){ always = true })
				.add(new RequestCommonSE( SESheetType.GameCommon, 9))
				.add(new MoveStraight(Extentions.block(0.75f), 30f))
				.add(new SetWeight(400f))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.add(new RequestEffect( 0 ))
				.addThinkFinishedEvent( () => 
				{
					setState( Enemy.State.Wait );
					attackTimer = 0f;
				})
				;
			// Locks the move direction toward the player on entry; Attack then dashes 0.75 blocks
			// along it over 30.
			createState((int)State.AttackWait)
				.addSetupEvent(()=>{moveDirection = getPlayerDirection();})
				.add(new PlayAnimation(AnimationHashes.AttackStart))
				.add(new Timer(AttackWaitTime))
				.add(new SetWeight(400f))
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(()=>setState(State.Attack))
				;
			setupRun( param.ChaseRange);
		}



		/// <summary>
		/// Called from Awake with param.ChaseRange, and again from Start with PetChaseRange for
		/// pets.
		/// </summary>
		private void setupRun(float chaseRange)
		{
			//---------------------------------------------------------
			// 走り
			//---------------------------------------------------------
			createState((int)Enemy.State.Run)
				.add(new Chase((AnimationHashes.Wait, AnimationHashes.Wait, AnimationHashes.Wait), Extentions.block(chaseRange)) { singleAnimation = true })
				.addSetupEvent(() => {targetPos = getTargetPosition();} )
				.addThinkEvent(updateRun)
				.addThinkFinishedEvent(onRunFinished);
		}

		private void onRunFinished()
		{
			setState(State.Wait);
			onTraceFinished();
		}

		/// <summary>
		/// During an attack, ringTimer grows by deltaTime up to RingTime and scale is ringTimer /
		/// 20; at 10 the scale is 0.5. Outside an attack it drains at double speed, so a full ring
		/// fades from 20 to 0 over 10 of deltaTime.
		/// </summary>
		private void updateRing()
		{
			if (!isTempStatus(CharacterTempStatus.Attack))
			{
				attackRange = 0f;
				if (ringTimer > 0f)
				{
					ringTimer -= deltaTime * 2;
					var rat =  1.0f;
					if (ringTimer <= 0)
					{
						ringTimer = 0f;
						rat = 0f;
					} else
					{	
						rat = ringTimer / RingTime;
					}
					Ring.color = Color.Lerp(transparent, Color.yellow, rat);
				}
			} else
			{
				if (!Ring.gameObject.activeSelf)
				{
					Ring.gameObject.SetActive(true);
				}

				if (ringTimer < RingTime)
				{
					ringTimer += deltaTime;
					if (ringTimer >= RingTime)
					{
						ringScale.x = ringScale.y = 1.0f;
					} else
					{
						var rat = (ringTimer / RingTime);
						ringScale.x = ringScale.y = rat;
					}
				}
				Ring.transform.localScale = ringScale;
				attackRange = ringScale.x;

				colorTimer += deltaTime;
				// (sin + 1) * 0.5 maps the sine into 0..1, pulsing the colour between white and
				// yellow.
				Ring.color = Color.Lerp( Color.white, Color.yellow, (FloatExtensions.sin(colorTimer) + 1)*0.5f);
			}
		}

		protected override  void Update()
		{
			base.Update();
			updateRing();
		}


		/// <summary>
		/// Losing the player stops the chase. attackTimer keeps rising while running, so an attack
		/// can follow soon after the chase ends.
		/// </summary>
		private  void updateRun()
		{
			if (!isFind)
			{
				setState( State.Wait);
				return;
			}

			targetPos = getTargetPosition();

			attackTimer += deltaTime;

		}

		protected override void Start()
		{
			base.Start();
			if (isPet)
			{
				setupRun(PetChaseRange);
			}
		}

		private  void updateWait()
		{
			if (!isFind)
			{
				return;
			}

			if (isPet)
			{
				if (checkPetRun())
				{
					patrolPosition = getSafePosition(); 
					setState(Enemy.State.Run);
				}
			} else
			{
				attackTimer += deltaTime;
				// At or beyond ChaseRange + 0.5 blocks the enemy chases instead of attacking;
				// Run's Chase uses ChaseRange.
				if (getPlayerDistance() >= Extentions.block(param.ChaseRange + 0.5f) )
				{
					setState(Enemy.State.Run);
					return;
				}

				if (attackTimer >= param.AttackTiming)
				{
					setState(Enemy.State.AttackWait);
				}
			}
		}
	}
}
