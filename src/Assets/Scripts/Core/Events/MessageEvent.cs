/*
 * Shows a text message on the map and then applies its side effects. The event disables itself
 * unless stayEnabled is set, enables each listed node and event, and finally runs the optional
 * onComplete script and waits for it.
 */
using System;
using System.Collections;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class MessageEvent : NodeEvent
    {
        public string text;

        [WorldMapEvent(typeof(MessageEvent))]
        public string onComplete;

        public bool stayEnabled;

        public Node[] enableNodes;

        public NodeEvent[] enableEvents;

        public override IEnumerator Fire()
        {
            yield return node.map.ShowMessage(this.text);
            if (!this.stayEnabled)
            {
                // Disabled after the message is dismissed, so the event fires once unless
                // stayEnabled is set.
                this.isEnabled = false;
            }
            if (this.enableNodes != null)
            {
                foreach (var node in this.enableNodes)
                {
                    // Null entries in the lists are skipped.
                    if (node == null) continue;
                    node.isEnabled = true;
                }
            }
            if (this.enableEvents != null)
            {
                foreach (var evt in this.enableEvents)
                {
                    if (evt == null) continue;
                    evt.isEnabled = true;
                }
            }
            if (!String.IsNullOrEmpty(this.onComplete))
            {
                yield return WorldMap.current.script.StartCoroutine(this.onComplete, this);
            }
        }
    }
}
