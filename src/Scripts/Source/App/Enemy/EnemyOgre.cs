/*
 * Runs a large ogre whose attacks are chosen at random by distance and direction. Wait acts only
 * while isFind is true: at five blocks or more it Runs toward the player. Otherwise, every 60
 * units of attackTimer, it picks a jump, a tackle chain or one of three close attacks, each with a
 * wind-up state that leads to the strike and then back to Wait. autoDieDisabled is set, so onDie
 * moves to the Die state, and finishDie marks the end, drops a treasure box outside Arena mode and
 * requests the death effect. start attaches a shadow that LateUpdate keeps under the body.
 */
using UnityEngine;
using app.gamemodel;
using app.character;
using app.character.action;
using app.gamemodel.action;
using app.enemy.action;
using app.manager;
using Chase = app.enemy.action.Chase;


namespace app
{
	public class EnemyOgre : Enemy
	{
		private static int[] stateHashes;
		private enum EOState {
			Wait,
			Damage,
			Run,
			JumpStart,
			JumpLoop,
			JumpEnd,

			AttackA,
			AttackB,
			AttackC,

			AttackAStart,
			AttackBStart,
			AttackCStart,

			TackleStart,
			TackleLoop,
			TackleEnd,
			TackleTurn,

			Die,
		}
		
		/// <summary>
		/// Hashes of the four tackle clips, computed once and shared by every instance.
		/// </summary>
		private static readonly int TackleStart = Animator.StringToHash("TackleStart");
		private static readonly int TackleLoop = Animator.StringToHash("TackleLoop");
		private static readonly int TackleEnd = Animator.StringToHash("TackleEnd");
		private static readonly int TackleTurn = Animator.StringToHash("TackleTurn");

		/// <summary>
		/// Counts TackleLoop passes in the current tackle chain; finishTackleEnd reads it and
		/// resets it.
		/// </summary>
		private int tackleCount {
			get;
			set;
		}


		/////////////////////////////////////////////////////////////////////
		protected override void Awake() {
			base.Awake();

			cogOffset = 24;
			autoDieDisabled = true;
			createStateHash<EOState>(ref stateHashes);

			// Wait
			createState((int)EOState.Wait)
				.add(new PlayAnimation(AnimationHashes.Wait) { noAutoFinish = true })
				.addThinkEvent( updateWait);

			// Damage
			createState((int)EOState.Damage)
				.add(new PlayAnimation(AnimationHashes.Damage))
				.add(new Timer(120))
				.addThinkFinishedEvent(() => {
					// Reset here, so the next attack after a hit needs a full 60 units of
					// close-range Wait.
					attackTimer = 0;
					setState(EOState.Wait);
				});


			// Run
			createState((int)EOState.Run)
				.addSetupEvent(updateRun)
				.add(new PlayAnimation(AnimationHashes.Run) { always = true })
				.add(new RequestCameraShake(PetChaseRange, 0.2f) { always = true })
				.add(new Chase((AnimationHashes.Run, AnimationHashes.Run, AnimationHashes.Run), Extentions.block(3f)) { singleAnimation = true })
				.addThinkEvent(updateRun)
				.addThinkFinishedEvent(() => {
					setState(EOState.Wait);
				});


			// Die
			createState((int)EOState.Die)
				.add(new PlayAnimation(AnimationHashes.Die))
				.add(new Timer(120))
				.addThinkFinishedEvent(finishDie);

			// AttackAStart
			createState((int)EOState.AttackAStart)
				.add(new PlayAnimation(AnimationHashes.AttackAStart))
				.add(new Timer(30))
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => {
					setState(EOState.AttackA);
				});

			// AttackA
			createState((int)EOState.AttackA)
				.add(new PlayAnimation(AnimationHashes.AttackA))
				.add(new RequestEffect(1))
				.add(new RequestEffect(2))
				.add(new RequestEffect(3))
				.add(new RequestSE(0, 1))
				.add(new RequestCollision(3))
				.add(new RequestCameraShake(2.5f, 0.2f))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.addThinkFinishedEvent(() => {
					setState(EOState.Wait);
				});


			// AttackBStart
			createState((int)EOState.AttackBStart)
				.wait(30)
				.add(new PlayAnimation(AnimationHashes.AttackBStart))
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => {
					setState(EOState.AttackB);
				});

			// AttackB
			createState((int)EOState.AttackB)
				.add(new PlayAnimation(AnimationHashes.AttackB))
				.add(new RequestCollision(4))
				.add(new RequestSE(0, 0))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.addThinkFinishedEvent(() => {
					setState(EOState.Wait);
				});


			// AttackCStart
			createState((int)EOState.AttackCStart)
				.wait(30)
				.add(new PlayAnimation(AnimationHashes.AttackCStart))
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => {
					setState(EOState.AttackC);
				});

			// AttackC
			createState((int)EOState.AttackC)
				.add(new PlayAnimation(AnimationHashes.AttackC))
				.add(new RequestCollision(5))
				.add(new RequestSE(0, 0))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.addThinkFinishedEvent(() => {
					setState(EOState.Wait);
				});


			// JumpStart
			createState((int)EOState.JumpStart)
				.add(new PlayAnimation(AnimationHashes.JumpStart))
				.addSetupEvent(setTargetDirection)
				.add(new RequestSE(0, 4))
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => {
					setState(EOState.JumpLoop);
				});
			
			// JumpLoop
			createState((int)EOState.JumpLoop)
				.addSetupEvent(() => {
					targetPos = playerPosition;
				})
				.add(new PlayAnimation(AnimationHashes.JumpLoop))
				.add(new Parabola(30, Extentions.block(2f)))
				.add(new SetWeight(-1))
				.add(new NoTerrainHit())
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => {
					setState(EOState.JumpEnd);
				});
			
			// JumpEnd
			createState((int)EOState.JumpEnd)
				.add(new PlayAnimation(AnimationHashes.JumpEnd))
				.add(new RequestCollision(1))
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.add(new RequestEffect(0))
				.add(new RequestCameraShake(2.5f, 0.2f))
				.add(new RequestSE(0, 3))
				.addThinkFinishedEvent(() => {
					setState(EOState.Wait);
				});


			// TackleStart
			createState((int)EOState.TackleStart)		
				.add(new PlayAnimation(TackleStart))
				.addSetupEvent(setTargetDirection)
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => {
					setState(EOState.TackleLoop);
				});

			// TackleLoop
			var seq0 = new Sequence()
				.add(new Timer(10), false)
				.add(new RequestCollision(1) { always = true }, false);

			// The hitbox opens 10 units into the run, when seq0 reaches RequestCollision.
			// MoveStraight carries the ogre four blocks over 60 units with easing, and the loop
			// sound repeats every 12.
			createState((int)EOState.TackleLoop)		
				.add(new RequestEffect(0))
				.add(new RequestCameraShake(PetChaseRange, 0.2f) { always = true })
				.add(new PlayAnimation(TackleLoop) { noWaitFinish = true })
				.add(seq0)
				.add(new MoveStraight(Extentions.block(4f), 60) { useEasing = true })
				.add(new RequestCommonSE(3, 3) { loopTimer = 12, always = true })
				.add(new AddTempStatus(CharacterTempStatus.Attack))
				.addThinkFinishedEvent(finishTackleEnd);

			// TackleEnd
			createState((int)EOState.TackleEnd)
		   		.add(new PlayAnimation(TackleEnd))
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.addThinkFinishedEvent(() => {
					setState(EOState.TackleStart);
				});

			// TackleTurn
			createState((int)EOState.TackleTurn)
				.add(new AddTempStatus(CharacterTempStatus.AttackStart))
				.add(new PlayAnimation(TackleTurn))
				.addThinkFinishedEvent(() => {
					setState(EOState.TackleLoop);
				});

		}


		/////////////////////////////////////////////////////////////////////
		protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID) {
			base.onDamageHit(data, owner, partsID);
			// Only a JustGuard hit outside Damage and before death cuts a tackle short; it sends
			// the ogre back to Wait instead of finishing the chain.
			if (!isState(EOState.Damage) &&
				!isDead && 
				(data.coll.Attr & CollisionData.Attribute.JustGuard) != 0) {

				// ガード成功時でっしゅ
				if (isState(EOState.TackleLoop) ||
					isState(EOState.TackleTurn) ||
					isState(EOState.TackleEnd)) {
					setState(Enemy.State.Wait);
				}
			}

		}

		protected override void onDie(GameModel owner) {
			base.onDie(owner);

			// With autoDieDisabled set in Awake, death runs through this Die state, whose 120-unit
			// timer precedes finishDie.
			setState(EOState.Die);
		}


		private void finishDie() {

			addStatus(CharacterStatus.DieEnd);
			// Treasure drops in every game mode except Arena, placed at the death position and
			// seeded with randomSeed.
			if (GameManager.Instance.Mode != GameManager.GameMode.Arena) {
				GameManager.Instance.generateTreasureBoxUnique(
					position, 
					randomSeed, 
					false
				);
			}

			requestDieEffect( );


		}

		/// <summary>
		/// The chain ends on a coin flip or on the count check. tackleCount++ is evaluated only
		/// when the flip continues, so starting from 0 the checks see 0, 1 and then 2, and a chain
		/// has at most three TackleLoop runs. Otherwise the ogre re-aims: a changed facing plays
		/// TackleTurn straight into the next loop, while the same facing goes through TackleEnd and
		/// TackleStart.
		/// </summary>
		private void finishTackleEnd() {
			if (UnityEngine.Random.Range(0, 2) == 0 ||
				tackleCount++ >= 2) {
				tackleCount = 0;
				setState(Enemy.State.Wait);
			} else {
				var old = GameModel.getDirection2(moveDirection);
				setTargetDirection();
				var curr = GameModel.getDirection2(moveDirection);
				if (old != curr) {
					setState(EOState.TackleTurn);
				} else {
					setState(EOState.TackleEnd);
				}
			}
		}


		private void updateRun() {
			if (isFind == false) {
				setState(Enemy.State.Wait);
				return;
			}

			targetPos = playerPosition;
			attackTimer += deltaTime;
		}

		private void updateTackle() {
			if (isFind == false) {
				setState(EOState.Wait);
				return;
			}

			targetPos = playerPosition;
			attackTimer += deltaTime;
		}


		private void updateWait() {
			if (isFind == false) {
				return;
			}

			if (getPlayerDistance() >= Extentions.block(5f)) {
				setState(Enemy.State.Run);
				return;
			}

			attackTimer += deltaTime;
			// Reached only within five blocks, since farther away the code returns to Run above;
			// the timer resets as soon as an attack is chosen.
			if (attackTimer >= 60) {
				attackTimer = 0;
				// Between two and five blocks, JumpStart and TackleStart have even odds.
				if (getPlayerDistance() >= Extentions.block(2f)) {
					// Player距離があったら
					if (UnityEngine.Random.Range(0, 2) == 0) {
						setState(EOState.JumpStart);
					} else {
						setState(EOState.TackleStart);
					}
				} else {

					// Under two blocks, one pick in three starts a tackle chain with tackleCount
					// cleared. Otherwise, half the time it is AttackA, and the other half is
					// chosen by the player's direction: Up gives AttackC, Down gives AttackB,
					// anything else gives AttackA. With the player to the side, AttackA gets two
					// thirds of all picks.
					if (UnityEngine.Random.Range(0, 3) == 0) {
						setState(EOState.TackleStart);
						tackleCount = 0;
					} else {
						var dir = GameModel.getDirection(getPlayerDirection());
						if (UnityEngine.Random.Range(0, 2) == 0) {
							setState(EOState.AttackAStart);
						} else {
							if (dir == GameModel.Direction.Up) {
								setState(EOState.AttackCStart);
							} else if (dir == GameModel.Direction.Down) {
								setState(EOState.AttackBStart);
							} else {
								setState(EOState.AttackAStart);
							}
						}

					}

				}
			}

		}

		/////////////////////////////////////////////////////////////////////
		/////////////////////////////////////////////////////////////////////
		protected override void start() {
			base.start();

			requestShadow();
			shadow.setBaseSize(48);
			shadow.setSize(1);

			setState(EOState.Wait);
		}


		protected override void LateUpdate() {
			base.LateUpdate();
			// The shadow follows the ogre's position on every LateUpdate once start has requested
			// it.
			if (shadow != null) {
				shadow.transform.position = position;
			}

			// While DieTriggered is present, DieEnd is removed every frame, so the DieEnd added by
			// finishDie only stays once that temp status is gone.
			if (isTempStatus(CharacterTempStatus.DieTriggered)) {
				subStatus(CharacterStatus.DieEnd);
			}
		}



	}
}
