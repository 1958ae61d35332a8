/*
 * Singleton holding the registry of CollisionContoller instances, a free list of CollisionWork
 * nodes, a fixed stack of AttackWork objects, and the circle push-apart step for PressWork
 * entries. Controllers take work nodes with getWork and must hand them back with removeWork once
 * they are unlinked from their own lists. PressWork entries are added through add, updated and
 * separated in pairs every LateUpdate, and dropped when their dispose flag is set.
 */
using UnityEngine;
using System.Collections.Generic;
namespace app {
	public class CollisionSystem : Singleton<CollisionSystem> {
		public class AttackWork {
			public int index { get; set; } = -1;
			public WeaponData weapon { get; set; }
			public bool isDisposable { get; set; }
		}
		public class CollisionWork {
			public float timer;
			public System.Object data;
			public void clear() {
				timer = 0.0f;
				index = -1;
				data = null;
			}
			public int index = -1;
		}
		public LinkedList<CollisionContoller> controllers { get; private set; }
		LinkedList<CollisionWork> works { get; set; } = new LinkedList<CollisionWork>();
		/// <summary>
		/// Pops the last free node, or allocates a new one when the free list is empty, so the pool
		/// grows on demand and never shrinks.
		/// </summary>
		public LinkedListNode<CollisionWork> getWork() {
			if( works.Count == 0 ) {
				return new LinkedListNode<CollisionWork>( new CollisionWork() );
			}
			LinkedListNode<CollisionWork> temp = works.Last;
			works.RemoveLast();
			return temp;
		}
		/// <summary>
		/// A stack: attackWorkIndex counts the free objects, starting at 100 after Awake.
		/// </summary>
		AttackWork[] attackWorks { get; set; } = new AttackWork[ 100 ];
		int attackWorkIndex { get; set; }
		/// <summary>
		/// When the stack is empty it logs an error and returns a new object that is not part of
		/// the pool.
		/// </summary>
		public AttackWork getAttackWork() {
			if( attackWorkIndex <= 0 ) {
				Debug.LogError( "AttackWork is empty." );
				return new AttackWork();
			}
			return attackWorks[ --attackWorkIndex ];
		}
		/// <summary>
		/// Only objects flagged isDisposable go back on the stack; the flag is reset on return, so
		/// a caller must set it again for each use. If the stack is already full, the object is
		/// dropped with an error.
		/// </summary>
		public void releaseAttackWork( AttackWork w ) {
			if( w.isDisposable == false ) {
				return;
			}
			if( attackWorkIndex >= attackWorks.Length ) {
				Debug.LogError( "AttackWork is full." );
				return;
			}
			w.weapon = null;
			w.index = -1;
			w.isDisposable = false;
			attackWorks[attackWorkIndex++] = w;
		}
		/// <summary>
		/// The node must already be detached from any list, since a LinkedListNode cannot belong to
		/// two lists.
		/// </summary>
		public void removeWork( LinkedListNode<CollisionWork> w ) {
			w.Value.clear();
			works.AddLast( w );
		}
		protected override void Awake() {
			base.Awake();
			controllers = new LinkedList<CollisionContoller>();
			for( int i=0;i<attackWorks.Length;i++ ) {
				attackWorks[ i ] = new AttackWork();
			}
			attackWorkIndex = attackWorks.Length;
		}
		public void addContoller( CollisionContoller c ) {
			if( c.Priority == 1 ) {
				controllers.AddFirst( c );
			}
			else {
				controllers.AddLast( c );
			}
		}

		public void removeController( CollisionContoller c ) {
			controllers.Remove( c );
		}

		public class PressWork {
			public float radius { get; set; }
			public Transform transform { get; set; }
			public Vector3 offset { get; set; }
			public Vector3 cog { get; set; }
			public float weight { get; set; }
			public bool isMaxWeight { get; set; }
			public bool dispose { get; set; }
			public bool isPushed { get; set; }
			public int group { get; set; } = -1;
		}

		List<PressWork> press { get; set; } = new List<PressWork>();
		/// <summary>
		/// The caller keeps the returned entry and sets dispose to remove it; a negative weight
		/// leaves it out of pushing, isMaxWeight makes it immovable against others, and entries
		/// sharing a group of 0 or more ignore each other.
		/// </summary>
		public PressWork add( float _radius, Transform _transform, Vector3 _offset, float _weight ) {
			var st = new PressWork() {
				radius = _radius,
				transform = _transform,
				offset = _offset,
				weight = _weight,
			};
			press.Add( st );
			return st;
		}
		List<PressWork> removeList { get; set; } = new List<PressWork>();

		/// <summary>
		/// Every entry's cog is refreshed first and disposed entries are removed, then each ordered
		/// pair is checked, so each overlapping pair is handled twice, the second time with
		/// positions already moved. A pair is pushed apart along the line between centres, split by
		/// weight: weights 1 and 3 with overlap 0.4 give nw 0.25, moving p0 by 0.3 and p1 by 0.1.
		/// </summary>
		void LateUpdate() {
			removeList.Clear();

			for( int i=0;i<press.Count;i++ ) {
				var w = press[ i ];
				if( w.dispose ) {
					removeList.Add( w );
					continue;
				}
				w.cog = w.transform.position + w.offset;
			}
			for( int i=0;i<removeList.Count;i++ ) {
				press.Remove( removeList[ i ] );
			}
			for( int i = 0; i<press.Count; i++ ) {
				var p0 = press[ i ];
				if( p0.weight < 0.0f ) {
					continue;
				}
				for( int j = 0; j<press.Count; j++ ) {
					var p1 = press[ j ];
					if( p0 == p1 ) {
						continue;
					}
					if( p1.weight < 0.0f ) {
						continue;
					}
					if( p0.group >= 0 && p0.group == p1.group ) {//	同じグループは無視
						continue;
					}

					float minSize = p0.radius + p1.radius;
					//	離れすぎていた場合の枝切り
					if( p0.cog.lengthXYSq( p1.cog ) > (minSize * minSize) ) {
						continue;
					}

					Vector3 p = p0.cog - p1.cog;
					p.z = 0.0f;
					float sqr = p.sqrMagnitude;
					float overlap = sqr.sqrt();
					overlap = minSize - overlap;
					Vector3 n = p.normalized;
					// Coincident centres get the unnormalised direction (1, 1), so the push length
					// is overlap times the square root of two.
					if( sqr < Mathf.Epsilon ) {
						n.x = 1.0f;
						n.y = 1.0f;
					}
					float weight = p0.weight + p1.weight;
					if( weight == 0.0f ) {
						continue;
					}
					float nw = p0.weight / weight;
					// An immovable entry takes none of the push; when both are immovable the pair
					// is skipped.
					if( p0.isMaxWeight ) {
						if( p1.isMaxWeight ) {
							continue;
						}
						nw = 1.0f;
					}
					else if( p1.isMaxWeight ) {
						nw = 0.0f;
					}

					p0.transform.position += n * overlap * (1.0f - nw);
					p1.transform.position -= n * overlap * nw;
					p0.cog = p0.transform.position + p0.offset;
					p1.cog = p1.transform.position + p1.offset;
					p0.isPushed = true;
					p1.isPushed = true;
				}
			}
		}
	}
}
