namespace BravelandOnline.Metadata
{
    /// <summary>
    /// Набор юнитов магазина на споте для одной фракции игрока.
    /// </summary>
    [System.Serializable]
    public class BigInfoCreature
    {
        public CreatureFaction faction;
        public InfoCreature[] creature;
    }
}
