/*
 * Base class for a behaviour below a Node whose effect is switched on or off. Its effective state
 * is the node's enabled flag AND its own "enabled" setting AND the subclass CheckEnabled result.
 * Activate applies that state once. Refresh reapplies it only after activation and only when it
 * has changed, calling SetEnabled. Settings live under "scripts" and the script's name within the
 * node's settings.
 */
namespace BravelandOnline
{
    using LitJson;
    using PPTech;
    using UnityEngine;

    public class NodeScript : MonoBehaviour
    {
        private JObject _config;
        private bool _isActivated;
        private bool _effectiveEnabled;

        public bool startEnabled = true;

        public Node node { get; set; }

        /// <summary>
        /// Активен ли скрипт.
        /// </summary>
        public bool isEnabled
        {
            get
            {
                return config.Bool("enabled", startEnabled);
            }

            set
            {
                // Setting the current value does nothing. A change is stored and applied at once
                // through Refresh.
                if (value == isEnabled)
                    return;
                configW["enabled"] = value;
                Refresh();
            }
        }

        /// <summary>
        /// Настройки скрипта (пишущий вариант).
        /// </summary>
        protected JObject configW
        {
            get
            {
                return _config ??
                       (_config = node.configW.EnsureObject("scripts").EnsureObject(this.name));
            }
        }

        /// <summary>
        /// Настройки скрипта (читающий вариант).
        /// </summary>
        protected JObject config
        {
            get
            {
                return _config;
            }
        }

        public void Activate()
        {
            if (_isActivated)
                return;
            _isActivated = true;
            // The first call always passes the state to SetEnabled, even when it is false, so
            // subclasses start from a known state.
            _effectiveEnabled = node.isEnabled && isEnabled && CheckEnabled();

            SetEnabled(_effectiveEnabled);
        }

        public void Refresh()
        {
            if (!_isActivated)
                return;
            bool newEnabled = node.isEnabled && isEnabled && CheckEnabled();
            // SetEnabled is called only on an actual change, so repeated refreshes do not restart
            // effects.
            if (_effectiveEnabled != newEnabled)
            {
                _effectiveEnabled = newEnabled;
                SetEnabled(_effectiveEnabled);
            }
        }

        public virtual void Configure(JObject config)
        {
            _config = config;
        }

        public virtual void SetEnabled(bool enabled)
        {
        }

        /// <summary>
        /// Subclasses add extra conditions here, such as a player flag.
        /// </summary>
        public virtual bool CheckEnabled()
        {
            return true;
        }
    }
}
