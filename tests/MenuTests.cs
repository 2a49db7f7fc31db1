/*
 * Exercises the main menu through the program's rendered screen text. It covers the buttons and
 * backdrop and the intro that New Game plays before the station HUD. It also covers the three
 * volume sliders and their persistence across a restart, Exit, the hover frame animation and
 * clicks on a disabled button.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : Play
{
    [Fact]
    public void MainMenuShowsItsButtonsWithContinueOffAndItsBackground()
    {
        string screen = Host.Screen();
        Assert.Contains("== MainMenu ==", screen);
        // The screen lists each button as its name followed by Hit Area, with (off) appended when
        // it is not interactable. The trailing newline makes these checks fail for an off button.
        Assert.Contains("[button] НОВАЯ ИГРА Hit Area\n", screen);
        Assert.Contains("[button] ПРОДОЛЖИТЬ Hit Area (off)", screen);
        Assert.Contains("[button] НАСТРОЙКИ Hit Area\n", screen);
        Assert.Contains("[button] ВЫХОД Hit Area\n", screen);
        Assert.NotNull(GameObject.Find("Abandoned Metro Backdrop").GetComponent<Image>().sprite);
    }

    [Fact]
    public void NewGameShowsTheFourIntroPagesThenTheStationHud()
    {
        Assert.Null(Host.Click("НОВАЯ ИГРА"));
        string[] headings = { "МОСКВА. 2050 ГОД.", "ТВОЯ ЗАДАЧА:", "ПРАВИЛА ВЫЖИВАНИЯ", "ЦЕЛЬ ВЫЖИВАНИЯ" };
        // Each page lasts 10 s, and the check comes 5 s in, when exactly one heading is on screen.
        // The four pages account for 40 of the 41 s before the station appears.
        foreach (string heading in headings)
        {
            Host.Wait(5f);
            string page = Host.Screen();
            Assert.Contains(heading, page);
            Assert.Contains("НЕ ДАЙ ПОГАСНУТЬ", page);
            Assert.Single(headings, h => page.Contains(h));
            Host.Wait(5f);
        }
        Host.Wait(1f);
        string station = Host.Screen();
        Assert.Contains("== SampleScene ==", station);
        foreach (string hud in new[] { "ВОЗДУХ: 100%", "\n00:", "Day 1", "ЗДОРОВЬЕ: 100 / 100", "УБИТО МУТАНТОВ: 0", "КАНИСТРЫ: 0/3", "ГЕНЕРАТОР: 50%" })
            Assert.Contains(hud, station);
        Assert.DoesNotContain("НЕ ДАЙ ПОГАСНУТЬ", station);
        Assert.Null(Object.FindFirstObjectByType<StoryIntroController>());
    }

    [Fact]
    public void SettingsSlidersSetTheVolumesAndSurviveARestart()
    {
        Assert.Null(Host.Click("НАСТРОЙКИ"));
        Assert.Contains("НАСТРОЙКИ СТАНЦИИ", Host.Screen());
        Assert.Equal(3, Object.FindObjectsByType<Slider>(FindObjectsSortMode.None).Length);
        AudioSource music = GameObject.Find("Main Menu").GetComponent<AudioSource>();
        AudioSource effect = new GameObject("Effect").AddComponent<AudioSource>();
        effect.volume = 0.5f;

        Assert.Null(Host.Slide("ОБЩАЯ ГРОМКОСТЬ", 0.3f));
        Assert.Null(Host.Slide("МУЗЫКА", 0.5f));
        Assert.Null(Host.Slide("ЗВУКИ", 0.4f));
        Assert.Equal(0.3f, AudioListener.volume, 3);
        // Music is its base 0.65 scaled by the music slider. Another source keeps its own volume
        // scaled by the effects slider: 0.5 × 0.4 = 0.2. The master slider sets the listener
        // volume directly.
        Assert.Equal(0.65f * 0.5f, music.volume, 3);
        Assert.Equal(0.5f * 0.4f, effect.volume, 3);

        Assert.Null(Host.Click("НАЗАД"));
        Assert.DoesNotContain("НАСТРОЙКИ СТАНЦИИ", Host.Screen());

        Host.Quit();
        // After quitting and restarting, the volumes and slider positions come back from the
        // PlayerPrefs file, in the order the sliders are found.
        Host.Start("MainMenu");
        Assert.Equal(0.3f, AudioListener.volume, 3);
        Assert.Equal(0.65f * 0.5f, GameObject.Find("Main Menu").GetComponent<AudioSource>().volume, 3);
        Assert.Null(Host.Click("НАСТРОЙКИ"));
        float[] values = Object.FindObjectsByType<Slider>(FindObjectsSortMode.None).Select(s => s.value).ToArray();
        Assert.Equal(new[] { 0.3f, 0.5f, 0.4f }, values);
    }

    [Fact]
    public void ExitEndsTheProgram()
    {
        Assert.Null(Host.Click("ВЫХОД"));
        Assert.False(Host.IsRunning);
    }

    [Fact]
    public void PointingGrowsAButtonFrameAndMovingOffReturnsItWhileAnOffButtonStaysStill()
    {
        Transform frame = GameObject.Find("НОВАЯ ИГРА Hit Area").transform.Find("Hover Metal Edge Extensions");
        // At rest the frame is at 0.94 scale. Pointing eases it to 1.10 and full visibility within
        // 1 s, and pointing at another button returns it, while the off button's frame never
        // grows.
        Assert.Equal(0.94f, frame.localScale.x, 3);
        Assert.Null(Host.Point("НОВАЯ ИГРА"));
        Host.Wait(1f);
        Assert.Equal(1.10f, frame.localScale.x, 2);
        Assert.Equal(1f, frame.GetComponent<CanvasGroup>().alpha, 2);

        Transform offFrame = GameObject.Find("ПРОДОЛЖИТЬ Hit Area").transform.Find("Hover Metal Edge Extensions");
        Assert.Null(Host.Point("ПРОДОЛЖИТЬ"));
        Host.Wait(1f);
        Assert.Equal(0.94f, frame.localScale.x, 2);
        Assert.Equal(0f, frame.GetComponent<CanvasGroup>().alpha, 2);
        Assert.Equal(0.94f, offFrame.localScale.x, 3);
    }

    [Fact]
    public void ADisabledButtonIsNotClicked()
    {
        // A click on a non-interactable button returns a message instead of null and leaves the
        // menu scene loaded.
        Assert.Contains("not interactable", Host.Click("ПРОДОЛЖИТЬ"));
        Host.Wait(1f);
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
}
