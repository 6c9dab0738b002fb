/*
 * A WorldMap with a cooldown popup prototype. Its current is null while another kind of map is
 * current.
 */
namespace BravelandOnline
{
    /// <summary>
    /// Миркарта приключений.
    /// </summary>
    public class AdventureWorldMap : WorldMap
    {
        public NodeEventCooldownPopup nodeEventCooldownPrototype;

        public new static AdventureWorldMap current
        {
            get { return WorldMap.current as AdventureWorldMap; }
        }
    }
}
