/*
 * Drives a particle effect object. On Start it gathers every ParticleSystem under its GameObject.
 * Each frame it sets their simulation speed from the SYSTEM delta time, and it destroys the
 * GameObject once none of them is still alive. initialize caches the transform and calls
 * updatePosition, which LateUpdate repeats every frame.
 */
using app;
using app.manager;
using System.Collections.Generic;
using UnityEngine;

namespace app.vfx {

    public class EffectGenerator : MonoBehaviour {
        public Transform transformRoot { get; set; }
        public Transform cachedTransform { get; set; }
        public Character parent { get; set; }
        public float deltaTime => DeltaTimeController.getDeltaTime(DeltaTimeController.Type.SYSTEM);
        List<ParticleSystem> particles { get; set; } = new List<ParticleSystem>();
        public void StopAll() {
            foreach( var item in particles) {
                item.Stop();
            }
        }
        public void initialize() {
            this.cachedTransform = this.transform;
            this.updatePosition();
        }
        void Start() {
            // The list overload of GetComponentsInChildren fills the existing particles list,
            // including systems on this GameObject itself.
            gameObject.GetComponentsInChildren<ParticleSystem>(particles);
        }
        void Update() {
            if( particles != null) {
                // isEnded stays true only if no system reports IsAlive. An empty list therefore
                // counts as ended, so an effect with no particle systems is destroyed on its first
                // Update.
                bool isEnded = true;
                foreach( var item in particles) {
                    if(item.IsAlive()) {
                        isEnded = false;
                    }
                    var main = item.main;
                    // Playback speed follows the SYSTEM delta-time value every frame, so slowing
                    // or pausing that clock slows or freezes the particles too.
                    main.simulationSpeed = deltaTime;
                }
                if(isEnded) {
                    Destroy(gameObject);
                }
            }
        }
        void LateUpdate() {
            this.updatePosition();
        }
        void updatePosition() {
        }
    }
}
