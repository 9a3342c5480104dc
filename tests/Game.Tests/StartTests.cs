using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void StartUpShowsTheWarningThenTheHomeIntro()
    {
        Assert.Contains("[WarningPanel] Be aware of your surroundings", Screen());
        string home = Run("tap ContinueButton", "wait 3", "show");
        Assert.Contains("[HomePanel] RUSH | AROUND | THE AR RUNNING GAME | SINGLE", home);
        Assert.DoesNotContain("[WarningPanel]", home);
        Assert.True(ARGameManager.instance.homePanel.GetComponent<HomeScreenHandler>().SwipeDetector.startAnimation);
    }
}
