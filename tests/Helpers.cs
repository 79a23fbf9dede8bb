using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VocaluxeLib;
using VocaluxeLib.PartyModes.PartnerSwap;
using Xunit;

// The host's services are static, as in the host, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class Helpers
{
    /// <summary>Starts the host on library.txt with the given settings lines put in place of its own.</summary>
    public static CHost Start(params string[] settings)
    {
        string file = Path.GetTempFileName();
        File.WriteAllLines(file, File.ReadLines(Path.Combine(AppContext.BaseDirectory, "library.txt"))
            .Select(line => settings.FirstOrDefault(setting => setting.Split(' ')[0] == line.Split(' ')[0]) ?? line));
        var host = new CHost(file);
        File.Delete(file);
        return host;
    }

    /// <summary>Types the commands and returns the last screen printed.</summary>
    public static string Run(CHost host, IEnumerable<string> commands) => commands.Select(host.Command).ToList().Last();

    /// <summary>
    /// From the party screen to the main screen: `players` players (from 6), the passes slide moved by
    /// passesStep, the songs screen commands, then the first `players` profiles.
    /// </summary>
    public static string ToMain(CHost host, int players, int passesStep = 0, params string[] songsScreen)
    {
        var commands = new List<string> { "Enter" };
        commands.AddRange(Enumerable.Repeat(players < 6 ? "Left" : "Right", Math.Abs(players - 6)));
        commands.Add("Down");
        commands.AddRange(Enumerable.Repeat(passesStep < 0 ? "Left" : "Right", Math.Abs(passesStep)));
        commands.Add("click ButtonNext");
        commands.AddRange(songsScreen);
        commands.AddRange(["click ButtonNext", "Enter"]);
        for (int i = 1; i < players; i++)
            commands.AddRange(["Right", "Enter"]);
        commands.AddRange(["Down", "Enter"]);
        return Run(host, commands);
    }

    /// <summary>A started party without the screens: Config, Songs and Names passed, the first profiles chosen.</summary>
    public static CPartyModePartnerSwap Party(int players, int passes, params string[] settings)
    {
        var partyMode = (CPartyModePartnerSwap)Start(settings).PartyMode;
        partyMode.Init();
        partyMode.GameData.NumPlayer = players;
        partyMode.GameData.NumPasses = passes;
        partyMode.GameData.ProfileIds = CBase.Profiles.All.Take(players).Select(profile => profile.Id).ToList();
        partyMode.Next();
        partyMode.Next();
        partyMode.Next();
        return partyMode;
    }

    /// <summary>The current pair sings the first song and gets these points, one a player slot.</summary>
    public static void Sing(CPartyModePartnerSwap partyMode, params double[] points)
    {
        partyMode.Next();
        partyMode.SongSelected(0);
        CBase.Game.SetPoints(new VocaluxeLib.Game.CPoints([CBase.Game.GetPlayers().Select((player, i) => player with { Points = points[i] }).ToArray()]));
        partyMode.LeavingHighscore();
    }

    public static string Line(string screen, string start) => screen.Split('\n').First(line => line.StartsWith(start));
}
