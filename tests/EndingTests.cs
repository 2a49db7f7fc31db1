/*
 * Drives each way a run can end through the running program. A run save shaped like the game's own
 * is written to PlayerPrefs, and the program is restarted at the menu and continued. The tests
 * then wait game time and read the rendered screen as text. They check the defeat and victory
 * screens, the reason a defeat shows and where each screen's buttons lead. They also check that
 * death beats victory on the same frame, and that only a run's first ending, or the first Begin
 * call, takes effect.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class EndingTests : Play
{
    // Writes a run save as MetroSaveSystem would, restarts the program at the menu and continues it.
    private static void Continue(string scene, float x, float y, float oxygen, float remaining,
        float health = 100f, int kills = 0, int waveDay = 0, int waveLeft = 0)
    {
        // Doubled braces emit literal JSON braces, and the invariant culture keeps the decimal
        // point a dot, so -42.54 stays valid JSON in any locale. Argument {7} fills the warned,
        // scheduled and active wave days alike, so waveDay 1 with waveLeft 2 continues a run in
        // the middle of day 1's wave with two mutants left.
        string save = string.Format(CultureInfo.InvariantCulture,
            "{{\"sceneName\":\"{0}\",\"playerX\":{1},\"playerY\":{2},\"oxygen\":{3},\"remainingSeconds\":{4}," +
            "\"health\":{5},\"mutantKills\":{6},\"fuelCount\":0,\"totalFuelCollected\":0,\"generatorFuel\":50," +
            "\"generatorMaximumFuel\":100,\"warnedWaveDay\":{7},\"scheduledWaveDay\":{7},\"completedWaveDay\":0," +
            "\"activeWaveDay\":{7},\"activeWaveRemaining\":{8}}}",
            scene, x, y, oxygen, remaining, health, kills, waveDay, waveLeft);
        // The key must be the one the game saves under, so that the restarted menu finds a save
        // and continuing is possible.
        PlayerPrefs.SetString("METRO2050_RUN_SAVE_V1", save);
        PlayerPrefs.Save();
        Host.Start("MainMenu");
        // Host.Click returns null when the click went through and a message otherwise, as the
        // disabled-button test in MenuTests shows.
        Assert.Null(Host.Click("ПРОДОЛЖИТЬ"));
    }

    private static AudioSource PlayingSound()
    {
        // A plain gameplay sound; the endings are expected to stop it, while the defeat screen's
        // own source keeps playing.
        AudioSource sound = new GameObject("Gameplay Sound").AddComponent<AudioSource>();
        sound.clip = Resources.Load<AudioClip>("PlayerShot");
        sound.Play();
        return sound;
    }

    private static string Scene() => SceneManager.GetActiveScene().name;

    [Fact]
    public void RunningOutOfAirShowsTheDefeatScreenAndPlayAgainStartsANewGameWithTheIntro()
    {
        // The tunnel drains air, so air of 2 there runs out within the 1.5 s wait below, long
        // before the 800 s of remaining time.
        Continue("TunnelScene", -42.54f, 0.12f, oxygen: 2f, remaining: 800f, kills: 2);
        AudioSource sound = PlayingSound();
        Host.Wait(1.5f);
        Assert.True(OxygenSystem.IsGameOver);
        // Defeat freezes game time, cuts the gameplay sound and leaves only the ending's music
        // playing.
        Assert.Equal(0f, Time.timeScale);
        Assert.False(sound.isPlaying);
        Assert.True(GameObject.Find("Metro 2050 Game Over Ending").GetComponent<AudioSource>().isPlaying);

        Host.Wait(1.5f);
        string screen = Host.Screen();
        // The ending screen prints the kill count after two spaces, unlike the single space of the
        // station HUD.
        foreach (string line in new[] { "СТАНЦИЯ ПОГАСЛА", "ПРИЧИНА ПОРАЖЕНИЯ", "ЗАПАС ВОЗДУХА ЗАКОНЧИЛСЯ",
                     "УБИТО МУТАНТОВ:  2", "[button] В ГЛАВНОЕ МЕНЮ Button", "[button] ИГРАТЬ СНОВА Button" })
            Assert.Contains(line, screen);

        // Playing again after a defeat leads back into the menu scene, with the intro's first page
        // up and the defeat screen gone.
        Assert.Null(Host.Click("ИГРАТЬ СНОВА"));
        Host.Wait(1f);
        screen = Host.Screen();
        Assert.Equal("MainMenu", Scene());
        Assert.Contains("МОСКВА. 2050 ГОД.", screen);
        Assert.DoesNotContain("СТАНЦИЯ ПОГАСЛА", screen);

        // The intro's four pages take 40 s. After them, a fresh run is in the station with full
        // air, no kills and an active run.
        Host.Wait(40f);
        screen = Host.Screen();
        Assert.Equal("SampleScene", Scene());
        Assert.Contains("ВОЗДУХ: 100%", screen);
        Assert.Contains("УБИТО МУТАНТОВ: 0", screen);
        Assert.True(OxygenSystem.HasActiveRun);
    }

    [Fact]
    public void DyingToTheNightWaveShowsTheCombatReasonAndTheMenuButtonLoadsTheMenu()
    {
        // With 1 health during day 1's wave and two mutants left, the mutants kill the player
        // within 3 s, and the defeat shows the combat reason.
        Continue("SampleScene", 0f, 3f, oxygen: 100f, remaining: 740f, health: 1f, kills: 3, waveDay: 1, waveLeft: 2);
        Host.Wait(3f);
        Assert.Equal(0f, PlayerCombat2D.CurrentHealth);
        string screen = Host.Screen();
        foreach (string line in new[] { "СТАНЦИЯ ПОГАСЛА", "ПРИЧИНА ПОРАЖЕНИЯ", "ТЫ ПОГИБ В СТОЛКНОВЕНИИ С МУТАНТАМИ", "УБИТО МУТАНТОВ:  3" })
            Assert.Contains(line, screen);

        Assert.Null(Host.Click("В ГЛАВНОЕ МЕНЮ"));
        Host.Wait(0.5f);
        screen = Host.Screen();
        Assert.Equal("MainMenu", Scene());
        Assert.Contains("[button] НОВАЯ ИГРА Hit Area", screen);
        Assert.DoesNotContain("СТАНЦИЯ ПОГАСЛА", screen);
        // Leaving through the menu button puts time back to normal speed.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void OutlastingTheTimeFadesToTheVictoryScreenInTheStationWhoseButtonsLeaveIt()
    {
        // With one second left, the run ends as a victory, not a defeat, within 1.1 s, and the
        // gameplay sound is cut.
        Continue("TunnelScene", -42.54f, 0.12f, oxygen: 100f, remaining: 1f, kills: 7);
        AudioSource sound = PlayingSound();
        Host.Wait(1.1f);
        Assert.True(OxygenSystem.IsRunEnded);
        Assert.False(OxygenSystem.IsGameOver);
        Assert.False(sound.isPlaying);
        Host.Wait(1.2f);
        // By 2.3 s the black fade is fully opaque. The victory screen appears 3 s later in the
        // station scene, although the run ended in the tunnel.
        Assert.Equal(1f, GameObject.Find("Cinematic Black Fade").GetComponent<RawImage>().color.a, 3);

        Host.Wait(3f);
        string screen = Host.Screen();
        Assert.Equal("SampleScene", Scene());
        foreach (string line in new[] { "СТАНЦИЯ ВЫСТОЯЛА", "Пятнадцать минут борьбы остались позади.", "УБИТО МУТАНТОВ:  7",
                     "ТЫ НЕ ДАЛ ПОГАСНУТЬ.", "[button] ИГРАТЬ СНОВА Button", "[button] В ГЛАВНОЕ МЕНЮ Button" })
            Assert.Contains(line, screen);

        Assert.Null(Host.Click("В ГЛАВНОЕ МЕНЮ"));
        Host.Wait(0.5f);
        Assert.Equal("MainMenu", Scene());
        Assert.DoesNotContain("СТАНЦИЯ ВЫСТОЯЛА", Host.Screen());

        // The game keeps the save of the ended run, so continuing it wins again at once.
        Assert.Null(Host.Click("ПРОДОЛЖИТЬ"));
        // Continuing the kept save shows the victory screen again within 5 s. Its play-again
        // button then starts a fresh run directly in the station within 2 s, with between 895 and
        // 900 s left.
        Host.Wait(5f);
        Assert.Null(Host.Click("ИГРАТЬ СНОВА"));
        Host.Wait(2f);
        screen = Host.Screen();
        Assert.Equal("SampleScene", Scene());
        Assert.DoesNotContain("СТАНЦИЯ ВЫСТОЯЛА", screen);
        Assert.DoesNotContain("СТАНЦИЯ ПОГАСЛА", screen);
        Assert.Contains("ВОЗДУХ: 100%", screen);
        Assert.Contains("УБИТО МУТАНТОВ: 0", screen);
        Assert.True(OxygenSystem.HasActiveRun);
        Assert.InRange(OxygenSystem.RemainingSurvivalSeconds, 895f, 900f);
    }

    [Fact]
    public void DeathWinsOverVictoryOnTheSameFrame()
    {
        // Air and time both run out at once. Only the defeat sequence is created, and the
        // remaining time is clamped to zero.
        Continue("TunnelScene", -42.54f, 0.12f, oxygen: 1.01f, remaining: 0.01f);
        Host.Wait(0.1f);
        Assert.True(OxygenSystem.IsGameOver);
        Assert.Equal(0f, OxygenSystem.RemainingSurvivalSeconds);
        Assert.NotNull(Object.FindFirstObjectByType<GameOverEndingSequence>());
        Assert.Null(Object.FindFirstObjectByType<VictoryEndingSequence>());
    }

    [Fact]
    public void OnlyTheFirstEndingOfARunTakesEffect()
    {
        Continue("TunnelScene", -42.54f, 0.12f, oxygen: 1f, remaining: 800f);
        Host.Wait(0.1f);
        GameObject player = GameObject.Find("Player");
        // Once the air ending has begun, damage and a combat game over are both ignored: health
        // stays 100 and the screen keeps the air reason.
        player.GetComponent<PlayerCombat2D>().TakeDamage(500f);
        player.GetComponent<OxygenSystem>().TriggerCombatGameOver();
        Host.Wait(2f);
        Assert.Equal(100f, PlayerCombat2D.CurrentHealth);
        Assert.Contains("ЗАПАС ВОЗДУХА ЗАКОНЧИЛСЯ", Host.Screen());
        Assert.DoesNotContain("ТЫ ПОГИБ", Host.Screen());

        // The other way round: once time has run out, a later combat game over leaves the run a
        // victory.
        Continue("TunnelScene", -42.54f, 0.12f, oxygen: 100f, remaining: 0.01f);
        Host.Wait(0.1f);
        GameObject.Find("Player").GetComponent<OxygenSystem>().TriggerCombatGameOver();
        Host.Wait(0.1f);
        Assert.True(OxygenSystem.IsRunEnded);
        Assert.False(OxygenSystem.IsGameOver);
        Assert.Null(Object.FindFirstObjectByType<GameOverEndingSequence>());
        Assert.NotNull(Object.FindFirstObjectByType<VictoryEndingSequence>());
    }

    [Fact]
    public void EachEndingScreenStartsOnceHoweverOftenBeginIsCalled()
    {
        // Three calls, two in one frame and one 0.5 s later, make a single sequence that shows
        // only the first call's text; victory Begin behaves the same below.
        GameOverEndingSequence.Begin("ПЕРВАЯ");
        GameOverEndingSequence.Begin("ВТОРАЯ");
        Host.Wait(0.5f);
        GameOverEndingSequence.Begin("ТРЕТЬЯ");
        Host.Wait(2f);
        Assert.Single(Object.FindObjectsByType<GameOverEndingSequence>(FindObjectsSortMode.None));
        string screen = Host.Screen();
        Assert.Contains("ПЕРВАЯ", screen);
        Assert.DoesNotContain("ВТОРАЯ", screen);
        Assert.DoesNotContain("ТРЕТЬЯ", screen);

        Host.Start("MainMenu");
        VictoryEndingSequence.Begin(900f, 3, 50f, 100f, true);
        VictoryEndingSequence.Begin(900f, 3, 50f, 100f, true);
        Host.Wait(4f);
        VictoryEndingSequence.Begin(900f, 3, 50f, 100f, true);
        Host.Wait(0.5f);
        Assert.Single(Object.FindObjectsByType<VictoryEndingSequence>(FindObjectsSortMode.None));
        Assert.Single(Object.FindObjectsByType<Button>(FindObjectsSortMode.None), b => b.name == "ИГРАТЬ СНОВА Button");
    }
}
