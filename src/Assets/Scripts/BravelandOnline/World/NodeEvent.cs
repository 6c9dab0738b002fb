/*
 * Base component for an event placed on a world-map spot. It reads its enabled flag from the
 * spot's settings under "events" and its own name, controls its visuals' opacity, and offers
 * virtual hooks that subclasses override: Fire, ProcessNotification, GetAdventureBattleInfo,
 * SetHasHero and GetSpotSprite. Node sets the node property in its Awake and supplies settings
 * through Configure, and configW depends on node being set. Awake gathers opacity-driven children
 * under one controller so that SetActive can change all of them at once.
 */
namespace BravelandOnline
{
    using System.Collections;
    using LitJson;
    using PPTech;
    using UnityEngine;

    /// <summary>
    /// Инстанс ивента на споте.
    /// </summary>
    [SelectionBase]
    public class NodeEvent : MonoBehaviour
    {
        public bool isBlocking;
        public bool isPassable;
        public PPOpacityController visuals;
        /// <summary>
        /// Keeps the event visible while another event is current, as long as this one is enabled.
        /// </summary>
        public bool visibleWhenNotActive;
        public bool invertVisibility;

        private JObject _config;
        public bool startEnabled = true;

        public static NodeEvent current { get; set; }
        public Node node { get; set; }
        public bool isVisible { get; private set; }
        public bool stopExecution { get; set; }

        public virtual bool isAutoActivated
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Активен ли ивент.
        /// </summary>
        public bool isEnabled
        {
            get
            {
                // Falls back to startEnabled when the settings hold no "enabled" value.
                return config.Bool("enabled", startEnabled);
            }

            set
            {
                configW["enabled"] = value;
            }
        }

        /// <summary>
        /// Настройки ивента (пишущий вариант).
        /// </summary>
        public JObject configW
        {
            get
            {
                // Creates or reuses the object under "events" and this event's name inside the
                // node's writable settings, then caches it in _config.
                return _config ??
                       (_config = node.configW.EnsureObject("events").EnsureObject(this.name));
            }
        }

        /// <summary>
        /// Настройки ивента (читающий вариант).
        /// </summary>
        public JObject config
        {
            get
            {
                return _config;
            }
        }

        /// <summary>
        /// Вычисляет данные для боя на ПвЕ споте.
        /// </summary>
        /// <returns>Данные для боя на ПвЕ споте.</returns>
        public virtual AdventureBattleInfo GetAdventureBattleInfo()
        {
            // The base class returns an empty default value.
            return default(AdventureBattleInfo);
        }

        public virtual void Configure(JObject config)
        {
            _config = config;
        }

        /// <summary>
        /// The base returns null instead of a coroutine. Subclasses return the coroutine that runs
        /// the event.
        /// </summary>
        public virtual IEnumerator Fire()
        {
            return null;
        }

        public virtual IEnumerator ProcessNotification(JValue notification)
        {
            return null;
        }

        public virtual void SetActive(bool active)
        {
            // The event is visible when active, or when visibleWhenNotActive is set and the event
            // is enabled; invertVisibility then flips the result. For example, an inactive event
            // with visibleWhenNotActive set, enabled and not inverted is visible.
            isVisible = (active || (visibleWhenNotActive && isEnabled)) ^ invertVisibility;

            if (visuals != null)
                visuals.opacity = isVisible ? 1 : 0;
        }

        public virtual void SetHasHero(bool hasHero)
        {
        }

        /// <summary>
        /// Name of the spot sprite that Node plays while this event is current.
        /// </summary>
        public virtual string GetSpotSprite()
        {
            return "spot_active";
        }

        protected virtual void Awake()
        {
            // Runs only when no visuals controller was assigned. A controller already on this
            // object becomes the shared one; otherwise EnsureOC adds one.
            if (visuals == null)
            {
                //create an OC for renderers, etc, because they are deactivated at start
                //and self will not register controller
                //so if node will "turn on" we'll not see anything

                //create controller for every PPsprite, emitter, component of opacity controller
                PPSprite[] pps = GetComponentsInChildren<PPSprite>();
                ParticleReference[] pr = GetComponentsInChildren<ParticleReference>();
                PPOpacityController[] poc = GetComponentsInChildren<PPOpacityController>();

                if (pps.Length > 0 || pr.Length > 0 || poc.Length > 0)
                {
                    PPOpacityController oc = gameObject.GetComponent<PPOpacityController>();

                    // For sprites, EnsureOC runs before the check, so a controller exists whenever
                    // there is at least one sprite.
                    for (int i = 0; i < pps.Length; i++)
                    {
                        EnsureOC(ref oc);

                        if (pps[i].opacityController != null)
                            continue;

                        pps[i].opacityController = oc;
                    }

                    for (int i = 0; i < pr.Length; i++)
                    {
                        if (pr[i].opacityController != null)
                            continue;
                        EnsureOC(ref oc);

                        pr[i].opacityController = oc;
                    }

                    for (int i = 0; i < poc.Length; i++)
                    {
                        // The shared controller is skipped so that it is not attached to itself.
                        if (poc[i].opacityController != null || poc[i] == oc)
                            continue;
                        EnsureOC(ref oc);
                        poc[i].opacityController = oc;
                    }

                    // visuals can still be null here if every component found already had a
                    // controller and this object has none.
                    visuals = oc;
                }
            }
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Adds a WorldMapOpacityController only when oc is null. Passing oc by ref lets all the
        /// Awake loops share the same instance.
        /// </summary>
        private void EnsureOC(ref PPOpacityController oc)
        {
            if (oc == null)
            {
                oc = gameObject.AddComponent<WorldMapOpacityController>();
            }
        }
    }
}
