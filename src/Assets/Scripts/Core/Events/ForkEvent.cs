/*
 * A fork spot where the player picks one of several branch nodes. The spot is visible only while
 * the hero is on it and it is active. Fire waits for taps until a tapped node matches one of the
 * branches. It then disables itself, runs the optional onSelect script, and shows the effect: the
 * other branches are disabled, their visuals enabled, and the map is sent toward the chosen node.
 * A script can delay the effect by setting showEffectManual and calling ShowEffect itself.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BravelandOnline
{
    public class ForkEvent : NodeEvent
    {
        public ForkEventNode[] nodes;

        [WorldMapEvent(typeof(ForkEvent))]
        public string onSelect;

        bool _active;

        bool _hasHero;

        bool _visible;

        bool _effectShown;

        /// <summary>
        /// The index of the chosen branch, or -1 when none is chosen; it is reset to -1 when Fire
        /// ends.
        /// </summary>
        public int selectedIndex { get; private set; }

        public bool showEffectManual { get; set; }

        public override bool isAutoActivated
        {
            get { return true; }
        }

        public override void SetActive(bool active)
        {
            _active = active;
            // Visibility is the conjunction of both flags, so the spot shows only when it is
            // active and the hero is here.
            SetVisible(_hasHero && _active);
        }

        public override void SetHasHero(bool hasHero)
        {
            _hasHero = hasHero;
            SetVisible(_hasHero && _active);
        }

        public override string GetSpotSprite()
        {
            return "spot_common";
        }

        public override IEnumerator Fire()
        {
            while (true)
            {
                yield return WorldMap.WaitForNodeTap;
                var node = this.node.map.tappedNode;
                // With no branches the wait ends on the first tap, with no selection.
                if (this.nodes == null || this.nodes.Length == 0)
                {
                    this.selectedIndex = -1;
                    break;
                }

                this.selectedIndex = -1;
                for (int i = 0; i < this.nodes.Length; i++)
                {
                    if (this.nodes[i].node == node)
                    {
                        this.selectedIndex = i;
                        break;
                    }
                }

                // Taps on nodes outside the branch list are ignored and the loop waits for another
                // tap.
                if (this.selectedIndex >= 0)
                {
                    break;
                }
            }

            isEnabled = false;
            this._effectShown = false;
            // Cleared before the script starts, so only the current onSelect run can defer the
            // effect.
            this.showEffectManual = false;
            UnityEngine.Coroutine routine = null;
            if (!String.IsNullOrEmpty(this.onSelect))
            {
                routine = WorldMap.current.script.StartCoroutine(this.onSelect, this);
            }
            // Whatever ran synchronously in the script before its first yield can set
            // showEffectManual and defer the effect here.
            if (!this.showEffectManual) {
                ShowEffect();
            }
            if (routine != null) {
                yield return routine;
            }
            // After the script finishes, the effect is shown if it was deferred and never
            // triggered; the _effectShown guard makes a repeat call do nothing.
            ShowEffect();
            this.selectedIndex = -1;
        }

    	public void ShowEffect()
        {
            // Guards against running twice per selection.
            if (this._effectShown) return;
            this._effectShown = true;
            if (nodes != null && nodes.Length > 0)
            {
                for (int i = 0; i < nodes.Length; i++)
                {
                    if(i != this.selectedIndex)
                    {
                        nodes[i].node.isEnabled = false;
                        if(nodes[i].visual)
                        {
                             nodes[i].visual.isEnabled = true;
                        }
                    }
                }
                // Needs a valid selectedIndex, so ShowEffect must run while the selection is set,
                // before Fire resets it.
                this.node.map.gotoNode = nodes[this.selectedIndex].node;
            }
            this.node.map.Refresh();
        }

        void SetVisible(bool visible)
        {
            // The base visibility is updated on every call, even when the cached value is
            // unchanged.
            base.SetActive(visible);

            if (_visible == visible)
            {
                return;
            }

            _visible = visible;
		
        }
    }
}
