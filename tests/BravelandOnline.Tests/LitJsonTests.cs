using System;
using System.Collections.Generic;
using System.IO;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using Xunit;

public class LitJsonTests
{
    [Fact]
    public void SaveOfNestedDataReadsBackThroughTheGamesOwnReaders()
    {
        var duel = new PlayerPendingDuel { enemyId = 7, win = true, kills = 3, enemyLossFactor = 0.25f };
        var log = new BattleLogAccumulate();
        log.Log(new JObject { { "turn", 1 }, { "text", "a \"quoted\"\nline" } });
        log.Log(new JObject());
        var saved = new DateTime(2024, 5, 1, 12, 30, 0, DateTimeKind.Utc);

        // The shape SaveManager writes: tokens by hand around whole values.
        var text = new StringWriter();
        var w = new JsonWriter(text) { Validate = false };
        w.WriteObjectStart();
        w.WritePropertyName("save");
        JValue.WriteJson(new JObject { { "duel", duel.ToJson() }, { "log", log.Flush() }, { "none", null } }, w);
        w.WritePropertyName("lastTimeSaveUtc");
        JValue.WriteJson(saved, w);
        w.WriteObjectEnd();

        var root = (JObject)JValue.ReadJson(new JsonReader(new StringReader(text.ToString())));
        var back = new PlayerPendingDuel();
        back.FromJson(root.Object("save").Object("duel"));
        Assert.Equal((7, true, false, 3, (float?)0.25f), (back.enemyId, back.win, back.ignoreRating, back.kills, back.enemyLossFactor));
        Assert.Equal(saved, root.DateTimeUtc("lastTimeSaveUtc", DateTime.UtcNow));
        var items = root.Object("save").Array("log");
        Assert.Single(items);
        Assert.Equal("a \"quoted\"\nline", items[0].String("text"));
        Assert.True(root.Object("save").IsNull("none"));
        Assert.Equal(text.ToString(), root.ToJson());

        duel.enemyLossFactor = null;
        back.FromJson(JValue.FromJson(duel.ToJson().ToJson()).Object());
        Assert.Null(back.enemyLossFactor);
    }

    [Fact]
    public void GettersAnswerDefaultsForMissingNullAndOtherTypes()
    {
        var json = (JObject)JValue.FromJson("{\"n\":5,\"big\":3000000000,\"f\":1.5,\"s\":\"x\",\"b\":true,\"nul\":null,\"arr\":[1,\"2\",null]}");
        Assert.Equal((5, 3000000000L, 1.5f, 1, "x", true), (json.Int("n"), json.Long("big"), json.Float("f"), json.Int("f"), json.String("s"), json.Bool("b")));
        Assert.Equal((JValueType.Int, JValueType.Long), (json["n"].ValueType, json["big"].ValueType));
        Assert.Equal((-1, 0, 1f, false, (string)null), (json.Int("missing", -1), json.Int("s"), json.Float("nul", 1f), json["isLimited"].Bool(false), json.String("n")));
        Assert.Null(json.IntOrNull("s"));
        Assert.Equal(5, json.IntOrNull("n"));
        Assert.Equal(DateTime.MinValue, json.DateTimeUtc("s", DateTime.MinValue));
        Assert.Null(json.Object("campaigns").Object("c1").Object("battles"));

        var ints = new List<int>();
        json.Array("arr").Fill(ints, (JValue v, out int i) => { i = v.Int(); return v != null && v.ValueType == JValueType.Int; });
        json.Array("missing").Fill(ints, (JValue v, out int i) => { i = 0; return true; });
        Assert.Equal(new[] { 1 }, ints);
        Assert.Equal(new[] { null, "2", null }, json.Array("arr").ToStringArray());

        var config = new JObject();
        config.EnsureObject("nodes").EnsureObject("n1")["cleared"] = true;
        Assert.True(config.Object("nodes").Object("n1").Bool("cleared"));
        Assert.Same(config.EnsureObject("nodes"), config.EnsureObject("nodes"));
    }

    [Fact]
    public void WrongDocumentsAndCastsThrowForTheCallersCatch()
    {
        Assert.ThrowsAny<Exception>(() => JValue.FromJson("{\"a\":"));
        Assert.Throws<InvalidCastException>(() => (JObject)JValue.FromJson("[1]"));
        Assert.Throws<InvalidCastException>(() => (int)JValue.FromJson("\"5\""));
        Assert.Equal(5L, (long)JValue.FromJson("5"));
        Assert.Throws<ArgumentException>(() => new JObject { { "id", 1 }, { "id", 2 } });
        var w = new JsonWriter(new StringWriter());
        w.WriteObjectStart();
        Assert.Throws<InvalidOperationException>(() => w.Write(true));
    }

    [Fact]
    public void LocalDatesReadBackAsLocalAndUtcDatesAsUtc()
    {
        var now = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Local);
        var vars = new JObject { { "timeLastOpenWorldShop", now }, { "unlockTime", now.ToUniversalTime() } };
        var back = JValue.FromJson(vars.ToJson());
        Assert.Equal(now, back.DateTime("timeLastOpenWorldShop"));
        Assert.Equal(now.ToUniversalTime(), back.DateTimeUtc("unlockTime"));
        Assert.Equal(DateTimeKind.Utc, back.DateTimeUtc("timeLastOpenWorldShop").Kind);
        Assert.Equal(now.ToUniversalTime(), back.DateTimeUtc("timeLastOpenWorldShop"));
    }
}
