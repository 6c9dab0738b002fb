/*
 * Applies a display resolution change by passing through a dedicated scene and then returning to
 * the scene that asked for it. ChangeResolution stores the target in static fields and loads that
 * scene. Its Start applies the settings, saves the prior ones under the Prev keys, marks the
 * change unconfirmed, and reloads the original scene. Callers then read shouldConfirm to ask the
 * user, and call Confirm or Revert to settle it.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BravelandOnline
{
    public class ChangeResolutionScreen : MonoBehaviour
    {
        private const string SceneName = "change_resolution";
        private const string WidthKey = "VideoOptions.PrevScreenWidth";
        private const string HeightKey = "VideoOptions.PrevScreenHeight";
        private const string FullScreenKey = "VideoOptions.PrevFullScreen";
        private const string ConfirmedKey = "VideoOptions.Confirmed";
        private const string VSyncKey = "VideoOptions.VSync";

        private static int _width;
        private static int _height;
        private static bool _fullScreen;
        private static int _vSync;
        private static int _level;

        public static bool shouldConfirm
        {
            get
            {
                // A missing key counts as confirmed, so confirmation is needed only after Start
                // has saved 0 for a change.
                return PlayerPrefs.GetInt(ConfirmedKey, 1) == 0;
            }
        }

        [Conditional("UNITY_STANDALONE")]
        public static void ConfigureResolution()
        {
        }

        public static void ChangeResolution(int width, int height, bool fullScreen, int vSync)
        {
            _width = width;
            _height = height;
            _fullScreen = fullScreen;
            _vSync = vSync;
            _level = SceneManager.GetActiveScene().buildIndex;
            SceneManager.LoadScene(SceneName);
        }

        public static void Confirm()
        {
            PlayerPrefs.SetInt(ConfirmedKey, 1);
            PlayerPrefs.SetInt(VSyncKey, _vSync);
            PlayerPrefs.Save();
        }

        public static void Revert()
        {
            PlayerPrefs.SetInt(ConfirmedKey, 1);
            ChangeResolution(
                PlayerPrefs.GetInt(WidthKey),
                PlayerPrefs.GetInt(HeightKey),
                PlayerPrefs.GetInt(FullScreenKey) != 0,
                PlayerPrefs.GetInt(VSyncKey, 1));
        }

        IEnumerator Start()
        {
            yield return null;

            // In full screen the monitor's current mode is compared; in a window, the window's own
            // size is used.
            var cur = Screen.fullScreen ? Screen.currentResolution : new Resolution { width = Screen.width, height = Screen.height };

            // A zero width or height means no change is pending, for example when this scene is
            // opened directly, so it only reloads scene _level.
            if (_width != 0 && _height != 0)
            {
                if (cur.width != _width || cur.height != _height || Screen.fullScreen != _fullScreen || QualitySettings.vSyncCount != _vSync)
                {
                    // If the target matches the saved previous settings, this is a Revert. It is
                    // marked confirmed, and the saved values are kept rather than overwritten with
                    // the settings being undone.
                    if (_width == PlayerPrefs.GetInt(WidthKey) && _height == PlayerPrefs.GetInt(HeightKey) && _fullScreen == (PlayerPrefs.GetInt(FullScreenKey) != 0) && _vSync == PlayerPrefs.GetInt(VSyncKey, 1))
                    {
                        PlayerPrefs.SetInt(ConfirmedKey, 1);
                    }
                    else
                    {
                        PlayerPrefs.SetInt(WidthKey, cur.width);
                        PlayerPrefs.SetInt(HeightKey, cur.height);
                        PlayerPrefs.SetInt(FullScreenKey, Screen.fullScreen ? 1 : 0);
                        PlayerPrefs.SetInt(VSyncKey, QualitySettings.vSyncCount);
                        PlayerPrefs.SetInt(ConfirmedKey, 0);
                    }
                    PlayerPrefs.Save();

                    Screen.SetResolution(_width, _height, _fullScreen, cur.refreshRate);
                    QualitySettings.vSyncCount = _vSync;
                    // Waiting one frame gives the new mode a frame before the original scene is
                    // loaded again.
                    yield return null;
                }
            }

            SceneManager.LoadScene(_level);
        }
    }
}
