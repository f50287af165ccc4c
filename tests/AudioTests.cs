/*
 * Checks audio in the 06_Config scene through the Game and EngineHost helpers: slider values
 * reaching AudioSource volumes and surviving a reboot with the folder the first boot returned, BGM
 * loop points, the fade-out on leaving for the title, and silence for unknown clips.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AudioTests
{
    [Fact]
    public void ConfigSlidersSetWhatPlaysAndKeepTheirValuesAfterARestart()
    {
        string folder = Game.Boot("06_Config");
        EngineHost.Step();
        string speaker = AudioManager.CharacterNames[0];
        Game.Slide("VoiceVolumeSlider", 0.5f);
        Game.Slide("CharVoiceSlider#1", 0.4f);
        Game.Slide("BgmVolumeSlider", 0.3f);
        Game.Slide("SeVolumeSlider", 0.2f);
        Game.Slide("BgvVolumeSlider", 0.1f);
        // The #1 widgets belong to CharacterNames[0], and the slider value 0.4 reads as 40%.
        Assert.Equal($"{speaker}: 40%", Game.Text("CharVoiceLabel#1"));

        var audio = AudioManager.Instance;
        audio.PlayVoice(speaker, "voice_haruka_001");
        audio.PlayBGM("bgm_daily");
        audio.PlayBGV("bgv_wind");
        audio.PlaySE("se_door");
        // The voice volume is the Voice slider times the speaker's slider: 0.5 × 0.4 = 0.2; BGM
        // and BGV take their own sliders directly.
        Assert.Equal(0.2f, Game.Source("voice_haruka_001").volume, 3);
        Assert.Equal(0.3f, Game.Source("bgm_daily").volume, 3);
        Assert.Equal(0.1f, Game.Source("bgv_wind").volume, 3);
        Assert.Equal(0.2f, audio.GetComponentsInChildren<AudioSource>()[3].volume, 3);
        Game.Slide("BgmVolumeSlider", 0.6f);
        Assert.Equal(0.6f, Game.Source("bgm_daily").volume, 3);

        EngineHost.Quit();
        Game.Boot("06_Config", folder);
        EngineHost.Step();
        Assert.Equal(0.5f, Game.Get<Slider>("VoiceVolumeSlider").value);
        Assert.Equal("Voice音量: 50%", Game.Text("VoiceVolumeLabel"));
        Assert.Equal("BGM音量: 60%", Game.Text("BgmVolumeLabel"));
        Assert.Equal(0.4f, Game.Get<Slider>("CharVoiceSlider#1").value);
        Assert.Equal($"{speaker}: 40%", Game.Text("CharVoiceLabel#1"));
        // Six sliders are not per-character, so the rest number one per name in CharacterNames.
        Assert.Equal(AudioManager.CharacterNames.Length, Object.FindObjectsByType<Slider>(FindObjectsSortMode.None).Length - 6);
    }

    [Fact]
    public void TheBgmJumpsFromItsLoopOutPointBackToItsLoopIn()
    {
        Game.Boot("06_Config");
        EngineHost.Step();
        AudioManager.Instance.PlayBGM("bgm_daily", 0.5f, 2.5f);
        var bgm = Game.Source("bgm_daily");
        // With loop-in 0.5 and loop-out 2.5, waiting past 2.3 then under 1 catches the jump back,
        // landing just past 0.5.
        Game.Until(() => bgm.time > 2.3f);
        Game.Until(() => bgm.time < 1f);
        Assert.InRange(bgm.time, 0.5f, 0.6f);
        Assert.True(bgm.isPlaying);

        // Asking for the BGM already playing keeps its position instead of restarting it.
        AudioManager.Instance.PlayBGM("bgm_daily", 0.5f, 2.5f);
        Assert.InRange(bgm.time, 0.5f, 0.6f);
    }

    [Fact]
    public void ConfigsToTitleFadesTheBgmOutAndStopsIt()
    {
        Game.Boot("06_Config");
        EngineHost.Step();
        AudioManager.Instance.PlayBGM("bgm_daily");
        var bgm = Game.Source("bgm_daily");
        Game.Press("ToTitle");
        Game.Run(0.5f);
        // Half a second in, the fade has begun but not ended.
        Assert.InRange(bgm.volume, 0.01f, 0.99f);
        Game.Until(() => EngineHost.ActiveScene == "00_Title");
        Assert.False(bgm.isPlaying);
    }

    [Fact]
    public void AMissingClipPlaysNothing()
    {
        Game.Boot("06_Config");
        EngineHost.Step();
        AudioManager.Instance.PlaySE("no_such_se");
        AudioManager.Instance.PlayVoice(AudioManager.CharacterNames[0], "no_such_voice");
        Assert.DoesNotContain(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), s => s.isPlaying);
        Assert.Contains(Game.Log, l => l.Contains("SE/no_such_se"));
    }
}
