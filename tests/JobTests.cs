/*
 * Drives the whole party mode as a player would. Each test builds a host from library.txt through
 * Start, then types key names, "click" with a button name, and "joker" and "points" commands, and
 * checks the text of the screen printed last. Run and ToMain chain these steps, so each later
 * command starts from whatever screen the earlier ones left open.
 */
using System.Linq;
using VocaluxeLib;
using VocaluxeLib.PartyModes.PartnerSwap;
using Xunit;
using static Helpers;

/// <summary>One test a job, through the host's loader and typed commands.</summary>
public class JobTests
{
    [Fact]
    public void PartyScreenStartsThePartyAndTakesItBack()
    {
        var host = Start();
        string party = host.Print();
        Assert.Contains("Players: 3 - 12", party);
        Assert.Contains("Mics: 2 - 4", party);
        Assert.Contains("== CPartyScreenPartnerSwapConfig ==", host.Command("Enter"));
        Assert.Contains("== Party ==", host.Command("Escape"));
    }

    [Fact]
    public void ConfigOffersPassesByPlayerCountAndKeepsItsValues()
    {
        var host = Start();
        string config = host.Command("Enter");
        foreach (string value in new[] { "> Players: < 6 >", "Passes: < 3 >", "Harmony bonus: < Yes >", "Duet songs: < Mixed >", "Jokers: < 1 >", "[Next]   [Back]" })
            Assert.Contains(value, config);
        // Right raises the players from 6 to 7, and Down moves to the passes slide. Five Rights
        // from 3 end on 7, not 8, so the slide stops at the seven passes that seven players allow.
        Assert.Contains("> Passes: < 7 >", Run(host, ["Right", "Down", "Right", "Right", "Right", "Right", "Right"]));
        // Back on the players slide, three Lefts give 4 players, and passes drop from 7 to 3, the
        // most that four players allow.
        Assert.Contains("Passes: < 3 >", Run(host, ["Up", "Left", "Left", "Left"]));
        // Leaving through Back and entering again still shows 4 players, so the config values
        // outlive the screen.
        Assert.Contains("== Party ==", host.Command("click ButtonBack"));
        Assert.Contains("Players: < 4 >", host.Command("Enter"));
    }

    [Fact]
    public void SongsScreenStoresTheSourceAndShowsItAgain()
    {
        var host = Start();
        string songs = Run(host, ["Enter", "click ButtonNext"]);
        foreach (string value in new[] { "Songs from: < All songs >", "Mode: < Normal >", "Medley songs: < 5 >" })
            Assert.Contains(value, songs);
        // The first Right changes the sorting, which is later shown as Genre. Down and Right then
        // turn the source from All songs to Category, whose first value is Country.
        Assert.Contains("Category: < Country >", Run(host, ["Right", "Down", "Right"]));
        // Choosing a playlist does not switch the source. After returning, the source is still
        // Category, and the playlist id is kept as 1.
        Assert.Contains("Playlist: < Quiet Evening >", Run(host, ["Down", "Down", "Right"]));
        // Escape goes back to config, and Next reopens the songs screen, which has to show the
        // values stored in the game data.
        string again = Run(host, ["Escape", "click ButtonNext"]);
        Assert.Contains("Sorting: < Genre >", again);
        Assert.Contains("Songs from: < Category >", again);
        var partyMode = (CPartyModePartnerSwap)host.PartyMode;
        Assert.Equal((ESongSource.Category, ESongSorting.TR_CONFIG_GENRE, 1), (partyMode.GameData.SongSource, partyMode.GameData.Sorting, partyMode.GameData.PlaylistId));
    }

    [Fact]
    public void NamesNeedExactlyThePlayerCountAndAreKept()
    {
        var host = Start();
        // Enter, Next and Next reach the names screen. The two Enters on the first profile choose
        // it and then unchoose it, leaving 0 of 6, and without the full count no Next button is
        // offered.
        string names = Run(host, ["Enter", "click ButtonNext", "click ButtonNext", "Enter", "Enter"]);
        Assert.Contains("Chosen 0 / 6", names);
        Assert.DoesNotContain("[Next]", names);
        // Six pairs of Enter and Right choose the first six profiles in list order.
        names = Run(host, Enumerable.Repeat(new[] { "Enter", "Right" }, 6).SelectMany(pair => pair));
        Assert.Contains("Chosen 6 / 6: Anna, Ben, Clara, David, Emma, Felix", names);
        Assert.Contains("[Next]", names);
        Assert.Contains("Chosen 6 / 6", Run(host, ["Escape", "click ButtonNext"]));
        // Back at config the player count goes from 6 to 4, and the names screen then keeps only
        // the first four choices.
        Assert.Contains("Chosen 4 / 4: Anna, Ben, Clara, David", Run(host, ["Escape", "Escape", "click SelectSlideNumPlayers", "Left", "Left", "click ButtonNext", "click ButtonNext"]));
    }

    [Fact]
    public void MainBeforeTheFirstSongShowsTheScheduleAndGoesBack()
    {
        var host = Start();
        // Five players, with passes moved two steps up from 3, give 5 passes. Each song is sung by
        // a pair, and each pass holds 2 songs.
        string main = ToMain(host, 5, 2);
        foreach (string value in new[] { "Pass 1 / 5   ·   Song 1 / 2", "Singing together for the first time", "Sitting out: ", "5.   (avatar_", "> [Next round]   [Back]" })
            Assert.Contains(value, main);
        // Before any song is sung there is no Exit, and Back returns to the names screen with the
        // choices kept.
        Assert.DoesNotContain("[Exit]", main);
        Assert.Contains("Chosen 5 / 5", host.Command("Back"));
    }

    [Fact]
    public void SongSelectionGivesEachPartnerTheirJokers()
    {
        var host = Start();
        ToMain(host, 4);
        string song = host.Command("Enter");
        Assert.Contains("Random songs only", song);
        Assert.Matches("Partner 1 \\w+: 1 joker\\(s\\)   Partner 2 \\w+: 1 joker\\(s\\)", song);
        // A joker from partner 1 rerolls the song and leaves that partner with none, so a second
        // use is refused with a message.
        string rerolled = host.Command("joker 1");
        Assert.NotEqual(Line(song, "Song: "), Line(rerolled, "Song: "));
        Assert.Matches("Partner 1 \\w+: 0 joker", rerolled);
        Assert.StartsWith("! no joker for partner 1", host.Command("joker 1"));
        string sing = host.Command("Enter");
        // The sing screen lists the rerolled song, not the first pick.
        Assert.Contains("Song 1: " + Line(rerolled, "Song: ")["Song: ".Length..], sing);
        Assert.Contains("(voice 2)", sing);
    }

    [Fact]
    public void ScoringBooksThePairAndRanksByAverage()
    {
        var host = Start();
        ToMain(host, 4);
        // 6200 + 5800 = 12000. The gap of 400 is within 500, so the harmony bonus lifts the score
        // to 12,500, booked as one song for each partner.
        string main = Run(host, ["Enter", "Enter", "points 6200 5800", "Enter"]);
        Assert.Matches("Last song: \\w+ & \\w+   ·   12,500   Harmony bonus \\+500", main);
        Assert.Equal(2, main.Split('\n').Count(line => line.EndsWith("   1   12,500")));
        Assert.Contains("Best pair so far", main);
        Assert.Contains("> [Next round]   [Exit]", main);
        // 9000 + 3000 = 12000 with a gap of 6000 gets no bonus. The new pair ranks below the
        // 12,500 pair, and the first three rows carry gold, silver and bronze, with the leader
        // highlighted.
        main = Run(host, ["Enter", "Enter", "points 9000 3000", "Enter"]);
        Assert.Matches("Last song: \\w+ & \\w+   ·   12,000\n", main);
        string[] rows = main.Split('\n').Where(line => line.Contains(". #") || line.Contains(".   (avatar")).ToArray();
        Assert.StartsWith("(Highlight)   1. #FFD700", rows[0]);
        Assert.StartsWith("2. #C0C0C0", rows[1]);
        Assert.StartsWith("3. #CD7F32", rows[2]);
        Assert.EndsWith("12,000", rows[3]);
    }

    [Fact]
    public void ExitAfterASongAsksFirst()
    {
        var host = Start();
        ToMain(host, 3);
        // After one song, Escape asks before ending the party. Enter on the popup dismisses it,
        // and only the Yes button returns to the party screen.
        string popup = Run(host, ["Enter", "Enter", "Enter", "Escape"]);
        Assert.Contains("Really end the party?", popup);
        Assert.DoesNotContain("Really", host.Command("Enter"));
        Assert.Contains("== Party ==", Run(host, ["Escape", "click ButtonPopupYes"]));
    }

    [Fact]
    public void MedleySingsSeveralSongsWithoutASongScreen()
    {
        var host = Start();
        // Four Downs reach the mode slide, and Right sets Medley. One more Down and two Lefts
        // bring the medley songs from 5 to 3, so three Medley lines and three points commands
        // follow.
        ToMain(host, 4, 0, "Down", "Down", "Down", "Down", "Right", "Down", "Left", "Left");
        string sing = host.Command("Enter");
        Assert.Equal(3, sing.Split('\n').Count(line => line.EndsWith("(Medley)")));
        Assert.DoesNotContain("(duet)", sing);
        Assert.Contains("Last song:", Run(host, ["points 5000 5000", "points 6000 6000", "points 7000 7000", "Enter"]));
    }

    [Fact]
    public void TheEndShowsTheChampionAndOnlyExit()
    {
        var host = Start();
        // Three players, with passes moved two steps down from 3, leave a single pass of one pair,
        // so the first song ends the party.
        ToMain(host, 3, -2);
        string end = Run(host, ["Enter", "Enter", "points 6000 5000", "Enter"]);
        foreach (string value in new[] { "*ParticleEffectChampion*", "Champion", "Best pair of the party", "> [Exit]" })
            Assert.Contains(value, end);
        // The champion row shows the winner's avatar and name in gold.
        Assert.Matches("\\(avatar_(\\w+)\\)   [A-Z]\\w+ #FFD700\n", end);
        Assert.DoesNotContain("Next round", end);
        Assert.Contains("== Party ==", host.Command("Enter"));
    }
}
