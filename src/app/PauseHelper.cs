/*
 * Pauses a group of scene objects by disabling their enabled Behaviours and restores them on
 * resume, also toggling the game camera and the GameManager paused flag. Objects given to
 * addPauseObject are disabled at once, while transforms from addTransform are scanned each time
 * pause runs. resume re-enables only the components it disabled, skipping destroyed ones, then
 * forgets them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace app
{
    public class PauseHelper
    {
        private List<Behaviour> pausedObjects { get; set; } = new List<Behaviour>();
        private List<Transform> pauseParent { get; set; } = new List<Transform>();

        public bool isPaused { get; private set; } = false;

        public void addTransform(Transform t)
        {
            pauseParent.Add(t);
        }

        public void addPauseObject(GameObject g)
        {
            if (g == null)
            {
                return;
            }

            findAll(g.transform);
        }

        private void findAll(Transform t)
        {
            // Only already-enabled components are collected, so ones disabled beforehand stay off
            // after resume; Grid and CompositeCollider2D keep running.
            foreach (var obj in System.Array.FindAll(t.GetComponentsInChildren<Behaviour>(), obj => obj.enabled && !(obj is Grid) && !(obj is CompositeCollider2D) ))
            {
                obj.enabled = false;
                pausedObjects.Add(obj);
            }
        }

        public void pause()
        {
            foreach (var t in pauseParent)
            {
                findAll(t);
            }

            app.manager.GameManager.gameCamera.enabled = false;
            Singleton<app.manager.GameManager>.Instance.isPaused = true;
            isPaused = true;
        }

        public void resume()
        {
            foreach (var t in pausedObjects)
            {
                if (t == null)
                {
                    continue;
                }
                t.enabled = true;
            }

            pausedObjects.Clear();

            app.manager.GameManager.gameCamera.enabled = true;
            Singleton<app.manager.GameManager>.Instance.isPaused = false;
            isPaused = false;
        }
    }
}
