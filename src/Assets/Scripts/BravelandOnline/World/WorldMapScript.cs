namespace BravelandOnline
{
    using UnityEngine;

    /// <summary>
    /// Скрипт миркарты: корутины, которые ивенты запускают по имени (WorldMapEvent).
    /// </summary>
    public class WorldMapScript : MonoBehaviour
    {
        public WorldMap map { get; set; }
    }
}
