/*
 * Tests cover the router's start and restart, list parsing, the weighted random picks, icon
 * display and rotation, event batching and the saved state, all against the shared server and the
 * fixture list. Tests that write their own list do so before Launch so that the first fetch reads
 * it. Some tests keep a log length mark so that only output after a given point is searched.
 */
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using UnityEngine;
using Xunit;

/// <summary>
/// Start and restart, the promotion list, the weighted pick, the rotating icon, event reporting,
/// the settings report and the saved state.
/// </summary>
public class RouterTests : GameTest
{
    const string Header = "name\tchecksum\tlink\tart\ticon\tperc\ttime";

    /// <summary>
    /// The art prefix names both files, so "farm" gives farm_banner.png and farm_icon.png. The time
    /// column is fixed at 8.
    /// </summary>
    static string Row(string name, string check, string bundle, string art, int perc) =>
        $"{name}\t{check}\tmarket://details?id={bundle}\t{art}_banner.png\t{art}_icon.png\t{perc}\t8";

    [Fact]
    public void StartFetchesTheListAndShowsAnIcon()
    {
        Launch();
        Assert.True(Until(IconShown, 90));
        // A first start reports FIRST, and a restart reports LOGIN instead.
        Assert.True(Sent(RouterEvent.FIRST));
        Assert.Matches("icon: (Puzzle Town|Farm Valley|Space Miner)", View);
        Assert.True(Until(() => Sent(RouterEvent.SHOWI), 5));
    }

    [Fact]
    public void FirstRouterSurvivesSceneLoadsAndASecondOneDestroysItself()
    {
        Launch();
        var first = BannerRouter.instance;
        // After a scene load, Updated and OnLevelUp stay null, and OnLoaded, cleared by Launch,
        // holds exactly one handler.
        Engine.LoadScene();
        Assert.Null(BannerRouter.Updated);
        Assert.Null(Player.OnLevelUp);
        Assert.Single(Player.OnLoaded.GetInvocationList());
        // A second router component deactivates its own object and leaves instance and the first
        // object untouched.
        var second = new GameObject("router").AddComponent<BannerRouter>();
        Assert.Same(first, BannerRouter.instance);
        Assert.True(first.gameObject.activeInHierarchy);
        Assert.False(second.gameObject.activeInHierarchy);
    }

    [Fact]
    public void RestartSendsLoginAndShowsCachedArtWithoutDownloading()
    {
        Launch();
        Do("wait 20");
        Assert.NotNull(BannerRouter.GetRandomIcon());
        Launch();
        // Only log text written after the restart is searched for downloads.
        var mark = log.ToString().Length;
        // The icon is available at once from saved state, before any frame has run.
        Assert.NotNull(BannerRouter.GetRandomIcon());
        Do("wait 20");
        Assert.True(Sent(RouterEvent.LOGIN));
        Assert.DoesNotContain("server: sends", log.ToString().Substring(mark));
    }

    [Fact]
    public void CorruptSavedStateIsIgnored()
    {
        // The saved state is truncated JSON, and launch must still load the list from the server.
        PlayerPrefs.SetString("twist", "{\"list\": [oops");
        PlayerPrefs.Save();
        Launch();
        Do("wait 20");
        Assert.NotNull(BannerRouter.GetRandomBanner());
    }

    [Fact]
    public void RowsAreReadByHeaderNameInAnyOrderAndBadRowsSkipped()
    {
        // Header names differ in case and order from the default. The blank row is skipped without
        // an error line, while the broken row is logged with its fields joined by '|'.
        WriteList("ICON\tPerc\tLink\tcheckSUM\tName\ttime\tart",
            "puzzle_icon.png\t10\tmarket://details?id=com.example.puzzletown\tp1\tPuzzle Town\t8\tpuzzle_banner.png",
            "\t\t", "broken\trow");
        Launch();
        Do("wait 20");
        var icon = BannerRouter.GetRandomIcon();
        Assert.Equal("Puzzle Town", icon.GetValue(FileParam.DESCR));
        Assert.Equal(10, icon.GetIntValue(FileParam.WEIGHT));
        Assert.Equal("Puzzle Town", BannerRouter.GetRandomBanner().name);
        Assert.Single(log.ToString().Split('\n'), l => l.Contains("error parcing"));
        Assert.Contains("error parcing broken|row|", log.ToString());
    }

    [Fact]
    public void NewerListRemovesGoneGamesAndDownloadsChangedArt()
    {
        Launch();
        Do("wait 20");
        // Puzzle Town is dropped, Farm Valley's checksum changes from f1 to f2, and Space Miner
        // keeps s1.
        WriteList(Header, Row("Farm Valley", "f2", "com.example.farmvalley", "farm", 30), Row("Space Miner", "s1", "com.example.spaceminer", "space", 60));
        var mark = log.ToString().Length;
        Do("click icon", "wait 20");
        var downloads = log.ToString().Substring(mark);
        // Only art whose checksum changed is fetched again.
        Assert.Contains("sends farm_banner.png", downloads);
        Assert.DoesNotContain("sends space_banner.png", downloads);
        Assert.Equal("Farm Valley", BannerRouter.FindBanner("f2").name);
        Assert.DoesNotContain("Puzzle Town", Enumerable.Range(0, 200).Select(_ => BannerRouter.GetRandomBanner().name));
    }

    [Fact]
    public void PicksFollowTheWeightsAndDropTheExcludedChecksum()
    {
        Launch();
        Do("wait 20");
        // The ranges centre on 300, 900 and 1800 of 3000 picks, which are shares of 10, 30 and 60
        // percent.
        var picks = Enumerable.Range(0, 3000).Select(_ => BannerRouter.GetRandomIcon().name).ToList();
        Assert.InRange(picks.Count(n => n == "Puzzle Town"), 200, 400);
        Assert.InRange(picks.Count(n => n == "Farm Valley"), 750, 1050);
        Assert.InRange(picks.Count(n => n == "Space Miner"), 1600, 2000);
        Assert.DoesNotContain("s1", Enumerable.Range(0, 100).Select(_ => BannerRouter.GetRandomIcon("s1").check));
        Assert.Equal("Farm Valley", BannerRouter.FindBanner("f1").name);
        // An unknown checksum still yields a banner rather than null.
        Assert.NotNull(BannerRouter.FindBanner("unknown"));
    }

    [Fact]
    public void RewardedGamesComeLastZeroWeightsGiveTheFirstAndNothingLoadedGivesNull()
    {
        WriteList(Header, Row("Puzzle Town", "p1", "com.example.puzzletown", "puzzle", 0), Row("Farm Valley", "f1", "com.example.farmvalley", "farm", 0));
        NativeTools.installed.Add("com.example.farmvalley");
        Launch();
        // Nothing is loaded before the first frames, so both picks return null.
        Assert.Null(BannerRouter.GetRandomBanner());
        Assert.Null(BannerRouter.GetRandomIcon());
        Do("wait 20");
        var first = BannerRouter.GetRandomIcon();
        // With every weight at zero, the same object is returned each time.
        Assert.All(Enumerable.Range(0, 50), _ => Assert.Same(first, BannerRouter.GetRandomIcon()));
        Assert.NotEqual(first.check, BannerRouter.GetRandomIcon(first.check).check);
        // Excluding p1 still returns p1 rather than the installed Farm Valley.
        Assert.Equal("p1", BannerRouter.GetRandomBanner("p1").check);
    }

    [Fact]
    public void IconWaitsForShowLevelAndConnectionThenRotates()
    {
        Launch(4);
        Do("wait 60");
        Assert.False(IconShown());
        Application.internetReachability = NetworkReachability.NotReachable;
        // Leveling up to the show level is not enough without a connection.
        Do("levelup", "focus", "wait 60");
        Assert.False(IconShown());
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.True(Until(IconShown, 2));
        var shown = View.Split('\n')[0];
        // A different first view line within 45 seconds shows that the icon rotates.
        Assert.True(Until(() => IconShown() && View.Split('\n')[0] != shown, 45));
    }

    [Fact]
    public void ShowClickLevelAndIconGoAtOnceOthersMergeAndQuitSendsTheRest()
    {
        Launch();
        BannerRouter.SetEvent(RouterEvent.QUIT, "a");
        BannerRouter.SetEvent(RouterEvent.QUIT, "b");
        // Nothing is posted during the first 9 seconds, and one post has gone out by 11 seconds.
        Do("wait 9");
        Assert.Empty(server.posts);
        Do("wait 2");
        Assert.Single(server.posts);
        // The later QUIT value replaced the earlier one in that single post.
        Assert.True(Sent(RouterEvent.FIRST) && Sent(RouterEvent.QUIT, "b") && !Sent(RouterEvent.QUIT, "a"));
        // Each of these codes is posted within 5 seconds, without waiting for a batch.
        foreach (var immediate in new[] { RouterEvent.SHOWB, RouterEvent.CLICK, RouterEvent.LEVEL, RouterEvent.SHOWI })
        {
            BannerRouter.SetEvent(immediate, "now");
            Assert.True(Until(() => Sent(immediate, "now"), 5));
        }
        // CLOSE is held until quit sends it.
        BannerRouter.SetEvent(RouterEvent.CLOSE, "left");
        Do("quit");
        Assert.True(Sent(RouterEvent.CLOSE, "left"));
    }

    [Fact]
    public void RemoteSettingsAreReportedOnOneLine()
    {
        Launch();
        var www = BannerRouter.SendRemoteConfigSettings("groupA", "a=1\nb=2\r");
        Until(() => www.isDone, 5);
        var post = server.posts.Last();
        Assert.Equal("9", post["event"]);
        Assert.Equal("groupA", post["grp"]);
        // Each \n and \r becomes a space, so "a=1\nb=2\r" is reported as "a=1 b=2 " with its
        // trailing space.
        Assert.Equal("a=1 b=2 ", post["str"]);
    }
}
