/*
 * Turns standard input into calls on Host: each line loses everything from a '#' on, its first
 * word picks a case in Run and the rest is the argument. Report prints any text a command returns.
 * A bad number or key name throws FormatException or ArgumentException, which Main turns into a
 * 'bad command' line.
 */
using System;
using System.Globalization;
using UnityEngine;

// The start: registers the scenes, starts at the main menu and drives frames from typed commands.
public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        Host.Start("MainMenu");
        string line;
        while (Host.IsRunning && (line = Console.ReadLine()) != null)
        {
            int comment = line.IndexOf('#');
            // Splitting into at most two parts keeps the argument whole: 'hold w+d 0.5' gives
            // 'hold' and 'w+d 0.5'.
            string[] words = (comment >= 0 ? line.Substring(0, comment) : line).Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            try { Report(Run(words[0], words.Length > 1 ? words[1].Trim() : "")); }
            catch (Exception e) when (e is FormatException || e is ArgumentException) { Report("bad command: " + line.Trim()); }
        }
        Host.Quit();
    }

    private static string Run(string command, string argument)
    {
        switch (command)
        {
            case "wait": Host.Wait(Seconds(argument)); return null;
            case "hold":
                // The seconds come after the last space, so 'w+d 0.5' holds the keys 'w+d' for 0.5
                // seconds.
                int space = argument.LastIndexOf(' ');
                if (space < 0) return "usage: hold KEYS SECONDS";
                Host.Hold(argument.Substring(0, space), Seconds(argument.Substring(space + 1)));
                return null;
            case "press": Host.Press(argument); return null;
            case "point": return Host.Point(argument);
            case "click": return Host.Click(argument);
            case "slide":
                int split = argument.LastIndexOf(' ');
                return split < 0 ? "usage: slide TEXT VALUE" : Host.Slide(argument.Substring(0, split), Seconds(argument.Substring(split + 1)));
            case "screen": return Host.Screen();
            case "find": return Host.Find(argument);
            case "quit": Host.Quit(); return null;
            default: return "unknown command: " + command;
        }
    }

    /// <summary>
    /// Invariant culture makes '0.5' parse the same under any system locale.
    /// </summary>
    private static float Seconds(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private static void Report(string text)
    {
        if (!string.IsNullOrEmpty(text)) Console.Write(text.EndsWith("\n") ? text : text + "\n");
    }
}
