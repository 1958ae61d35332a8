/*
 * Leaves fading copies of a sprite behind a moving object. While isPlaying is set, Update counts
 * frames and, every Timing frames, makes a new GameObject whose SpriteRenderer copies Target's
 * sprite, flip, colour and transform. Each copy's age is kept in images, and its alpha falls from
 * 0.5 to 0 over Fade frames before it is destroyed. start sets timer to Timing, so the first copy
 * appears on the next Update. Copies still alive when this component is destroyed are destroyed
 * with it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace app
{
    // 残像。再生中はTimingフレーム毎に今の見た目(SpriteRenderer)を写し取って置き、Fadeフレームで消す
    public class AfterImagerController : MonoBehaviour
    {
        //写し取る見た目(自分か子のSpriteRenderer)
        SpriteRenderer Target { get; set; }

        //残像を置く間隔(フレーム)
        public float Timing { get; set; } = 4.0f;

        //残像が消えるまでの時間(フレーム)
        public float Fade { get; set; } = 10.0f;

        public bool isPlaying { get; set; }

        float timer { get; set; }

        List<(SpriteRenderer renderer, float time)> images { get; } = new List<(SpriteRenderer, float)>();

        void Awake()
        {
            Target = GetComponentInChildren<SpriteRenderer>();
        }

        public void start()
        {
            isPlaying = true;
            timer = Timing;
        }

        public void stop()
        {
            isPlaying = false;
        }

        void Update()
        {
            // Time is counted in 60 fps frames: at 30 fps one Update adds 2, so Timing and Fade
            // keep the same real-time length.
            float frame = Time.deltaTime * 60.0f;

            if (isPlaying && Target != null)
            {
                timer += frame;
                if (timer >= Timing)
                {
                    timer = 0;
                    var go = new GameObject("AfterImage");
                    go.transform.position = Target.transform.position;
                    go.transform.rotation = Target.transform.rotation;
                    go.transform.localScale = Target.transform.localScale;
                    var r = go.AddComponent<SpriteRenderer>();
                    r.sprite = Target.sprite;
                    r.flipX = Target.flipX;
                    r.color = Target.color;
                    images.Add((r, 0));
                }
            }

            // Walks backwards so that RemoveAt does not skip the next entry; copies already
            // destroyed elsewhere (null) are dropped here too.
            for (int i = images.Count - 1; i >= 0; i--)
            {
                var (r, t) = images[i];
                t += frame;
                if (r == null || t >= Fade)
                {
                    if (r != null) Destroy(r.gameObject);
                    images.RemoveAt(i);
                    continue;
                }
                var c = r.color;
                // Alpha falls linearly from 0.5 to 0 and replaces Target's own alpha; with Fade 10
                // and t 5 it is 0.25.
                c.a = 0.5f * (1.0f - t / Fade);
                r.color = c;
                // The tuple is a value, so the new age must be stored back or it would stay 0.
                images[i] = (r, t);
            }
        }

        void OnDestroy()
        {
            foreach (var (r, _) in images)
            {
                if (r != null) Destroy(r.gameObject);
            }
            images.Clear();
        }
    }
}
