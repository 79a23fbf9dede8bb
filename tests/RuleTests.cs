/*
 * Checks the party mode's rules by calling its methods directly, with no screen text involved.
 * Party fills the game data and steps past the config, songs and names stages, and Sing runs one
 * round with chosen points. The tests cover the pass schedule, the harmony bonus, ranking, rounds
 * with missing points, the random-song and joker options, Back while singing, and the song
 * filters.
 */
using System;
using System.Linq;
using VocaluxeLib;
using VocaluxeLib.PartyModes;
using VocaluxeLib.PartyModes.PartnerSwap;
using Xunit;
using static Helpers;

/// <summary>The rules the jobs rest on, on the party mode itself.</summary>
public class RuleTests
{
    [Theory]
    [InlineData(6)]
    [InlineData(5)]
    public void ScheduleNeverRepeatsAPartnerAndRotatesWhoSitsOut(int players)
    {
        // A request for 99 passes is capped at the most the player count allows, which the next
        // assertion checks.
        var partyMode = Party(players, 99);
        var data = partyMode.GameData;
        Assert.Equal(CPartyModePartnerSwap.GetMaxPasses(players), data.Passes.Count);
        // Each pair becomes its sorted profile ids joined together, so the same two players in
        // either order give the same key, and any repeat shows up as a duplicate.
        var pairs = data.Passes.SelectMany(pass => pass).Select(pair => string.Join(",", pair.Players.Select(player => player.ProfileId).Order())).ToList();
        Assert.Equal(pairs.Count, pairs.Distinct().Count());
        for (int pass = 0; pass < data.Passes.Count; pass++)
        {
            // A pass's singers plus its break player, with nulls removed, must be exactly all
            // players once, so nobody sings twice or is left out in a pass.
            var singers = data.Passes[pass].SelectMany(pair => pair.Players).Append(data.PassBreaks[pass]).Where(player => player != null);
            Assert.Equal(data.Players.OrderBy(player => player.ProfileId), singers.OrderBy(player => player.ProfileId));
        }
        // With an even count nobody sits out, and every break is the same null. With 5 players,
        // each of the 5 passes rests a different player.
        Assert.Equal(players % 2 == 0 ? 1 : players, data.PassBreaks.Distinct().Count());
        // Zero passes still gives one pass.
        Assert.Single(Party(players, 0).GameData.Passes);
    }

    [Theory]
    [InlineData(true, 6000, 5500, 500)]
    [InlineData(true, 6000, 5499, 0)]
    [InlineData(false, 6000, 6000, 0)]
    public void HarmonyBonusNeedsScoresWithin500(bool harmonyBonus, double points1, double points2, int bonus)
    {
        // At 6000 and 5500 the gap of 500 still earns the 500 bonus. At 5499 the gap is 501 and
        // earns none, and with the bonus off even equal scores earn none. Each partner's total is
        // the pair's sum plus the bonus, for example 6000 + 5500 + 500 = 12000.
        var partyMode = Party(4, 1);
        partyMode.GameData.HarmonyBonus = harmonyBonus;
        Sing(partyMode, points1, points2);
        Assert.Equal(bonus, partyMode.GameData.LastPair.Bonus);
        Assert.All(partyMode.GameData.LastPair.Players, player => Assert.Equal(points1 + points2 + bonus, player.TotalPoints));
    }

    [Fact]
    public void ATieOnAverageIsBrokenByTotal()
    {
        var partyMode = Party(3, 1);
        partyMode.GameData.Players[0].TotalPoints = 2;
        partyMode.GameData.Players[0].NumSongs = 1;
        partyMode.GameData.Players[1].TotalPoints = 3;
        partyMode.GameData.Players[1].NumSongs = 2;
        Assert.Equal([partyMode.GameData.Players[1], partyMode.GameData.Players[0]], partyMode.GetRanking().Take(2));
    }

    [Fact]
    public void ARoundMissingAPlayersPointsBooksNothing()
    {
        var partyMode = Party(4, 1);
        var pair = partyMode.CurrentPair;
        partyMode.Next();
        partyMode.SongSelected(0);
        // Only one player slot is left, so the points hold no entry for the second partner. The
        // round must then book nothing, keep the same pair current and count no song.
        CBase.Game.SetNumPlayer(1);
        CBase.Game.SetPoints(new VocaluxeLib.Game.CPoints([CBase.Game.GetPlayers()]));
        partyMode.LeavingHighscore();
        Assert.Same(pair, partyMode.CurrentPair);
        Assert.Equal(0, partyMode.GameData.NumSongsSung);
        Assert.False(pair.Sung);
    }

    [Theory]
    [InlineData("tabs on", -1, false)]
    [InlineData("tabs on", 2, true)]
    [InlineData("tabs off", -1, true)]
    public void CategoryChangeDecidesWhetherTheSongIsRandom(string tabs, int category, bool random)
    {
        // The tabs line replaces the library's own tabs setting.
        var partyMode = Party(4, 1, tabs);
        var options = new SScreenSongOptions();
        // With tabs on, category -1 means no category is open, so the choice stays free. An open
        // category, or tabs off, makes the selection random and picks the next random song.
        partyMode.OnCategoryChange(category, ref options);
        Assert.Equal((random, category), (options.Selection.RandomOnly, options.Selection.CategoryIndex));
        Assert.Equal(random, options.Selection.SelectNextRandomSong);
    }

    [Fact]
    public void AJokerLocksTheCategoryAndMakesTheChoiceRandom()
    {
        var partyMode = Party(4, 1, "tabs on");
        partyMode.Next();
        var options = partyMode.GetScreenSongOptions();
        partyMode.OnCategoryChange(-1, ref options);
        // JokerUsed(1) spends the second partner's joker, as the counts [1, 0] show. After that
        // the category is locked and the choice is random.
        partyMode.JokerUsed(1);
        options = partyMode.GetScreenSongOptions();
        Assert.True(options.Selection.RandomOnly);
        Assert.False(options.Selection.CategoryChangeAllowed);
        Assert.Equal([1, 0], options.Selection.NumJokers);
        Assert.Equal(0, partyMode.CurrentPair.Players[1].Jokers);
    }

    [Fact]
    public void BackWhileSingingThrows()
    {
        var partyMode = Party(4, 1);
        partyMode.Next();
        partyMode.SongSelected(0);
        // Once a song is chosen the mode is singing, and Back there throws.
        Assert.Throws<ArgumentException>(partyMode.Back);
    }

    [Theory]
    [InlineData(EDuetSongs.DuetsOnly, ESongSource.SongDB)]
    [InlineData(EDuetSongs.NoDuets, ESongSource.SongDB)]
    [InlineData(EDuetSongs.Mixed, ESongSource.Category)]
    [InlineData(EDuetSongs.Mixed, ESongSource.Playlist)]
    public void SongsComeOnlyFromTheChosenSource(EDuetSongs duetSongs, ESongSource source)
    {
        var partyMode = Party(4, 1);
        partyMode.GameData.DuetSongs = duetSongs;
        partyMode.GameData.SongSource = source;
        partyMode.GameData.Sorting = ESongSorting.TR_CONFIG_GENRE;
        // Category 0 is the first genre name in sorted order, which the filter expects to be
        // Country. Playlist 1 is the second playlist in the library.
        partyMode.GameData.CategoryIndex = 0;
        partyMode.GameData.PlaylistId = 1;
        partyMode.Next();
        // Showing the song screen applies the mode's options to the host's song list, so
        // GetVisibleSongs returns only songs from the chosen source.
        CBase.Graphics.GetScreen(EScreen.Song).OnShow();
        var songs = CBase.Songs.GetVisibleSongs();
        Assert.NotEmpty(songs);
        Assert.All(songs, song => Assert.True(source switch
        {
            ESongSource.Category => song.Genre == "Country",
            ESongSource.Playlist => CBase.Playlist.All[1].Songs.Any(entry => entry.SongId == song.Id),
            _ => song.IsDuet == (duetSongs == EDuetSongs.DuetsOnly)
        }));
        var song = songs[partyMode.GetScreenSongOptions().Selection.SongIndex];
        partyMode.SongSelected(song.Id);
        // A duet song is played in Duet mode, and any other song in Normal mode.
        Assert.Equal(song.IsDuet ? EGameMode.Duet : EGameMode.Normal, CBase.Game.GetGameMode(0));
    }
}
