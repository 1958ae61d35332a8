/*
 * Shows a rolling battle log. The Text children found in Awake serve as a fixed pool of lines.
 * Each frame, at most one entry is popped from GameManager and written into the oldest line, which
 * then moves to the end. After 300 units of unscaled window time with no new entry, every line is
 * hidden.
 */
using System;
using System.Collections.Generic;
using app.manager;
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    using static DeltaTimeController;
    public class GUIBattleLog : MonoBehaviour
    {
        private float timer { get; set; }
        private bool isActive { get; set; }
        /// <summary>
        /// Ordered oldest first, and the first node is always the one reused, so the log shows at
        /// most as many lines as there were Text children.
        /// </summary>
        private LinkedList<Text> contents = new LinkedList<Text>();
        private void Awake()
        {
            var children = GetComponentsInChildren<Text>();
            foreach (var child in children)
            {
                this.contents.AddLast(child);
                child.transform.parent.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Needs at least one Text child, since the first node is taken unconditionally.
        /// </summary>
        private void addText(string text)
        {
            var node = this.contents.First;
            this.contents.RemoveFirst();
            node.Value.text = text;
            var parent = node.Value.transform.parent.gameObject;
            if (!parent.activeSelf)
                parent.SetActive(true);
            this.contents.AddLast(node);
            parent.transform.SetAsLastSibling();
            timer = 300f;
        }

        private void Update()
        {
            if (Singleton<GameManager>.Instance.hasBattleLog)
            {
                string txt = Singleton<GameManager>.Instance.popBattleLog();
                addText(txt);
            }

            if (this.timer > 0f)
            {
                timer -= getDeltaTime(Type.UnscaledWindow);
                if (timer <= 0f)
                {
                    foreach (var content in this.contents)
                    {
                        content.transform.parent.gameObject.SetActive(false);
                    }
                }
            }
        }
    }   
}
