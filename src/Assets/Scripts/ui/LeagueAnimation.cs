/*
 * Stretches a banner background across the screen and fills in the league title and arena text
 * once at Start.
 */
using BravelandOnline.Core;
using PPTech;
using UnityEngine;

namespace BravelandOnline
{
    public class LeagueAnimation : MonoBehaviour
    {
        [SerializeField]
        private PPBackground _background;

        [SerializeField]
        private PPTextMesh _title;

        [SerializeField]
        private PPTextMesh _description;

        public int league { get; set; }

        private void Start()
        {
            var width = (float)Screen.width + 4.0f;
            var layer = gameObject.layer;
            var cameras = Camera.allCameras;

            // Uses the first camera that renders this object's layer; its orthographic width plus
            // 4 replaces the screen width plus 4 when it is larger.
            for (var i = 0; i < cameras.Length; i++)
            {
                if ((cameras[i].cullingMask & (1 << layer)) == 0)
                {
                    continue;
                }

                width = Mathf.Max(width, 2.0f * cameras[i].orthographicSize * cameras[i].aspect + 4.0f);
                break;
            }

            _background.backgroundSize = new Vector2(width, _background.backgroundSize.y);

            // The league is clamped into the table, and the arena number shown is one-based, so
            // league 0 shows arena 1.
            var league2 = Mathf.Clamp(league, 0, Tables.Leagues.Length - 1);
            _title.text = string.Format(RalteNex.Localization.GetMessage("Duels2Popup.League"), Tables.Leagues[league2].GetLocalizedTitle());
            _description.text = string.Format(RalteNex.Localization.GetMessage("LeagueAnimation.Arena"), league2 + 1);
        }
    }
}
