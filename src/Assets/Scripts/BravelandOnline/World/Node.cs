/*
 * A world-map spot that collects its child events and scripts, creates straight roads to the spots
 * it connects to, and sets its own visibility from saved per-spot settings. Awake gathers
 * NodeEvent and NodeScript children into name-keyed dictionaries, points each of them back at this
 * node, creates any missing Road children and wires sprite opacity controllers. Configure then
 * gives each event and script its part of the settings object. Activate and Refresh both recompute
 * the enabled state, choose the first enabled event as currentEvent, hide the other events, and
 * then let each script update itself. The hero flag is stored so that a newly chosen event
 * receives it.
 */
namespace BravelandOnline
{
    using System.Collections.Generic;
    using LitJson;
    using PPTech;
    using UnityEngine;

    /// <summary>
    /// Спот на миркарте.
    /// </summary>
    public class Node : MonoBehaviour
    {
        /// <summary>
        /// Default for the "enabled" setting when the settings hold no stored value.
        /// </summary>
        public bool startEnabled;
        [HideInInspector]
        public PPButtonBase button;
        /// <summary>
        /// Spots this one links to. Awake creates a straight Road child for each non-null entry
        /// that has no existing child road from here to it.
        /// </summary>
        public Node[] connections;
        public bool isStartNode;
        /// <summary>
        /// When this spot is disabled but activatorNode is enabled, isEnabled switches this spot on
        /// and stores that. Enabling can therefore spread along a chain of activators.
        /// </summary>
        public Node activatorNode;
        public PPOpacityController icons;
        /// <summary>
        /// Inverts icon opacity relative to the spot. With hideIcons set, icons are opaque while
        /// the spot is hidden and transparent while it is shown.
        /// </summary>
        public bool hideIcons;
        protected PPSprite _sprite;
        /// <summary>
        /// Kept in GetComponentsInChildren order. That order decides which enabled event becomes
        /// current in RefreshEvents.
        /// </summary>
        private NodeEvent[] _events;
        private NodeScript[] _scripts;
        /// <summary>
        /// Shared by config and configW. It stays null until Configure runs or configW is first
        /// read.
        /// </summary>
        private JObject _config;
        private bool _hasHero;
        private WorldMapOpacityController _opacityController;

        /// <summary>
        /// roads is created here, before Awake, so it is never null on an instance.
        /// </summary>
        public Node()
        {
            roads = new Dictionary<Node, Road>();
        }

        public bool isActive { get; private set; }
        public WorldMap map { get; set; }
        public Dictionary<Node, Road> roads { get; private set; }
        public Dictionary<string, NodeEvent> events { get; private set; }
        public Dictionary<string, NodeScript> scripts { get; private set; }
        public int? distance { get; set; }
        public NodeEvent currentEvent { get; set; }

        /// <summary>
        /// Активен ли спот.
        /// </summary>
        /// <remarks>
        /// Записывает JValue в конфиг если надо.
        /// </remarks>
        public virtual bool isEnabled
        {
            // Reads the stored flag, or startEnabled when none is stored. If that is false but the
            // activator is enabled, true is written into configW, so later reads stay true even if
            // the activator is disabled again. The activator check recurses up the activator
            // chain.
            get
            {
                bool value = config.Bool("enabled", startEnabled);
                if (!value && activatorNode && activatorNode.isEnabled)
                {
                    value = true;
                    configW["enabled"] = value;
                }

                return value;
            }

            set
            {
                configW["enabled"] = value;
            }
        }

        /// <summary>
        /// Настройки спота (пишущий вариант).
        /// </summary>
        public JObject configW
        {
            // Binds _config lazily to the object that EnsureObject returns for "nodes" and then
            // this GameObject's name in the current player's world-map data, so writes go into
            // player data. After the first call, config returns the same object.
            get
            {
                return _config ??
                       (_config = Core.Player.current.worldMapData.EnsureObject("nodes").EnsureObject(this.name));
            }
        }

        /// <summary>
        /// Настройки спота (читающий вариант).
        /// </summary>
        public JObject config
        {
            // Returns _config without creating it, so it is null until Configure or configW has
            // run.
            get
            {
                return _config;
            }
        }
        #region Methods

        /// <summary>
        /// Must run after Awake, because it walks _events and _scripts. Each event receives the
        /// object under "events" keyed by its name, and each script the object under "scripts"
        /// keyed by its name. If a section is missing, the Configure methods of those events or
        /// scripts are not called.
        /// </summary>
        public void Configure(JObject config)
        {
            _config = config;
            JObject evData = config.Object("events");
            if (evData != null)
                for (int i = 0; i < _events.Length; i++)
                {
                    NodeEvent ev = _events[i];
                    JObject data = evData.Object(ev.name);
                    ev.Configure(data);
                }
            JObject scriptData = config.Object("scripts");
            if (scriptData != null)
                for (int i = 0; i < _scripts.Length; i++)
                {
                    NodeScript script = _scripts[i];
                    JObject data = scriptData.Object(script.name);
                    script.Configure(data);
                }
        }

        /// <summary>
        /// Applies spot opacity, chooses the current event, hides every other event and activates
        /// each script. A script acts only on its first Activate.
        /// </summary>
        public void Activate()
        {
            SetActive(isEnabled);
            RefreshEvents();

            foreach (KeyValuePair<string, NodeEvent> pair in events)
                if (pair.Value != currentEvent)
                    pair.Value.SetActive(false);

            for (int i = 0; i < _scripts.Length; i++)
            {
                _scripts[i].Activate();
            }
        }

        /// <summary>
        /// Unlike Activate, this sets every event's visibility explicitly, so currentEvent is shown
        /// again. Scripts are refreshed, which affects only scripts that were already activated.
        /// </summary>
        public void Refresh()
        {
            SetActive(isEnabled);
            RefreshEvents();

            for (int i = 0; i < _events.Length; i++)
            {
                NodeEvent e = _events[i];
                e.SetActive(e == currentEvent);
            }

            for (int i = 0; i < _scripts.Length; i++)
            {
                _scripts[i].Refresh();
            }
        }

        /// <summary>
        /// Re-picks properties based on flags and config.
        /// </summary>
        /// <returns>True iff state has changed.</returns>
        private bool RefreshEvents()
        {
            // A disabled spot gets no event. Otherwise the first enabled event in child order
            // wins; for example, with events [A disabled, B enabled, C enabled], B becomes
            // current.
            NodeEvent newEvent = null;
            if (isEnabled)
                foreach (NodeEvent e in _events)
                    if (e.isEnabled)
                    {
                        newEvent = e;
                        break;
                    }

            // The spot sprite is replayed even when the event does not change.
            if (_sprite)
                _sprite.Play(ResolveSpotSprite(newEvent));

            if (newEvent == currentEvent)
                return false;

            // The old event is hidden and loses the hero before the new one is shown and given the
            // stored hero flag.
            if (currentEvent != null)
            {
                currentEvent.SetActive(false);
                currentEvent.SetHasHero(false);
            }

            currentEvent = newEvent;

            if (currentEvent != null)
            {
                currentEvent.SetActive(true);
                currentEvent.SetHasHero(_hasHero);
            }

            return true;
        }

        /// <summary>
        /// With no current event the sprite name falls back to "spot_common"; otherwise the event
        /// supplies its own name.
        /// </summary>
        protected virtual string ResolveSpotSprite(NodeEvent e)
        {
            return e ? e.GetSpotSprite() : "spot_common";
        }
        #endregion

        /// <summary>
        /// Looks the name up in the dictionary built in Awake and returns null for unknown names.
        /// </summary>
        public NodeScript FindScript(string scriptName)
        {
            NodeScript script;
            if (!scripts.TryGetValue(scriptName, out script))
            {
                return null;
            }

            return script;
        }

        public NodeEvent FindEvent(string eventName)
        {
            NodeEvent ev;
            if (!events.TryGetValue(eventName, out ev))
            {
                return null;
            }

            return ev;
        }

        #region MonoBehaviour

        /// <summary>
        /// Runs before Configure. Anything that reaches configW through an event or script relies
        /// on the node links set here.
        /// </summary>
        private void Awake()
        {
            button = GetComponent<PPButtonBase>();
            _events = GetComponentsInChildren<NodeEvent>();
            _scripts = GetComponentsInChildren<NodeScript>();
            _sprite = GetComponent<PPSprite>();

            // A spot with its own sprite gets a WorldMapOpacityController attached to that sprite,
            // so SetActive can change the sprite's opacity.
            if (_sprite)
            {
                _sprite.Play(ResolveSpotSprite(null));

                _opacityController = gameObject.AddComponent<WorldMapOpacityController>();

                _sprite.opacityController = _opacityController;
            }

            scripts = new Dictionary<string, NodeScript>(_scripts.Length);
            for (int i = 0; i < _scripts.Length; i++)
            {
                NodeScript cs = _scripts[i];
                cs.node = this;
                // Keyed by GameObject name. A later child with the same name replaces the earlier
                // one here but stays in _scripts.
                scripts[cs.name] = cs;
            }

            events = new Dictionary<string, NodeEvent>(_events.Length);
            for (int i = 0; i < _events.Length; i++)
            {
                NodeEvent ev = _events[i];
                ev.node = this;
                events[ev.name] = ev;
            }

            var existingRoads = GetComponentsInChildren<Road>();
            foreach (var to in connections)
            {
                if (to == null)
                {
                    continue;
                }

                bool exists = false;
                // An existing child road with the same from and to prevents a duplicate from being
                // generated.
                for (int i = existingRoads.Length - 1; i >= 0; i--)
                {
                    if (existingRoads[i].from == this && existingRoads[i].to == to)
                    {
                        exists = true;
                        break;
                    }
                }

                if (exists)
                {
                    continue;
                }

                //create road from this node to next node if it's not existed
                GameObject go = new GameObject("Road");
                go.transform.parent = transform;

                var road = go.AddComponent<Road>();
                road.from = this;
                road.to = to;
                // Generated roads are straight and are baked at once, so their path exists before
                // any dots are shown.
                road.isBezier = false;
                road.BakePath();
            }
            // sort through child objects that are not events, search for PPSprite
            float thisOpacity = _opacityController ? _opacityController.startOpacity : 1;
            foreach (Transform child in transform)
            {
                // Event children are skipped because NodeEvent wires its own visuals.
                if (child.GetComponent<NodeEvent>() != null)
                {
                    continue;
                }

                PPSprite s = child.GetComponent<PPSprite>();
                // Only sprites without a controller are attached. The icons controller is created
                // here only when none was assigned.
                if (s != null && s.opacityController == null)
                {
                    if (icons == null)
                    {
                        icons = gameObject.AddComponent<WorldMapOpacityController>();
                        icons.startOpacity = hideIcons ? 1 - thisOpacity : thisOpacity;
                    }

                    s.opacityController = icons;
                }
            }

            if (icons != null)
            {
                icons.opacity = hideIcons ? 1 - thisOpacity : thisOpacity;
            }
        }

        /// <summary>
        /// The spot goes to opacity 1 or 0. The icons take the same value, or the opposite one when
        /// hideIcons is set.
        /// </summary>
        public void SetActive(bool active)
        {
            isActive = active;

            float opacity = active ? 1 : 0;

            //change opacity
            if (_opacityController)
                _opacityController.opacity = opacity;

            if (icons != null)
            {
                icons.opacity = hideIcons ? 1 - opacity : opacity;
            }
        }

        /// <summary>
        /// The flag is stored so that RefreshEvents can pass it to whichever event becomes current
        /// later.
        /// </summary>
        public virtual void SetHasHero(bool hasHero)
        {
            _hasHero = hasHero;

            if (currentEvent != null)
            {
                currentEvent.SetHasHero(_hasHero);
            }
        }

        #endregion
    }
}
