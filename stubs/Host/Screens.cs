// Stand-in for the host game's own screens that a party mode leads to: the party screen, the song
// screen and the sing screen, plain but working on the data of library.txt and on typed points.
using System;
using System.Collections.Generic;
using System.Linq;
using VocaluxeLib;
using VocaluxeLib.Game;
using VocaluxeLib.Menu;
using VocaluxeLib.PartyModes;
using VocaluxeLib.Songs;

/// <summary>A host screen acts on key releases and takes the typed commands of its own.</summary>
public abstract class CHostScreen(CPartyMode partyMode) : IMenu
{
    protected readonly CPartyMode _PartyMode = partyMode;

    public bool HandleInput(SKeyEvent keyEvent)
    {
        if (!keyEvent.KeyPressed)
            _OnKey(keyEvent.Key);
        return true;
    }

    /// <summary>
    /// Mouse input is ignored on these screens, unlike the game's own party, song and sing screens,
    /// which react to clicks; here only keys and the typed commands act.
    /// </summary>
    public bool HandleMouse(SMouseEvent mouseEvent) => true;
    public virtual void OnShow()
    {
    }
    public bool UpdateGame() => true;
    public abstract string Draw();

    /// <summary>Null for a word the screen does not know, else a message ("" when all went well).</summary>
    public virtual string Command(string word, string arg) => null;

    protected abstract void _OnKey(Keys key);

    protected static string _Describe(CSong song) => song.Artist + " - " + song.Title + (song.IsDuet ? " (duet)" : "");
}

public class CScreenParty(CPartyMode partyMode) : CHostScreen(partyMode)
{
    /// <summary>
    /// Shows this one party mode only, where the game's party screen lets the player choose among
    /// all loaded party modes before starting.
    /// </summary>
    public override string Draw() => "== Party ==\nParty mode: " + CHost.PartyModeName + "\nPlayers: " + _PartyMode.MinPlayers + " - "
        + _PartyMode.MaxPlayers + "\nMics: " + _PartyMode.MinMics + " - " + _PartyMode.MaxMics + "\n> [Start]";

    protected override void _OnKey(Keys key)
    {
        if (key == Keys.Enter && _PartyMode.Init())
            CBase.Graphics.FadeTo(_PartyMode.GetStartScreen());
    }
}

/// <summary>
/// Sorts and filters the songs by the party's options, lists the categories while none is entered
/// (tabs on), and picks a random song when asked, preferring songs not sung in this party.
/// </summary>
public class CScreenSong(CPartyMode partyMode) : CHostScreen(partyMode)
{
    private SScreenSongOptions _Options => _PartyMode.GetScreenSongOptions();
    private bool _Listing => _Options.Sorting.Tabs == EOffOn.TR_CONFIG_ON && _Options.Selection.CategoryIndex == -1;
    private CSong _CurrentSong => _Listing ? null : CBase.Songs.GetVisibleSongs().ElementAtOrDefault(_Options.Selection.SongIndex);

    public override void OnShow()
    {
        SSortingOptions sorting = _Options.Sorting;
        CBase.Songs.SortSongs(sorting.SongSorting, sorting.Tabs, sorting.IgnoreArticles, sorting.SearchActive ? sorting.SearchString : "",
            sorting.DuetOptions, sorting.FilterPlaylistId);
        CBase.Songs.SetCategory(sorting.Tabs == EOffOn.TR_CONFIG_ON ? _Options.Selection.CategoryIndex : -1);
        if (_Options.Selection.SelectNextRandomSong)
            _PickRandomSong();
    }

    public override string Command(string word, string arg)
    {
        bool isNumber = int.TryParse(arg, out int number);
        switch (word)
        {
            case "category":
                if (!_Options.Selection.CategoryChangeAllowed || _Options.Sorting.Tabs == EOffOn.TR_CONFIG_OFF)
                    return "the category can't be changed";
                if (!isNumber || number < -1 || number >= CBase.Songs.GetCategoryNames(_Options.Sorting.SongSorting).Length)
                    return "no category " + arg;
                CBase.Songs.SetCategory(number);
                SScreenSongOptions options = _Options;
                _PartyMode.OnCategoryChange(number, ref options);
                if (_Options.Selection.SelectNextRandomSong)
                    _PickRandomSong();
                return "";
            case "joker":
                if (!isNumber || number < 1 || number > 2 || _CurrentSong == null || _Options.Selection.NumJokers[number - 1] <= 0)
                    return "no joker for partner " + arg;
                _PartyMode.JokerUsed(number - 1);
                _PickRandomSong();
                return "";
            case "search":
                CSong current = _CurrentSong;
                _PartyMode.SetSearchString(arg, arg != "");
                OnShow();
                _ChangeSong(CBase.Songs.GetVisibleSongs().IndexOf(current));
                if (_CurrentSong == null && _Options.Selection.RandomOnly)
                    _PickRandomSong();
                return "";
            case "song":
                if (_Options.Selection.RandomOnly || _Listing || !isNumber || number < 0 || number >= CBase.Songs.GetVisibleSongs().Count)
                    return "song " + arg + " can't be chosen";
                _ChangeSong(number);
                return "";
        }
        return null;
    }

    public override string Draw()
    {
        SScreenSongOptions options = _Options;
        string[] categories = CBase.Songs.GetCategoryNames(options.Sorting.SongSorting);
        var lines = new List<string> { "== Song selection ==" };
        if (options.Sorting.Tabs == EOffOn.TR_CONFIG_ON)
            lines.Add(_Listing ? "Categories: " + string.Join(", ", categories.Select((category, i) => i + " " + category))
                : "Category: " + categories.ElementAtOrDefault(options.Selection.CategoryIndex));
        if (options.Sorting.SearchActive)
            lines.Add("Search: " + options.Sorting.SearchString);
        if (!_Listing)
            lines.Add(options.Selection.RandomOnly ? "Random songs only"
                : "Songs: " + string.Join(", ", CBase.Songs.GetVisibleSongs().Select((song, i) => i + " " + _Describe(song))));
        lines.Add("Song: " + (_CurrentSong == null ? "none" : _Describe(_CurrentSong)));
        lines.Add(string.Join("   ", options.Selection.TeamNames.Select((name, i) => "Partner " + (i + 1) + " " + name + ": "
            + options.Selection.NumJokers[i] + " joker(s)")));
        return string.Join("\n", lines);
    }

    protected override void _OnKey(Keys key)
    {
        // Only Enter acts here. Songs and categories are changed with the typed song, category,
        // search and joker commands, not browsed with the arrow keys as on the game's song screen.
        if (key == Keys.Enter && _CurrentSong != null)
            _PartyMode.SongSelected(_CurrentSong.Id);
    }

    private void _ChangeSong(int songIndex)
    {
        SScreenSongOptions options = _Options;
        _PartyMode.OnSongChange(songIndex, ref options);
    }

    // Prefers a song not sung in this party and other than the current one.
    private void _PickRandomSong()
    {
        if (_Listing)
            return;
        List<CSong> songs = CBase.Songs.GetVisibleSongs();
        CSong current = _CurrentSong;
        List<CSong> pool = new[] { songs.Where(song => song != current && !CBase.Songs.PartySongsSung.Contains(song.Id)), songs.Where(song => song != current) }
            .Select(candidates => candidates.ToList()).FirstOrDefault(candidates => candidates.Count > 0) ?? songs;
        _ChangeSong(pool.Count == 0 ? -1 : songs.IndexOf(pool[Random.Shared.Next(pool.Count)]));
    }
}

/// <summary>Shows the game's songs and the two singers; `points P1 P2` records the next song's points; Enter ends singing.</summary>
public class CScreenSing(CPartyMode partyMode) : CHostScreen(partyMode)
{
    private readonly List<double[]> _Points = [];

    public override void OnShow() => _Points.Clear();

    public override string Command(string word, string arg)
    {
        if (word != "points")
            return null;
        string[] values = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (values.Length != 2 || !values.All(value => int.TryParse(value, out _)))
            return "points takes two whole numbers";
        if (_Points.Count >= CBase.Game.GetNumSongs())
            return "every song has its points";
        _Points.Add(values.Select(double.Parse).ToArray());
        return "";
    }

    public override string Draw() => "== Singing ==\n" + string.Join("\n", Enumerable.Range(0, CBase.Game.GetNumSongs()).Select(i => "Song " + (i + 1)
        + ": " + _Describe(CBase.Game.GetSong(i)) + " (" + CBase.Game.GetGameMode(i) + ")" + (i < _Points.Count ? "   points " + string.Join(" / ", _Points[i]) : "")))
        + "\nSingers: " + string.Join(" & ", CBase.Game.GetPlayers().Select(player => CBase.Profiles.GetPlayerName(player.ProfileId, 0) + " (voice " + (player.VoiceNr + 1) + ")"));

    // The game's points go into CPoints, a round a song; a song without typed points scores 0.
    protected override void _OnKey(Keys key)
    {
        if (key != Keys.Enter)
            return;
        SPlayer[] players = CBase.Game.GetPlayers();
        CBase.Game.SetPoints(new CPoints(Enumerable.Range(0, CBase.Game.GetNumSongs()).Select(round => players.Select((player, i) =>
            player with { Points = round < _Points.Count ? _Points[round].ElementAtOrDefault(i) : 0 }).ToArray()).ToArray()));
        // Enter passes the typed points on and calls LeavingHighscore at once, skipping the score
        // and highscore screens that follow singing in the game.
        _PartyMode.LeavingHighscore();
    }
}
