/*
 * Checks the RalteNex utility layer on its own: singleton access, localization and time
 * formatting, number declension, hex direction geometry, the event type and a first-match binary
 * search.
 */
using System.Collections.Generic;
using System.Linq;
using RalteNex;
using UnityEngine;
using Xunit;

public class RalteNexTests
{
    public RalteNexTests()
    {
        // xUnit builds a new instance for each test, so this reset runs before every one and the
        // scene starts empty, which the TimeManager count relies on.
        EngineHost.Reset();
    }

    [Fact]
    public void SingletonsReachTheSameObjectUnderEitherName()
    {
        // The same object comes back through the type's own accessor and through the generic base.
        Assert.Same(PlatformExtrasManager.current, GlobalSingleton<PlatformExtrasManager>.current);

        // A behaviour singleton is the one standing in the scene, found before it woke.
        var placed = new GameObject("Field").AddComponent<FieldPlaceables>();
        Assert.Same(placed, SingletonBehaviour<FieldPlaceables>.current);
        Assert.Same(placed, FieldPlaceables.current);

        // An automatic one is made when the scene has none, once.
        var time = AutoSingletonBehaviour<TimeManager>.current;
        Assert.NotNull(time);
        Assert.Same(time, TimeManager.current);
        // Only one TimeManager exists after two accesses, so the second access reused the first.
        Assert.Single(Object.FindObjectsOfType(typeof(TimeManager)));
    }

    [Fact]
    public void LocalizationFormatsItsStringsAndShowsAMissingKey()
    {
        Assert.Equal(SystemLanguage.English, Localization.currentLocale);
        Assert.Equal("en", Localization.GetLocaleCode(Localization.currentLocale));
        // A language with no code gives null rather than a fallback code.
        Assert.Null(Localization.GetLocaleCode(SystemLanguage.Japanese));
        Assert.Equal("diamonds", "Common.DiamondGenitive".Localize());
        // The argument is filled into the localized pattern: 5 gives "5 min".
        Assert.Equal("5 min", Localization.GetMessageFormat("Utilities.Minutes", 5));
        // A missing key comes back as the key itself, while TryGetMessage reports false for it.
        Assert.Equal("No.Such.Key", Localization.GetMessage("No.Such.Key"));
        string message;
        Assert.False(Localization.TryGetMessage("No.Such.Key", out message));
        // Only the largest unit is kept: 2 * 3600 + 59 = 7259 seconds shows as "2 h" and the 59
        // seconds are dropped.
        Assert.Equal("2 h", Utilities.MakeTimeOneComponent(2 * 3600 + 59));
        // 3665 seconds is 1 h, 1 min and 5 s, with minutes and seconds padded to two digits.
        Assert.Equal("1:01:05", Utilities.MakeTime(3665));
    }

    /// <summary>
    /// The form follows the last digit: 1 and 21 take the first form, 2 to 4 the second, and 0, 5
    /// and up the third, while 11 to 14, and 111, take the third whatever their last digit.
    /// </summary>
    [Theory]
    [InlineData(1, "one"), InlineData(21, "one")]
    [InlineData(2, "few"), InlineData(4, "few")]
    [InlineData(0, "many"), InlineData(5, "many"), InlineData(11, "many"), InlineData(14, "many"), InlineData(111, "many")]
    public void DeclineTakesTheFormOfTheNumber(int value, string form)
    {
        Assert.Equal(form, value.Decline("one", "few", "many"));
    }

    [Fact]
    public void DeclineWithCompoundFormsKeepsThemForNumbersAboveTwenty()
    {
        // The five-form overload keeps the short version's choices for 1, 3 and 12, but above
        // twenty a number ending in 1 (31) takes the fourth form and one ending in 2 to 4 (24) the
        // fifth.
        Assert.Equal("day", PPText.Decline(1, "day", "days2", "days", "days21", "days22"));
        Assert.Equal("days2", PPText.Decline(3, "day", "days2", "days", "days21", "days22"));
        Assert.Equal("days21", PPText.Decline(31, "day", "days2", "days", "days21", "days22"));
        Assert.Equal("days22", PPText.Decline(24, "day", "days2", "days", "days21", "days22"));
        Assert.Equal("days", PPText.Decline(12, "day", "days2", "days", "days21", "days22"));
    }

    [Fact]
    public void HexDirectionsGoRoundTheTileAndGiveBattleDistances()
    {
        var d = Utilities.Directions;
        Assert.Equal(6, d.Length);
        for (int i = 0; i < 6; i++)
        {
            // Opposite directions cancel; neighbouring directions are neighbours of each other (the perimeter walk).
            Assert.Equal(IntVector2.zero, d[i] + d[(i + 3) % 6]);
            Assert.Contains(d[(i + 1) % 6] - d[i], d);
        }
        // Right is +x, up-right is (1, 1): rows shift so that x and y grow together along a diagonal.
        Assert.Equal(new IntVector2(1, 0), d[0]);
        Assert.Equal(new IntVector2(1, 1), d[1]);

        // Steps over the directions give the hex distance the battle measures.
        var map = new UtilityMap(9, 9);
        var start = new IntVector2(4, 4);
        // The start is marked by hand and keeps its initial value, which the distances count from.
        map.map[4, 4].marked = true;
        map.queue.Enqueue(start);
        while (map.queue.Count > 0)
        {
            var p = map.queue.Dequeue();
            foreach (var dir in d)
            {
                var n = p + dir;
                // Tiles off the map or already marked are skipped; marking on enqueue keeps each
                // tile's first, shortest distance.
                if (n.x < 0 || n.y < 0 || n.x >= 9 || n.y >= 9 || map.map[n.x, n.y].marked)
                    continue;
                map.map[n.x, n.y].marked = true;
                map.map[n.x, n.y].value = map.map[p.x, p.y].value + 1;
                map.queue.Enqueue(n);
            }
        }
        // (6, 6) is two up-right steps; (6, 2), two right and two down, needs 4 because no single
        // step raises x while lowering y; (3, 6), one left and two up, needs 3.
        Assert.Equal(2, map.map[6, 6].value);
        Assert.Equal(4, map.map[6, 2].value);
        Assert.Equal(3, map.map[3, 6].value);

        // The extended directions cover both rings once.
        var extended = Utilities.DirectionsExtended.SelectMany(x => x).ToList();
        // The 18 distinct offsets are the 6 neighbours plus the 12 tiles of the second ring.
        Assert.Equal(18, extended.Distinct().Count());
        // Offsets are added to the centre (4, 4), which keeps them inside the 9 by 9 map.
        Assert.All(extended, o => Assert.InRange(map.map[4 + o.x, 4 + o.y].value, 1, 2));
    }

    [Fact]
    public void EventFiresItsListenersAndRemovedOnesNoMore()
    {
        var fired = new List<string>();
        var onChange = new RalteNex.Event<int>();
        System.Action<int> once = null;
        // This listener removes itself during Fire, yet the later listener still gets value 1, and
        // only that one runs for 2.
        once = v => { fired.Add("once " + v); onChange.RemoveListener(once); };
        onChange.AddListener(once);
        onChange.AddListener(v => fired.Add("each " + v));
        onChange.Fire(1);
        onChange.Fire(2);
        Assert.Equal(new[] { "once 1", "each 1", "each 2" }, fired);
        // After RemoveAllListeners the fire of 3 adds nothing.
        onChange.RemoveAllListeners();
        onChange.Fire(3);
        Assert.Equal(3, fired.Count);

        // The parameterless event follows the same add, fire and remove rules.
        var plain = new RalteNex.Event();
        int count = 0;
        System.Action listener = () => count++;
        plain.AddListener(listener);
        plain.Fire();
        plain.RemoveListener(listener);
        plain.Fire();
        Assert.Equal(1, count);
    }

    [Fact]
    public void BinarySearchFirstFindsTheFirstEqualOrWhereItWouldGo()
    {
        var tiers = new[] { 0, 1, 1, 1, 3 };
        // The comparer is negative, zero or positive as item is below, equal to or above the value
        // sought.
        BinarySearchComparer<int, int> compare = (item, value) => item - value;
        // With three equal 1s the first index, 1, is returned, not just any match.
        Assert.Equal(1, tiers.BinarySearchFirst(1, compare));
        // A missing value gives the complement of its insertion point: 2 belongs before the 3 at
        // index 4, so ~4; 4 belongs past the end, so ~5, the length.
        Assert.Equal(~4, tiers.BinarySearchFirst(2, compare));
        Assert.Equal(~5, tiers.BinarySearchFirst(4, compare));
    }
}
