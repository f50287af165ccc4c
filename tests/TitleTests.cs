/*
 * Checks the title scene's sequence of splash, name voice and title buttons against a wall-clock
 * Stopwatch. It also covers what each button does, quitting and F5. Timing asserts are lower
 * bounds set by the voice lengths. SkipToTitle clicks past both voices, so the button tests start
 * with the title view showing.
 */
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TitleTests
{
    /// <summary>
    /// All six title buttons: every one is enabled when the title opens and locked once any one is
    /// pressed.
    /// </summary>
    private static readonly string[] TitleButtons = { "NewGame", "Load", "Config", "Album", "Theater", "Quit" };

    [Fact]
    public void SplashVoiceThenNameVoiceThenTheTitleButtonsAppear()
    {
        Game.Boot("00_Title");
        var clock = Stopwatch.StartNew();
        // The splash view exists after the first frame.
        EngineHost.Step();
        Assert.NotNull(Game.Find("SplashView"));

        Game.Until(() => Game.Find("NameView") != null);
        // The splash voice has played out, so at least 2 s have passed.
        Assert.True(clock.Elapsed.TotalSeconds >= 2.0, "the splash voice is 2 s long");
        Assert.Null(Game.Find("SplashView"));

        Game.Until(() => Game.Find("TitleView") != null);
        Assert.True(clock.Elapsed.TotalSeconds >= 4.0, "the name voice is 2 s long");
        Assert.Null(Game.Find("NameView"));
        Assert.All(TitleButtons, b => Assert.True(Game.Get<Button>(b).interactable));
    }

    [Fact]
    public void AClickDuringTheSplashVoiceSkipsIt()
    {
        Game.Boot("00_Title");
        EngineHost.Step();
        EngineHost.Click();
        // A 0.5 s limit, well under the 2 s voice, proves the click skipped it.
        Game.Until(() => Game.Find("NameView") != null, 0.5f);
    }

    /// <summary>Skips the splash and the name voice with two clicks.</summary>
    private static void SkipToTitle()
    {
        Game.Boot("00_Title");
        // A frame runs before each click so the view is there to receive it, and the last frame
        // lets the title view start.
        EngineHost.Step();
        EngineHost.Click();
        Game.Until(() => Game.Find("NameView") != null);
        EngineHost.Step();
        EngineHost.Click();
        Game.Until(() => Game.Find("TitleView") != null);
        EngineHost.Step();
    }

    [Theory]
    [InlineData("NewGame", "02_PlayGame")]
    [InlineData("Load", "01_LoadGame")]
    [InlineData("Config", "06_Config")]
    [InlineData("Album", "04_Album")]
    [InlineData("Theater", "05_Theater")]
    public void ATitleButtonLocksTheButtonsAndLoadsItsSceneAfterTheCharacterAndVoice(string button, string scene)
    {
        SkipToTitle();
        var clock = Stopwatch.StartNew();
        Game.Press(button);
        Assert.All(TitleButtons, b => Assert.False(Game.Get<Button>(b).interactable));
        // A second press is refused: EngineHost.Press gives a non-null result, where Game.Press
        // expects null.
        Assert.NotNull(EngineHost.Press(button));
        Assert.True(Game.Get<AudioSource>(button + "Voice").isPlaying);

        // After 1 s the scene has not changed and the button's character is fully shown.
        Game.Run(1f);
        Assert.Equal("00_Title", EngineHost.ActiveScene);
        Assert.Equal(1f, Game.Get<CanvasGroup>(button + "Character").alpha);

        Game.Until(() => EngineHost.ActiveScene == scene);
        // The scene changes only after the 1.5 s voice.
        Assert.True(clock.Elapsed.TotalSeconds >= 1.5, "the button voice is 1.5 s long");
    }

    [Fact]
    public void WithoutATitleBgmTheTitleOpensAndAButtonStillLoadsItsScene()
    {
        Game.Boot("00_Title");
        EngineHost.Step();
        var title = Game.Get<TitleScene>("TitleScene").GetComponentInChildren<TitleView>(true);
        // The private TitleBGM field is cleared by reflection before the title view appears, so
        // the title opens with no BGM.
        typeof(TitleView).GetField("TitleBGM", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(title, null);
        Game.Until(() => Game.Find("TitleView") != null);
        EngineHost.Step();
        Game.Press("Load");
        Game.Until(() => EngineHost.ActiveScene == "01_LoadGame");
        // No NullReferenceException may reach the log along the way.
        Assert.DoesNotContain(Game.Log, l => l.Contains("NullReferenceException"));
    }

    [Fact]
    public void QuitEndsTheGame()
    {
        SkipToTitle();
        Game.Press("Quit");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void F5TogglesFullScreenAtTheMonitorsSizeAndBack()
    {
        Game.Boot("00_Title");
        EngineHost.Step();
        // The game starts windowed; F5 switches to full screen at 1920x1080, and a second F5
        // returns to a 1440x810 window.
        Assert.False(Screen.fullScreen);
        EngineHost.Key("f5");
        EngineHost.Step();
        Assert.True(Screen.fullScreen);
        Assert.Equal((1920, 1080), (Screen.width, Screen.height));
        EngineHost.Key("f5");
        EngineHost.Step();
        Assert.Equal((false, 1440, 810), (Screen.fullScreen, Screen.width, Screen.height));
    }
}
