/*
 * Plays background music through one AudioSource from an indexed Clip array. play starts a track
 * at full volume unless that clip is already playing, and cancels any fade in progress. playFade
 * starts a clip from silence, and Update raises the volume linearly over the given time using game
 * delta time. resume goes back to the index last stored with setDefault.
 */
using System;
using app.manager;
using UnityEngine;

namespace app
{
    public class BgmManager : Singleton<BgmManager>
    {
        /// <summary>闘技場の難易度ごとの曲（Clip の添字）</summary>
        public enum Music { Hard, VHard, UHard }

        [SerializeField]
        private AudioSource Audio = null;

        [SerializeField]
        private AudioClip[] Clip = null;

        private float fadeTimerMax { get; set; }

        private float fadeTimer { get; set; }

        /// <summary>
        /// Counts down toward 0; the fade is active only while this is above 0.
        /// </summary>
        private int defaultIndex { get; set; }

        /// <summary>
        /// Restarts even when the same clip is already playing, and indexes at or past Clip.Length
        /// are silently ignored.
        /// </summary>
        public void playFade(int index, float timer = 180f)
        {
            if (index >= Clip.Length)
            {
                return;
            }
            this.Audio.volume = 0f;
            this.Audio.clip = Clip[index];
            this.Audio.Play();
            // Example: with timer 180, after 90 of game delta time fadeTimer is 90, so Update sets
            // the volume to 1 - 90/180 = 0.5.
            this.fadeTimerMax = this.fadeTimer = timer;
        }

        public void play(AudioClip audio)
        {
            if (this.Audio.clip == audio && this.Audio.isPlaying)
            {
                return;
            }
            this.resetVolume();
            this.Audio.clip = audio;
            this.Audio.Play();
        }

        public void play(int index, bool setDefault = false)
        {
            this.resetVolume();
            // The default is stored before the range check, so an out-of-range index still becomes
            // what resume plays.
            if (setDefault)
            {
                this.defaultIndex = index;
            }
            if (Clip.Length <= index)
            {
                Debug.LogWarning("Index out of range." + index);
                return;
            }
            // Avoids restarting a track that is already playing, so calling this again for the
            // current music does not jump back to the start.
            if (this.Audio.clip == Clip[index] && this.Audio.isPlaying)
            {
                return;
            }
            this.Audio.clip = Clip[index];
            this.Audio.Play();
        }

        public void resume()
        {
            this.play(this.defaultIndex, false);
        }

        private void resetVolume()
        {
            this.Audio.volume = 1f;
            this.fadeTimer = 0f;
        }

        /// <summary>
        /// Stops the looping track before the one-shot; afterwards nothing restarts the music until
        /// play or resume is called.
        /// </summary>
        public void playOneShot(int index)
        {
            this.resetVolume();
            this.Audio.Stop();
            this.Audio.PlayOneShot(Clip[index]);
        }

        public void stopBGM()
        {
            this.Audio.Stop();
        }

        void Update()
        {
            if(this.fadeTimer > 0)
            {
                this.fadeTimer -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Game);
                if (this.fadeTimer <= 0)
                {
                    this.resetVolume();
                }
                else
                {
                    // Once the timer reaches 0, resetVolume sets the volume to exactly 1 instead
                    // of leaving a fractional value.
                    this.Audio.volume = 1f - (this.fadeTimer / this.fadeTimerMax);
                }
            }
        }
    }
}
