/*
 * Plays sound effects through the AudioSource components on this GameObject, holding back repeats
 * and letting more important sounds take over busy sources. A request comes in as an SEWork, as an
 * SEType index into the inspector array AudioResources, or as a table and id pair into the
 * SEDataResource, and every path ends in requestSEinternal. That method plays the clip on a
 * source, then moves a Holder from the empty pool into holders with the SEWork's Time as a
 * countdown. Update counts those timers down and returns expired holders to empty. Awake must fill
 * the pool and Start must fill audioList before any sound can play.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

namespace app.manager
{
    /// <summary>
    /// SEのコンポーネント。
    /// </summary>
    public class SEManager : Singleton<SEManager>
    {
        /// <summary>
        /// These values are written straight into AudioSource.priority, where Unity treats a
        /// smaller number as more important, so System (32) outranks High (64), Middle (128) and
        /// Low (160).
        /// </summary>
        public enum Priority
        {
            Low = 160,
            Middle = 128,
            High = 64,
            System = 32,
        }

        public enum SEType
        {
            DamageNml,
            AttackSword,
            FootStepDefault,
            FootStepGrass,
            FootStepBrick,
            FootStepWood,
            LevelUp,
            EnemyDie,
            CoinBound,
            CoinGet,
            Explode00,
            Fall00,
            Appear00,
            GrassCut,
            TreasureBoxOpen,
            Warp,
            ItemGet,

            // RequestSE(type, id) で使う SE 表の番号
            Effect = 1,
            GUI = 2,
        }

        /// <summary>Effect 表の SE 番号</summary>
        public enum Effect2 { Floating, Shoot, Shoot0 }

        public enum GUISEType
        {
            None = -1,
            Tap = 0,
            Appear = 1,
            Dissappear = 2,
            Switch = 3,
            Purchase = 4,
            OK = 5,
            Yes = 6,
            No = 7,
        }

        /// <summary>
        /// Describes one playable entry. Time is how long a repeat of this same entry is refused
        /// after it starts, counted down in DeltaTimeController units. SEPriority decides whether
        /// it may take over a busy source. Pitch and Volume are copied onto the source when it
        /// plays.
        /// </summary>
        [Serializable]
        public class SEWork
        {
            public AudioClip Resource = null;
            public string Comment = string.Empty;
            public float Time = 0.05f;
            public Priority SEPriority = Priority.Low;
            public float Pitch = 1.0f;
            public float Volume = 1.0f;
        }
        /// <summary>
        /// A pooled record of an SEWork and its remaining block time; it moves between empty and
        /// holders instead of being allocated for each request.
        /// </summary>
        private class Holder
        {
            public SEWork work = null;
            public float timer = 0;
        }
        /// <summary>
        /// オーディオソース
        /// </summary>
        private AudioSource[] audioList { get; set; }

        // Start is called before the first frame update
        void Start()
        {
            // Every AudioSource on the GameObject is collected; their number limits how many
            // sounds play at once, separately from the 15-holder pool.
            audioList = GetComponents<AudioSource>();
        }

        [SerializeField]
        SEWork[] AudioResources = null;


        [SerializeField]
        SEDataResource Resource = null;
        /// <summary>
        /// ハンドルリスト
        /// </summary>
        private LinkedList<Holder> holders { get; set; } = new LinkedList<Holder>();

        /// <summary>
        /// Free holders. When this list is empty, every request is dropped until Update frees one.
        /// </summary>
        private LinkedList<Holder> empty { get; set; } = new LinkedList<Holder>();

        public void RequestSE(int table, int id)
        {
            // A table or id past the end throws IndexOutOfRangeException with "name|table|id" as
            // its message.
            if (Resource.Data.Count <= table)
            {
                throw new IndexOutOfRangeException(name + "|" + table + "|" + id);
            }
            if (Resource.Data[table].Works.Count <= id)
            {
                throw new IndexOutOfRangeException(name + "|" + table + "|" + id);
            }
            RequestSE(Resource.Data[table].Works[id]);
        }

        /// <summary>
        /// SEの再生を要求する
        /// </summary>
        /// <param name="w">種別</param>
        public void RequestSE(SEWork w)
        {
            requestSEinternal(w);
        }

        private void requestSEinternal(SEWork w)
        {
            // Once all 15 holders are in use the request is silently dropped, so at most 15
            // distinct entries can be inside their Time windows at once.
            if (empty.Count == 0)
            {
                return;
            }
            //チェック
            foreach (var h in holders)
            {
                // Repeats are matched by reference: while the same SEWork instance is still held,
                // it is skipped. With Time 0.05, footsteps requested every frame play only once
                // per 0.05.
                if (h.work == w)
                {
                    return;
                }
            }
            var audioClip = w.Resource;

            // First pass: the first idle source gets the clip.
            foreach (var audio in audioList)
            {
                if (audio.isPlaying == false)
                {
                    audio.PlayOneShot(audioClip);
                    // The priority stays on the source so that the second pass can compare against
                    // it later.
                    audio.priority = (int)w.SEPriority;

                    if (GameManager.player != null && GameManager.player.isBulletTime)
                    {
                        // During the player's bullet time the pitch is lowered by 0.05, with
                        // max(0f) keeping it from going below zero.
                        audio.pitch = (w.Pitch - 0.05f).max(0f);
                    }
                    else
                    {
                        audio.pitch = w.Pitch;
                    }
                    audio.volume = w.Volume;
                    // The last free node itself is appended to holders, so no LinkedListNode is
                    // allocated.
                    var node = empty.Last;
                    empty.Remove(node);
                    var holder = node.Value;
                    holder.work = w;
                    holder.timer = w.Time;
                    holders.AddLast(node);
                    return;
                }
            }

            // Second pass, when every source is busy: the first source whose priority number is
            // larger than the request's is stopped and reused. A High (64) request can take a
            // source playing Low (160) but not one playing System (32). If no source qualifies,
            // nothing plays and no holder is used.
            foreach (var audio in audioList)
            {
                if (audio.priority > (int)w.SEPriority)
                {
                    audio.priority = (int)w.SEPriority;
                    audio.Stop();
                    audio.PlayOneShot(audioClip);

                    if (GameManager.player != null && GameManager.player.isBulletTime)
                    {
                        audio.pitch = (w.Pitch - 0.05f).max(0f);
                    }
                    else
                    {
                        audio.pitch = w.Pitch;
                    }
                    audio.volume = w.Volume;

                    var node = empty.Last;
                    empty.Remove(node);
                    var holder = node.Value;
                    holder.work = w;
                    holder.timer = w.Time;
                    holders.AddLast(node);
                    break;
                }
            }
        }

        /// <summary>表 type の id 番の SE</summary>
        public void RequestSE(SEType type, int id) => RequestSE((int)type, id);

        /// <summary>0 番の表の id 番の SE</summary>
        public void RequestSE(int id) => RequestSE(0, id);

        public void RequestSE(SEType type)
        {
            var i = (int)type;
            // The enum value indexes AudioResources directly, so the inspector array must follow
            // the SEType order.
            var t = AudioResources[i];

            requestSEinternal(t);
        }

        protected override void Awake()
        {
            base.Awake();

            // This sets the pool size that bounds concurrent entries in requestSEinternal.
            for (int i = 0; i < 15; ++i)
            {
                empty.AddLast(new Holder());
            }
        }

        private void Update()
        {
            var dt = DeltaTimeController.getDeltaTime();

            var node = holders.First;
            while (node != null)
            {
                // Next is read before the current entry can be removed, because a removed node no
                // longer links onward.
                var next = node.Next;
                var h = node.Value;
                h.timer -= dt;

                if (h.timer <= 0)
                {
                    // Clearing work keeps the recycled holder from matching a later repeat check.
                    h.work = null;
                    empty.AddLast(h);
                    holders.Remove(h);
                }
                node = next;
            }
        }
    }
}
