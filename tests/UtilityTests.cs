/*
 * Unit tests for the app's helper code: Calculation's version, percent, size, colour, date,
 * query-string and MD5 helpers, the uList cursor, BufferPool, ZipUtils, UtilTools, and the request
 * models and helpers behind ServerConnector. Most tests call one static helper with fixed inputs
 * and compare the result with an exact expected value. The constructor fixes the culture so that
 * number and date text do not depend on the machine's locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("app")]
public class UtilityTests
{
    public UtilityTests()
    {
        // The expected strings such as "1.5 KB" use a dot as the decimal separator, so the
        // invariant culture keeps formatting and parsing the same on any locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    }

    // ---------------------------------------------------------------- Calculation

    [Theory]
    [InlineData("1.2.8", false)]
    [InlineData("1.2.7", false)]
    [InlineData("1.2.9", true)]
    [InlineData("1.3.0", true)]
    [InlineData("1.10.0", true)]
    [InlineData("1.1.99", false)]
    [InlineData("2.0.0", true)]
    [InlineData("0.9.9", false)]
    [InlineData("1.x.9", false)]
    public void CheckVersionUpdateComparesAgainstBuild(string latest, bool expected)
    {
        // The build version is 1.2.8. The parts are compared as numbers, so "1.10.0" is newer even
        // though it sorts lower as text, and an unreadable part such as "x" gives false rather
        // than throwing.
        Assert.Equal(expected, Calculation.checkVersionUpdate(latest));
    }

    [Theory]
    [InlineData("1.3")]
    [InlineData("1.2.9.1")]
    public void CheckVersionUpdateRejectsOtherThanThreeParts(string latest)
    {
        // Only a part count other than three throws, and it throws a plain Exception with this
        // exact message.
        var ex = Assert.Throws<Exception>(() => Calculation.checkVersionUpdate(latest));
        Assert.Equal("version format error!!", ex.Message);
    }

    [Fact]
    public void BuildSettingsSplitsAppVersion()
    {
        Assert.Equal(BuildSettings.APP_VERSION,
            string.Join(".", BuildSettings.MAJOR_VERSION, BuildSettings.MINOR_VERSION, BuildSettings.PATCH_VERSION));
        // APP_VERSION is the three parts joined with dots, and the patch part is 8, which the
        // version cases above depend on.
        Assert.Equal(8, BuildSettings.PATCH_VERSION);
    }

    [Theory]
    [InlineData(3f, 4f, 75f)]
    [InlineData(0f, 0f, 0f)]
    [InlineData(5f, 0f, 0f)]
    [InlineData(150f, 100f, 100f)]
    [InlineData(-1f, 4f, -25f)]
    public void GetAveragePercentHandlesNaNAndCap(float number, float total, float expected)
    {
        // Percent is number / total * 100: 3 of 4 gives 75. A zero total gives 0 instead of NaN,
        // 150 of 100 is capped at 100, and -1 of 4 stays at -25 with no lower bound.
        Assert.Equal(expected, Calculation.GetAveragePercent(number, total));
    }

    [Theory]
    [InlineData(0f, 1, "0.0 B")]
    [InlineData(500f, 1, "500.0 B")]
    [InlineData(1536f, 1, "1.5 KB")]
    [InlineData(-1536f, 1, "-1.5 KB")]
    [InlineData(3f * 1024 * 1024, 2, "3.00 MB")]
    [InlineData(999.96f, 1, "1.0 KB")]
    [InlineData(1023.99f * 1024, 1, "1.0 MB")]
    public void SizeSuffixPicksUnitAndBumpsOnRounding(float value, int places, string expected)
    {
        // The unit is chosen before rounding and moves up one step if the rounded value reaches
        // 1024: 999.96 B is under 1024, but 1023.99 KB rounds to 1024.0 KB and becomes "1.0 MB".
        // 999.96 B with one place gives "1.0 KB". Negative values keep their sign and use the unit
        // of their magnitude.
        Assert.Equal(expected, Calculation.SizeSuffix(value, places));
    }

    [Theory]
    [InlineData("#0F546B", 0x0F, 0x54, 0x6B, 0xFF)]
    [InlineData("741D00FF", 0x74, 0x1D, 0x00, 0xFF)]
    [InlineData("0x11223380", 0x11, 0x22, 0x33, 0x80)]
    [InlineData("#1122334", 0x11, 0x22, 0x33, 0xFF)]
    public void HexToColorReadsAlphaOnlyFromEightDigits(string hex, int r, int g, int b, int a)
    {
        Color c = Calculation.HexToColor(hex);
        // Channels are compared as 0 to 255 integers, rounding each float back, so small float
        // errors do not fail the test.
        Assert.Equal(new[] { r, g, b, a }, new[] { c.r, c.g, c.b, c.a }.Select(v => (int)Math.Round(v * 255)).ToArray());
    }

    [Theory]
    [InlineData("2020-01-01", "2019-06-01", 0)]
    [InlineData("2020-01-01", "2019-01-01", 1)]
    [InlineData("2021-03-01", "2018-01-01", 3)]
    public void GetYearPassCountsWholeYears(string newer, string older, int expected)
    {
        // Only whole years count: 2019-06-01 to 2020-01-01 is 0, while 2018-01-01 to 2021-03-01 is
        // 3.
        Assert.Equal(expected, Calculation.GetYearPass(DateTime.Parse(newer, CultureInfo.InvariantCulture), DateTime.Parse(older, CultureInfo.InvariantCulture)));
    }

    [Fact]
    public void GetYearPassThrowsWhenOrderIsReversed()
    {
        // The newer date comes first; passing the older one first throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => Calculation.GetYearPass(new DateTime(2019, 1, 1), new DateTime(2020, 1, 1)));
    }

    [Fact]
    public void GetDayPassCountsAMonthApart()
    {
        var older = new DateTime(2020, 1, 1, 10, 0, 0);
        var newer = new DateTime(2020, 2, 1, 12, 0, 0);
        // From 10:00 on 1 January to 12:00 on 1 February is 31 days and 2 hours, which is 31 ×
        // 86400 + 7200 = 2,683,800 seconds; GetDayPass keeps the 31 whole days.
        Assert.Equal(31 * 86400 + 7200, Calculation.SecondsBetweenTwoDateTime(older, newer));
        Assert.Equal(31, Calculation.GetDayPass(older, newer));
    }

    [Fact]
    public void ServerTimeRoundTripsTodayIsoString()
    {
        string iso = Calculation.GetTodayISOString();
        DateTime parsed = Calculation.ServerTimeToDateTime(iso);
        // The round trip uses the exact pattern with milliseconds and a trailing Z, so the parser
        // has to accept what GetTodayISOString writes.
        Assert.Equal(iso, parsed.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
        Assert.True(Math.Abs((DateTime.UtcNow - parsed).TotalMinutes) < 1);
        // Whitespace around the string is trimmed before parsing.
        Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9, 123), Calculation.ServerTimeToDateTime(" 2020-05-06T07:08:09.123Z "));
    }

    [Theory]
    [InlineData("")]
    [InlineData("2020-05-06")]
    [InlineData("2020-05-06T07:08:09Z")]
    [InlineData("garbage")]
    public void ServerTimeToDateTimeGivesDefaultForBadInput(string input)
    {
        // Anything not in the full pattern, including a date alone or a time without milliseconds,
        // gives default(DateTime) instead of throwing.
        Assert.Equal(default(DateTime), Calculation.ServerTimeToDateTime(input));
    }

    [Theory]
    [InlineData(false, "s=x&n=7&l[]=p&l[]=q&i[]=1&i[]=2")]
    [InlineData(true, "s=x&n=7&l=%5B%22p%22%2C%22q%22%5D&i=[1,2]")]
    public void SerializeDictionaryToStringWritesListsPerMode(bool restful, string expected)
    {
        var data = new Dictionary<string, object>
        {
            { "s", "x" },
            { "n", 7 },
            { "l", new List<string> { "p", "q" } },
            { "i", new List<int> { 1, 2 } },
            { "dropped", true },
        };
        // In the plain mode each list item becomes a separate key[]=value pair. In restful mode a
        // string list is written as URL-encoded JSON and an int list as a bare [1,2]. In both
        // modes the bool entry is left out and the other keys keep their insertion order.
        Assert.Equal(expected, Calculation.SerializeDictionaryToString(data, restful));
    }

    [Theory]
    [InlineData("", "d41d8cd98f00b204e9800998ecf8427e")]
    [InlineData("abc", "900150983cd24fb0d6963f7d28e17f72")]
    [InlineData("中文", "a7bac2239fcdcb3a067903d8077c4a07")]
    public void Md5SumIsLowercaseHex(string input, string expected)
    {
        // The digest is lowercase hex, and "中文" is hashed from its encoded bytes.
        Assert.Equal(expected, Calculation.Md5Sum(input));
    }

    // ---------------------------------------------------------------- uList

    [Fact]
    public void UListClampsCursorIntoRange()
    {
        var list = new uList<string> { "a", "b", "c" };
        // Out-of-range indices are clamped: 10 becomes the last index, 2, and -5 becomes 0.
        list.CurrentIndex = 10;
        Assert.Equal(2, list.CurrentIndex);
        Assert.Equal("c", list.Current);
        list.CurrentIndex = -5;
        Assert.Equal(0, list.CurrentIndex);
        Assert.Equal("a", list.Current);
    }

    [Theory]
    [InlineData(0, true, false)]
    [InlineData(1, true, true)]
    [InlineData(2, false, true)]
    public void UListChecksNeighbours(int index, bool hasNext, bool hasPrevious)
    {
        var list = new uList<string> { "a", "b", "c" };
        list.CurrentIndex = index;
        // CheckNext is false only at the last index and CheckPrevious false only at index 0.
        Assert.Equal(hasNext, list.CheckNext);
        Assert.Equal(hasPrevious, list.CheckPrevious);
    }

    [Fact]
    public void UListMovesAndStopsAtEnds()
    {
        var list = new uList<string> { "a", "b", "c" };
        // A new list starts at index 0, so the first MoveNext returns "b"; at the end MoveNext
        // keeps returning "c", and after a reset MovePrevious stays at "a".
        Assert.Equal("b", list.MoveNext);
        Assert.Equal("c", list.MoveNext);
        Assert.Equal("c", list.MoveNext);
        Assert.Equal("b", list.MovePrevious);
        list.ResetCurrentIndex();
        Assert.Equal("a", list.MovePrevious);
    }

    // ---------------------------------------------------------------- BufferPool

    [Fact]
    public void BufferPoolReusesInactiveObjectsFirstInFirstOut()
    {
        var prefab = Engine.Asset(new GameObject("item"));
        var parent = new GameObject("pool");
        parent.transform.position = new Vector3(1, 2, 3);
        // The pool creates two clones up front, under the parent, inactive and named Clone00 and
        // Clone01.
        var pool = new BufferPool(prefab, parent.transform, 2);

        Assert.Equal(2, parent.transform.childCount);
        var created = new[] { parent.transform.GetChild(0).gameObject, parent.transform.GetChild(1).gameObject };
        Assert.All(created, go => Assert.False(go.activeSelf));
        Assert.Equal(new[] { "Clone00", "Clone01" }, created.Select(g => g.name).ToArray());

        var first = pool.GetObject();
        // The oldest inactive clone is handed out first and made active.
        Assert.Same(created[0], first);
        Assert.True(first.activeSelf);
        first.transform.position = new Vector3(9, 9, 9);
        // Recycling turns the object off and puts it back at the end of the queue, behind the
        // other clone.
        pool.Recycle(first);
        Assert.False(first.activeSelf);

        Assert.Same(created[1], pool.GetObject());
        var again = pool.GetObject();
        Assert.Same(first, again);
        // A reused object is placed back at the parent's position, undoing the move made before it
        // was recycled.
        Assert.Equal(parent.transform.position, again.transform.position);

        // With no inactive object left the pool grows: it creates a new active clone under the
        // same parent, making three children.
        var grown = pool.GetObject();
        Assert.DoesNotContain(grown, created);
        Assert.True(grown.activeSelf);
        Assert.Same(parent.transform, grown.transform.parent);
        Assert.Equal(3, parent.transform.childCount);
    }

    // ---------------------------------------------------------------- ZipUtils

    [Fact]
    public void ZipUtilsExtractsRealZip()
    {
        // Each run uses its own folder under the temp path, so runs do not clash and the folder
        // can be deleted afterwards.
        string dir = Path.Combine(Path.GetTempPath(), "ziptest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string zipPath = Path.Combine(dir, "pack.zip");
        using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
        {
            // One entry sits in a subfolder, to check that extraction creates folders the archive
            // names.
            foreach (var name in new[] { "config", "media/cat.txt" })
                using (var w = new StreamWriter(zip.CreateEntry(name).Open()))
                    w.Write("content of " + name);
        }
        string outDir = Path.Combine(dir, "out");
        bool called = false;

        // The callback gets true once extraction has finished; it has already run when Decompress
        // returns.
        ZipUtils.Decompress(2, zipPath, outDir, ok => called = ok);

        Assert.True(called);
        Assert.Equal("content of config", File.ReadAllText(Path.Combine(outDir, "config")));
        Assert.Equal("content of media/cat.txt", File.ReadAllText(Path.Combine(outDir, "media", "cat.txt")));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ZipUtilsReportsAnArchiveItCannotRead()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ziptest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string zipPath = Path.Combine(dir, "pack.zip");
        File.WriteAllText(zipPath, "not a zip");
        bool? unzipped = null;

        ZipUtils.Decompress(1, zipPath, Path.Combine(dir, "out"), ok => unzipped = ok);

        // A file that is not a zip reaches the callback as false instead of throwing.
        Assert.False(unzipped);
        Directory.Delete(dir, true);
    }

    [Theory]
    [InlineData("", "out", "zipfilePath")]
    [InlineData(null, "out", "zipfilePath")]
    [InlineData("a.zip", "", "exportLocation")]
    public void ZipUtilsRejectsEmptyPaths(string zipPath, string outDir, string param)
    {
        bool called = false;
        // Null or empty paths throw ArgumentNullException naming the bad parameter, before the
        // callback is ever called.
        var ex = Assert.Throws<ArgumentNullException>(() => ZipUtils.Decompress(1, zipPath, outDir, ok => called = true));
        Assert.Equal(param, ex.ParamName);
        Assert.False(called);
    }

    // ---------------------------------------------------------------- UtilTools

    [Fact]
    public void GetUniqueIdIsStoredOnceAndReturnedAgain()
    {
        string key = Constraint.PrefKey.Authorization_unique_id;
        PlayerPrefs.DeleteKey(key);
        string id = UtilTools.GetUniqueID();
        // A newly generated id starts with "CHI-AND-", is at least 36 characters long and is saved
        // to PlayerPrefs, so a second call returns the same value.
        Assert.StartsWith("CHI-AND-", id);
        Assert.True(id.Length >= 36);
        Assert.Equal(id, PlayerPrefs.GetString(key));
        Assert.Equal(id, UtilTools.GetUniqueID());

        PlayerPrefs.SetString(key, "stored-id");
        // An id already stored in PlayerPrefs is returned as is, whatever its form.
        Assert.Equal("stored-id", UtilTools.GetUniqueID());
        PlayerPrefs.DeleteKey(key);
    }

    [Fact]
    public void GetUniqueIdAfterTheAppHasRunForAnHour()
    {
        string key = Constraint.PrefKey.Authorization_unique_id;
        // Advances engine time until Time.time is at least 3600 seconds, so both the stored and
        // the newly generated id paths run an hour into the session.
        Engine.Run(Math.Max(0, 3600 - Time.time));
        PlayerPrefs.SetString(key, "stored-id");
        Assert.Equal("stored-id", UtilTools.GetUniqueID());
        PlayerPrefs.DeleteKey(key);
        Assert.StartsWith("CHI-AND-", UtilTools.GetUniqueID());
        PlayerPrefs.DeleteKey(key);
    }

    [Theory]
    [InlineData(NetworkReachability.NotReachable, false)]
    [InlineData(NetworkReachability.ReachableViaCarrierDataNetwork, true)]
    [InlineData(NetworkReachability.ReachableViaLocalAreaNetwork, true)]
    public void CheckNetworkConnectionFollowsReachability(NetworkReachability reach, bool expected)
    {
        var saved = Application.internetReachability;
        try
        {
            Application.internetReachability = reach;
            // Only NotReachable counts as no connection; carrier data and local network both count
            // as connected.
            Assert.Equal(expected, UtilTools.CheckNetworkConnection());
        }
        finally
        {
            // Reachability is restored even when the assertion fails, so later tests in the shared
            // collection do not see a changed network state.
            Application.internetReachability = saved;
        }
    }

    // ---------------------------------------------------------------- request models and ServerConnector

    [Fact]
    public void AsDictionaryTurnsPublicFieldsIntoStrings()
    {
        var dict = new UserRegisterRequestModel { phone = "138", name = null, dobHidden = true }.AsDictionary();
        // Every public field of the model becomes a key, including fields left unset.
        Assert.Equal(typeof(UserRegisterRequestModel).GetFields().Select(f => f.Name).OrderBy(n => n), dict.Keys.OrderBy(n => n));
        Assert.Equal("138", dict["phone"]);
        // A null field becomes an empty string, and bools use .NET's "True" and "False" text.
        Assert.Equal(string.Empty, dict["name"]);
        Assert.Equal("True", dict["dobHidden"]);
        Assert.Equal("False", new EditUserProfileRequestModel().AsDictionary()["dobHidden"]);
    }

    [Fact]
    public void PayloadStrJoinsParamsAndIsCached()
    {
        var ro = new RequestObject(RequestObject.RequestMode.POST, "auth")
        {
            Payload = new Dictionary<string, string> { { "phone", "138" }, { "password", "pw" } },
        };
        // Dictionary pairs are joined as key=value with & in insertion order.
        Assert.Equal("phone=138&password=pw", ro.payloadStr);
        ro.Payload = new Dictionary<string, string> { { "other", "1" } };
        // payloadStr is worked out once; changing Payload afterwards does not change it.
        Assert.Equal("phone=138&password=pw", ro.payloadStr);
        Assert.Equal(string.Empty, new RequestObject(RequestObject.RequestMode.POST, "auth").payloadStr);
        // A null or empty dictionary gives an empty string, and so does a request with no payload.
        Assert.Equal(string.Empty, ServerConnector.DictionaryToParameters(null));
        Assert.Equal(string.Empty, ServerConnector.DictionaryToParameters(new Dictionary<string, string>()));
    }

    [Fact]
    public void PayloadStrSerialisesJsonMode()
    {
        var raw = new RequestObject(RequestObject.RequestMode.POST, "x") { ParamMode = RequestObject.ParameterMode.JSON, Payload = "{\"a\":1}" };
        // In JSON mode a string payload is passed through unchanged, while a model is serialized
        // to compact JSON.
        Assert.Equal("{\"a\":1}", raw.payloadStr);
        var model = new RequestObject(RequestObject.RequestMode.POST, "x")
        {
            ParamMode = RequestObject.ParameterMode.JSON,
            Payload = new UserLoginRequestModel { phone = "138", password = "pw" },
        };
        Assert.Equal("{\"phone\":\"138\",\"password\":\"pw\"}", model.payloadStr);
    }

    [Theory]
    [InlineData("HTTP/1.1 200 OK", 200)]
    [InlineData("HTTP/1.1 404 Not Found", 404)]
    [InlineData("HTTP/1.1 401", 0)]
    [InlineData("HTTP/1.1 abc OK", 0)]
    public void ParseResponseCodeReadsSecondPart(string statusLine, int expected)
    {
        // The code is read from the second space-separated part. Text that is not a number gives
        // 0, and so does a status line with no reason phrase such as "HTTP/1.1 401".
        Assert.Equal(expected, ServerConnector.parseResponseCode(statusLine));
    }
}
