// Stand-in for the GameAnalytics SDK's Setup.Game: a game of a studio on the analytics account, by name.
namespace GameAnalyticsSDK.Setup
{
    public class Game
    {
        public string Name { get; private set; }

        public Game(string name)
        {
            Name = name;
        }
    }
}
