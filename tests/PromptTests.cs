/*
 * Tests drive a launched game through Host commands and check the rendered view, the console log,
 * the last link opened on the phone and the events recorded by the shared server. Each test
 * arranges installed bundles, the social id or camera restrictions before calling Launch. A second
 * Launch within one test acts as a restart that keeps the saved state.
 */
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using Xunit;

/// <summary>
/// Icon and banner clicks, the "other games" prompt and the install reward.
/// </summary>
public class PromptTests : GameTest
{
    [Fact]
    public void IconClickReportsStoreOrGameAndOpensTheLink()
    {
        Launch();
        // Clicking the icon before anything has loaded is expected only to log "Empty file".
        BannerRouter.ClickIcon(null);
        Assert.Contains("Empty file", log.ToString());
        // The icon needs the list and art from the server, so frames are advanced for up to 90
        // game seconds.
        Assert.True(Until(IconShown, 90));
        Do("click icon");
        var link = NativeTools.lastOpened;
        Assert.StartsWith("market://details?id=com.example.", link);
        // After the linked game is installed, the second click should report ICONGAME and launch
        // it, where the first reported ICONSTORE. Quitting comes before the check because merged
        // events are posted on quit.
        Do("install " + NativeTools.BundleFromLink(link), "click icon", "quit");
        Assert.True(Sent(RouterEvent.ICONSTORE) && Sent(RouterEvent.ICONGAME));
        Assert.Contains("phone: launches " + NativeTools.BundleFromLink(link), log.ToString());
    }

    [Fact]
    public void BannerClickReportsOpensTheLinkAndKeepsARewardedGameRewarded()
    {
        // Puzzle Town is installed before launch. With a social id set, the prompt is
        // UISuperFriendly rather than QuitWindow.
        NativeTools.installed.Add("com.example.puzzletown");
        SocialManager.id = "7";
        Launch();
        // 310 seconds passes the countdown, which the next test places between 290 and 310.
        Do("wait 310");
        Assert.Contains("window: UISuperFriendly showing", View);
        Do("click banner");
        Assert.True(Until(() => Sent(RouterEvent.CLICK), 5));
        Assert.StartsWith("market://details?id=com.example.", NativeTools.lastOpened);
        // Clicking the banner of a game that was installed before launch must not lead to an
        // install reward on focus.
        BannerRouter.ClickBanner(BannerRouter.FindBanner("p1"));
        Do("close", "focus");
        Assert.DoesNotContain("UIDialog", View);
        // A null banner is also expected to log "Empty file " with its trailing space.
        BannerRouter.ClickBanner(null);
        Assert.Contains("Empty file ", log.ToString());
    }

    [Fact]
    public void PromptShowsOnceAfterTheCountdownAndPauseOnTheSameDayDoesNotRearmIt()
    {
        Launch();
        Do("wait 290");
        Assert.DoesNotContain("window", View);
        Do("wait 20");
        Assert.Contains("window: QuitWindow showing", View);
        Assert.True(Sent(RouterEvent.SHOWB));
        // Waiting 400 more seconds after closing brings no second prompt in the same run.
        Do("close", "wait 400");
        Assert.DoesNotContain("window", View);
        SocialManager.id = "7";
        Launch();
        Do("wait 310");
        Assert.Contains("window: UISuperFriendly showing", View);
        // Pausing on the same day does not restart the countdown.
        Do("close", "pause", "wait 310");
        Assert.DoesNotContain("window", View);
    }

    [Fact]
    public void PromptWaitsWhileClicksAreRestrictedAndPauseRearmsItBelowLevelFive()
    {
        // While clicks are restricted, the countdown expiry is held back.
        GameCamera.restrictions = GameCamera.Restrictions.Clicks;
        Launch(4);
        Do("wait 310");
        Assert.DoesNotContain("window", View);
        GameCamera.restrictions = GameCamera.Restrictions.None;
        // The prompt appears within 6 seconds once the restriction is lifted.
        Do("wait 6");
        Assert.Contains("window: QuitWindow", View);
        // At level 4, unlike level 5 above, pausing rearms the prompt.
        Do("close", "pause", "wait 310");
        Assert.Contains("window: QuitWindow", View);
    }

    [Fact]
    public void CountdownAsksForTheListWhileNoBannerIsLoaded()
    {
        // The fixture list is kept so it can be served again after the empty one.
        var list = System.IO.File.ReadAllText(System.IO.Path.Combine(promo, "list.txt"));
        WriteList();
        Launch();
        Do("wait 20");
        Assert.Null(BannerRouter.GetRandomBanner());
        System.IO.File.WriteAllText(System.IO.Path.Combine(promo, "list.txt"), list);
        // The countdown asks for the list again while no banner is loaded, so the restored list
        // arrives within 300 seconds.
        Do("wait 300");
        Assert.NotNull(BannerRouter.GetRandomBanner());
    }

    [Fact]
    public void InstallsSinceSeenAreRewardedTogetherOnceCollected()
    {
        SocialManager.id = "7";
        Launch();
        // Both installs happen while the game runs, and the next focus collects them into one
        // dialog at 10 gems each.
        Do("wait 20", "install com.example.spaceminer", "install com.example.farmvalley", "focus");
        Assert.Contains("UIDialog \"A gift for you! Thanks for installing 2 of our games:", View);
        Assert.Contains("Space Miner", View);
        Assert.Contains("Farm Valley", View);
        Assert.Contains("gives 20 gems", View);
        Do("collect");
        Assert.Contains("window: UISuperFriendly showing", View);
        Assert.EndsWith("gems: 20", View);
        // The third install adds 10, giving 30. Extra focuses and a collect after closing do not
        // pay twice.
        Do("close", "install com.example.puzzletown", "focus", "focus", "collect", "close", "collect");
        Assert.EndsWith("gems: 30", View);
        // After a restart nothing is left to reward.
        Launch();
        Do("focus");
        Assert.DoesNotContain("UIDialog", View);
    }

    [Fact]
    public void UncollectedRewardIsOfferedAgainButNotForPreinstalledOrUninstalledGames()
    {
        NativeTools.installed.Add("com.example.puzzletown");
        Launch();
        Do("wait 20", "focus");
        // A game installed before launch earns nothing.
        Assert.DoesNotContain("UIDialog", View);
        Do("install com.example.farmvalley", "focus");
        Assert.Contains("installing 1 of our games: Farm Valley\" gives 10 gems", View);
        // Closing without collecting offers the same reward again on the next focus.
        Do("close", "focus");
        Assert.Contains("UIDialog", View);
        // Uninstalling before collecting withdraws the offer.
        Do("close", "uninstall com.example.farmvalley", "focus");
        Assert.DoesNotContain("UIDialog", View);
    }
}
