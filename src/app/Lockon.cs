/*
 * Picks an auto-aim target among live enemies and gimmicks within range and returns the angle
 * toward it. The choice is remembered, so it sticks between calls. The enemy and gimmick linked
 * lists are walked in one index loop, enemies first.
 */
using app.bullet;
using app.manager;
using UnityEngine;

namespace app {
	public class Lockon {
		private GameModel lastTarget { get; set; } = null;
		private float lastTargetTimer { get; set; }

		public float getDirection( float currentDirection, Vector3 cog, float range, bool isMoveInput, bool isPenetrate = true ) {
			// Range is scaled by 32 before it is compared with distances, so 3 becomes 96.
			range *= 32f;

			GameModel result = null;
			GameModel resultSub = null;
			// Starts at π radians, the largest possible angle difference, so any candidate facing
			// less than fully away can win.
			float resultDirDiff = 180f * Mathf.Deg2Rad;
			float resultDistance = float.MaxValue;

			var enemyList = Singleton<EnemyManager>.Instance.enemyWorks;
			var gimmickList = Singleton<EnemyManager>.Instance.gimmickWorks;
			var enemyNode = enemyList.First;
			var gimmickNode = gimmickList.First;

			Vector3 target = Vector3.zero;
			float shiftLength = 0.0f;

			for ( int i = 0; i < enemyList.Count + gimmickList.Count; i++ ) {
				shiftLength = 0.0f;
				GameModel g = null;

				if ( i < enemyList.Count ) {
					g = enemyNode.Value;
					enemyNode = enemyNode.Next;

					if ( g == null ) {
						continue;
					}

					Character c = g as Character;
					if ( c.isTrap ) {  // トラップは除外
						continue;
					}

					if ( c.category == Character.Category.Character ) {  // プレイヤーキャラクターは除外
						continue;
					}

					if ( c.isTempStatusOld( Character.CharacterTempStatus.NoBadStatus ) ) {
						continue;
					}

					if ( c.isTempStatusOld( Character.CharacterTempStatus.NoDamage ) ) {
						continue;
					}

					if ( c.isDead ) {
						continue;
					}

					if ( c.cachedCollisionController != null && c.cachedCollisionController.isDamageRegistered ) {
						// For damageable enemies, the aim point is the weak point's capsule when
						// that is nearer than the body. The capsule radius is subtracted from the
						// distance, so large bodies count as closer.
						if ( c.weakPoint != null && ( c.weakPoint.cog.lengthXYSq( cog ) < c.cog.lengthXYSq( cog ) ) ) {
							// 弱点
							g = c.weakPoint;
							Capsule2D capsule = g.cachedCollisionController.getDamagCapsule();

							target = capsule.p0;
							shiftLength = capsule.radius;
						} else {
							// 本体
							Capsule2D capsule = c.cachedCollisionController.getDamagCapsule();

							target = capsule.p0;
							shiftLength = capsule.radius;
						}
					} else {
						target = g.cog;
					}
				} else {
					g = gimmickNode.Value;
					gimmickNode = gimmickNode.Next;

					if ( g == null ) {
						continue;
					}

					target = g.cog;
				}

				float distanceHorizon = g.cog.lengthXY( cog ) - shiftLength;
				if ( distanceHorizon > range ) {  // 射程範囲外なら除外
					continue;
				}

				// Without movement input, the previous target wins immediately once it is found in
				// range, and the search ends.
				if ( g == this.lastTarget && !isMoveInput ) {  // 前回のターゲットと同じならそのまま採用
					result = g;

					break;
				}

				if ( isPenetrate == false ) {
					StageGenerator sg = Singleton<GameManager>.Instance.stagegenerator;

					// When shots do not pass through walls, candidates with a wall between them
					// and the origin are dropped.
					if ( sg != null && sg.checkWall( g.cog, cog ) ) {
						continue;
					}
				}

				float dir = ( g.cog - cog ).atan2();
				float dirDiff = ( currentDirection.angleDiff( dir ) ).abs();

				// 最も角度差が少ないものを採用
				if ( dirDiff < resultDirDiff ) {
					resultDirDiff = dirDiff;
					result = g;
				} else {
					// Candidates that do not beat the best angle compete on distance as a
					// fallback, which is used only when no angle winner exists.
					if ( distanceHorizon < resultDistance ) {
						resultDistance = distanceHorizon;
						resultSub = g;
					}
				}
			}

			if ( result != null ) {
				this.lastTarget = result;
			} else if ( resultSub != null ) {
				this.lastTarget = resultSub;
			} else {
				this.lastTarget = null;
			}

			// With no target, the current direction is returned unchanged.
			if ( this.lastTarget != null ) {
				return ( this.lastTarget.cog - cog ).atan2();
			} else {
				return currentDirection;
			}
		}

		public void update( float deltaTime ) {
			if ( this.lastTargetTimer > 0.0f ) {
				this.lastTargetTimer -= deltaTime;

				if ( this.lastTargetTimer <= 0.0f ) {
					this.lastTarget = null;
				}
			}
		}
	}
}
