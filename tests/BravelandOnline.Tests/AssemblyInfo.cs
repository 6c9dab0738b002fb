using Xunit;

// The engine stand-in is one process-wide world (objects, time, scenes): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The player's data folder for the whole run: the game's save manager keeps the folder it first sees, as Unity's
// persistentDataPath doesn't change while a game runs.
static class TestData
{
    public static readonly string Folder = System.IO.Directory.CreateTempSubdirectory("braveland").FullName;
}
