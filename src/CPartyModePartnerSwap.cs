/*
 * Runs a party mode in which players sing in changing pairs. Next and Back move a stage machine
 * through the setup screens, the main screen, the song screen and the sing screen, and fade to the
 * matching screen after each step. Moving from Names to Main runs _StartGame, which builds every
 * pass and pairing up front; CurrentPair stays null until then. Main then prepares a round: a song
 * selection, or a medley drawn from a shuffled pool. After singing, _UpdateScores writes the
 * pair's scores and advances PairIndex and PassIndex. GameData and _ScreenSongOptions hold all
 * shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VocaluxeLib;
using VocaluxeLib.Game;
using VocaluxeLib.Menu;
using VocaluxeLib.Songs;

namespace VocaluxeLib.PartyModes.PartnerSwap;

/// <summary>
/// Holds one player's running totals over the whole game; Jokers starts at NumJokers and only
/// JokerUsed lowers it.
/// </summary>
public class CSwapPlayer
{
    public Guid ProfileId;
    public int TotalPoints;
    public int NumSongs;
    public int Jokers;

    /// <summary>
    /// Math.Round rounds midpoints to even, so 2501 points over 2 songs gives 1250.5, which becomes
    /// 1250.
    /// </summary>
    public int Average => NumSongs == 0 ? 0 : (int)Math.Round((double)TotalPoints / NumSongs);
    }

/// <summary>
/// Holds one pairing within a pass; Scores[i] belongs to Players[i], and Sung marks that the pair
/// has been scored.
/// </summary>
public class CSwapPair
{
    public CSwapPlayer[] Players = new CSwapPlayer[CPartyModePartnerSwap.PlayersPerSong];
    public int[] Scores = new int[CPartyModePartnerSwap.PlayersPerSong];
    public int Bonus;
    public bool Sung;

    /// <summary>
    /// Assumes exactly PlayersPerSong entries; for example, scores 4000 and 4300 with the bonus of
    /// 500 give 8800.
    /// </summary>
    public int PairScore => this.Scores[ 0] + this.Scores[ 1] + this.Bonus;
    }

/// <summary>
/// Which songs a round may get; the Config screen casts its slide index to this, so the order is
/// the slide's.
/// </summary>
public enum EDuetSongs
{
    Mixed,
    DuetsOnly,
    NoDuets
}

public sealed class CPartyModePartnerSwap : CPartyMode
{
    private enum EStage
    {
        Config,
        Songs,
        Names,
        Main,
        SongSelection,
        Singing,
        MedleySinging
    }

    /// <summary>
    /// Holds the setup choices and the game progress. GameData is a field of this struct type, so
    /// assignments through GameData change it in place. Copying it to a local would copy the value
    /// fields, while the lists stay shared.
    /// </summary>
    public struct SData
    {
        public int NumPlayer;
        /// <summary>
        /// Holds the requested count only; _StartGame clamps it to between 1 and GetMaxPasses.
        /// </summary>
        public int NumPasses;
        public bool HarmonyBonus;
        public EDuetSongs DuetSongs;
        public int NumJokers;
        public List<Guid> ProfileIds;

        public ESongSource SongSource;
        public ESongSorting Sorting;
        public int CategoryIndex;
        public int PlaylistId;
        public EGameMode GameMode;

        public int NumMedleySongs;

        public List<CSwapPlayer> Players;
        /// <summary>
        /// Holds one list of pairs per pass; PassBreaks runs parallel to it, with a null entry when
        /// nobody sits out that pass.
        /// </summary>
        public List<List<CSwapPair>> Passes;
        public List<CSwapPlayer> PassBreaks;
        /// <summary>
        /// Together with PairIndex, points at the next pair to sing; PassIndex equal to
        /// Passes.Count means the game is finished.
        /// </summary>
        public int PassIndex;
        public int PairIndex;
        public int NumSongsSung;
        public CSwapPair BestPair;
        public CSwapPair LastPair;
        /// <summary>
        /// Holds a ranking snapshot taken before the latest score update, so it can be compared
        /// with GetRanking.
        /// </summary>
        public List<CSwapPlayer> PreviousRanking;

        /// <summary>
        /// Holds the medley pool of song ids, which _PrepareMedleyRound takes from the front.
        /// </summary>
        public List<int> Songs;
    }

    public const int PlayersPerSong = 2;
    public const int MaxJokers = 3;
    /// <summary>
    /// Sets the largest score gap between partners that still earns the bonus: 4000 and 4450 differ
    /// by 450, so they get it.
    /// </summary>
    public const int HarmonyRange = 500;
    public const int HarmonyBonusPoints = 500;

    public SData GameData;

    private EStage _Stage;

    public override int MinMics => 2;
    public override int MaxMics => CBase.Config.GetMaxNumMics();
    public override int MinPlayers => 3;
    public override int MaxPlayers => 12;
    public override int MinTeams => 1;
    public override int MaxTeams => 1;
    public override int MinPlayersPerTeam => MinPlayers;
    public override int MaxPlayersPerTeam => MaxPlayers;

    /// <summary>
    /// An even count n allows n-1 distinct partner rotations. An odd count gets one null slot,
    /// which makes n+1 entries and so n rotations. So 6 gives 5 and 7 gives 7.
    /// </summary>
    public static int GetMaxPasses(int numPlayer)
    {
        return numPlayer % 2 == 0 ? 
            (numPlayer - 1) : 
            numPlayer;
    }
        #region Members
        /// <summary>
        /// Stays false before _StartGame because Passes is empty then.
        /// </summary>
        public bool IsFinished => GameData.Passes.Count > 0 && GameData.PassIndex >= GameData.Passes.Count;
        public CSwapPair CurrentPair => IsFinished || GameData.Passes.Count == 0 ?
        null : GameData.Passes[GameData.PassIndex][GameData.PairIndex];

    /// <summary>
    /// Returns the player who sits out the current pass, or null when the player count is even.
    /// </summary>
    public CSwapPlayer CurrentBreak => IsFinished || GameData.PassIndex >= GameData.PassBreaks.Count ?
        null : GameData.PassBreaks[GameData.PassIndex];
        #endregion Members
        /// <summary>
        /// NumJokers and TeamNames are overwritten for each pair by _PrepareSongSelection before
        /// the song screen opens.
        /// </summary>
        public CPartyModePartnerSwap(int id) : base(id)
    {
        this._ScreenSongOptions.Selection.RandomOnly = false;
        this._ScreenSongOptions.Selection.PartyMode = true;
            this._ScreenSongOptions.Selection.CategoryChangeAllowed = true;
            this._ScreenSongOptions.Selection.NumJokers = new int[2] { 1, 1 };
            this._ScreenSongOptions.Selection.TeamNames = ["foo", "bar"];

            this._ScreenSongOptions.Sorting.SearchString = string.Empty;
            this._ScreenSongOptions.Sorting.SearchActive = false;
            this._ScreenSongOptions.Sorting.DuetOptions = EDuetOptions.ShowAll;
            this._ScreenSongOptions.Sorting.FilterPlaylistId = -1;

            GameData = new SData
            {
                NumPlayer = 6,
                NumPasses = 3,
                HarmonyBonus = true,
                DuetSongs = EDuetSongs.Mixed,
                NumJokers = 1,
                ProfileIds = [],

                Sorting = CBase.Config.GetSongSorting(),
                SongSource = ESongSource.SongDB,
                PlaylistId = 0,
                CategoryIndex = 0,
                GameMode = EGameMode.Normal,

                NumMedleySongs = 5,

                Players = [],
                Passes = [],
                PassBreaks = [],
                PreviousRanking = [],

                Songs = []
            };
    }
        #region Next/Back Stuff
        /// <summary>
        /// Party screens are looked up by name in _Screens; the song and sing screens come from the
        /// graphics service.
        /// </summary>
        private IMenu _GetNextScreen()
    {
        switch (this._Stage)
        {
            case EStage.Config:
                return this._Screens["CPartyScreenPartnerSwapConfig"];
            case EStage.Songs:
                return this._Screens["CPartyScreenPartnerSwapSongs"];
            case EStage.Names:
                return this._Screens["CPartyScreenPartnerSwapNames"];
            case EStage.Main:
                return this._Screens["CPartyScreenPartnerSwapMain"];
                case EStage.SongSelection:
                return CBase.Graphics.GetScreen(EScreen.Song);
                case EStage.Singing:
                case EStage.MedleySinging:
                return CBase.Graphics.GetScreen(EScreen.Sing);
            default:
                throw new ArgumentException("Invalid stage: " + this._Stage.ToString());
        }
    }

    private void _FadeToScreen()
    {
        CBase.Graphics.FadeTo(this._GetNextScreen());
    }

    /// <summary>
    /// Advances the stage first and then fades to that stage's screen. The Names step also starts a
    /// new game, which discards any earlier progress.
    /// </summary>
    public void Next()
    {
        switch (this._Stage)
        {
            case EStage.Config:
                this._Stage = EStage.Songs;
                break;
            case EStage.Songs:
                this._Stage = EStage.Names;
                break;
            case EStage.Names:
                this._Stage = EStage.Main;
                this._StartGame();
                break;
            case EStage.Main:
                // When all pairs have sung, Next leaves the stage and screen as they are.
                if (this.CurrentPair == null)
                    return;
                // Medley skips the song screen: its songs come from the pool, and the stage goes
                // straight to singing.
                if (this.GameData.GameMode == EGameMode.Medley)
                {
                    this._Stage = EStage.MedleySinging;
                    this._PrepareMedleyRound();
                }
                else
                {
                    this._Stage = EStage.SongSelection;
                    this._PrepareSongSelection();
                }
                break;
            case EStage.SongSelection:
                this._Stage = EStage.Singing;
                break;
            case EStage.Singing:
                // LeavingHighscore reaches this case after singing; it scores the pair and returns
                // to the main screen.
                case EStage.MedleySinging:
                this._Stage = EStage.Main;
                this._UpdateScores();
                break;
            default:
                throw new ArgumentException("Invalid stage: " + this._Stage.ToString());
        }
        this._FadeToScreen();
    }

    /// <summary>
    /// Only the setup stages and Main can go back. Config leaves the party mode for the party
    /// screen; any other stage throws.
    /// </summary>
    public void Back()
    {
        switch (this._Stage)
        {
            case EStage.Config:
                CBase.Graphics.FadeTo(EScreen.Party);
                return;
            case EStage.Songs:
                this._Stage = EStage.Config;
                break;
            case EStage.Names:
                this._Stage = EStage.Songs;
                break;
            case EStage.Main:
                this._Stage = EStage.Names;
                break;
            default:
                throw new ArgumentException("Invalid stage: " + this._Stage.ToString());
        }
        this._FadeToScreen();
    }
        #endregion Next/Back Stuff
        #region CPartyMode implementation
        /// <summary>
        /// Tabs are switched on only when the config enables them and a sorting other than none is
        /// set.
        /// </summary>
        public override void SetDefaults()
    {
        this._Stage = EStage.Config;

        this._ScreenSongOptions.Sorting.IgnoreArticles = CBase.Config.GetIgnoreArticles();
        this._ScreenSongOptions.Sorting.SongSorting = CBase.Config.GetSongSorting();
        this._ScreenSongOptions.Sorting.Tabs = EOffOn.TR_CONFIG_OFF;
        this._ScreenSongOptions.Selection.SongIndex = -1;
        this._ScreenSongOptions.Selection.CategoryIndex = -1;

        if (CBase.Config.GetTabs() == EOffOn.TR_CONFIG_ON && this._ScreenSongOptions.Sorting.SongSorting != ESongSorting.TR_CONFIG_NONE)
            this._ScreenSongOptions.Sorting.Tabs = EOffOn.TR_CONFIG_ON;
    }

        public override bool Init()
    {
        if (!base.Init())
            return false;

        this.SetDefaults();
        return true;
    }

    public override void UpdateGame()
    {
    }

    public override IMenu GetStartScreen()
    {
        return this._Screens["CPartyScreenPartnerSwapConfig"];
    }

    public override SScreenSongOptions GetScreenSongOptions()
      => this._ScreenSongOptions;

    /// <summary>
    /// A real song index clears a pending random pick, so each request selects only one song; the
    /// options go back to the caller through ref.
    /// </summary>
    public override void OnSongChange(int songIndex, ref SScreenSongOptions screenSongOptions)
    {
        if (this._ScreenSongOptions.Selection.SelectNextRandomSong && songIndex != -1)
            this._ScreenSongOptions.Selection.SelectNextRandomSong = false;
        this._ScreenSongOptions.Selection.SongIndex = songIndex;
        screenSongOptions = this._ScreenSongOptions;
    }

    /// <summary>
    /// Choosing a category, or any change with tabs off, asks the song screen for a random song and
    /// locks it to random picks. Going back to the category list with tabs on clears the song and
    /// unlocks it.
    /// </summary>
    public override void OnCategoryChange(int categoryIndex, ref SScreenSongOptions screenSongOptions)
    {
        if (categoryIndex != -1 || CBase.Config.GetTabs() == EOffOn.TR_CONFIG_OFF)
        {
            this._ScreenSongOptions.Selection.SelectNextRandomSong = true;
                this._ScreenSongOptions.Selection.RandomOnly = true;
            }
            else
            {
                this._ScreenSongOptions.Selection.SongIndex = -1;
            this._ScreenSongOptions.Selection.RandomOnly = false;
        }
        this._ScreenSongOptions.Selection.CategoryIndex = categoryIndex;
        screenSongOptions = this._ScreenSongOptions;
    }

    public override void SetSearchString(string searchString, bool visible)
      {
          this._ScreenSongOptions.Sorting.SearchString = searchString;
          this._ScreenSongOptions.Sorting.SearchActive = visible;
      }

      /// <summary>
      /// teamNr indexes the current pair's players. The player's stored jokers do not go below
      /// zero. After a joker, the rest of this selection is random only and cannot change category.
      /// </summary>
      public override void JokerUsed(int teamNr)
    {
        if (this._ScreenSongOptions.Selection.NumJokers == null || teamNr >= this._ScreenSongOptions.Selection.NumJokers.Length)
            return;
        var currentPair = CurrentPair;
        if (currentPair != null && currentPair.Players[teamNr].Jokers > 0)
            currentPair.Players[teamNr].Jokers--;
        this._ScreenSongOptions.Selection.NumJokers[teamNr]--;
        this._ScreenSongOptions.Selection.RandomOnly = true;
        this._ScreenSongOptions.Selection.CategoryChangeAllowed = false;
    }

    /// <summary>
    /// Used outside medley: it loads the single chosen song, and Next moves from SongSelection to
    /// Singing.
    /// </summary>
    public override void SongSelected(int songId)
    {
        this._PrepareRound([songId]);
        this.Next();
    }

    /// <summary>
    /// Marks each song of the round as sung, then Next scores the round and returns to Main.
    /// </summary>
    public override void LeavingHighscore()
    {
        for (int index = 0; index < CBase.Game.GetNumSongs(); ++index)
            CBase.Songs.AddPartySongSung(CBase.Game.GetSong(index).Id);
        this.Next();
    }
    #endregion
        private void _StartGame()
    {
        CBase.Songs.ResetSongSung(-1);

        // Every player starts with NumJokers jokers and zero totals.
        GameData.Players = [];
        foreach (var profileId in GameData.ProfileIds)
        {
            GameData.Players.Add(new CSwapPlayer
            {
                ProfileId = profileId,
                Jokers = GameData.NumJokers
            });
        }

        // Players list randomly distributes the players
        var players = new List<CSwapPlayer>(GameData.Players);
        players.Shuffle();
        // Pads an odd count with a null so the pairing loop below always sees an even list.
        if (players.Count % 2 == 1)
        {
            // There is one player without a partner.
            // Add a NULL item to the players list to make it even
            players.Add(null);
        }

        GameData.Passes = [];
        GameData.PassBreaks = [];
        // Example: 5 players asking for 10 passes get GetMaxPasses(5) = 5; asking for 0 still
        // gives 1.
        int numPasses = Math.Max(1, Math.Min(GameData.NumPasses, GetMaxPasses(GameData.Players.Count)));
        for (int i = 0; i < numPasses; i++)
        {
            var passList = new List<CSwapPair>();
            CSwapPlayer breakPlayer = null;
            // Pairs the outer entries inward: [A,B,C,D,E,F] gives A-F, B-E and C-D.
            for (int j = 0; j < players.Count / 2; j++)
            {
                var player = players[j];
                var partner = players[players.Count - 1 - j];
                // The player facing the null slot sits out this pass.
                if (player == null || partner == null)
                {
                    breakPlayer = player ?? partner;
                    continue;
                }

                var pair = new CSwapPair();
                pair.Players[0] = player;
                pair.Players[1] = partner;
                passList.Add(pair);
            }
            // Shuffles so the singing order within a pass differs from the pairing order.
            passList.Shuffle();

            GameData.Passes.Add(passList);
            GameData.PassBreaks.Add(breakPlayer);

            // Rotate the player list for the next pass
            // So the partner changes as well
            var lastPlayer = players[players.Count - 1];
            players.RemoveAt(players.Count - 1);
            players.Insert(1, lastPlayer);
        }

        GameData.PassIndex = 0;
        GameData.PairIndex = 0;
        GameData.NumSongsSung = 0;
        GameData.BestPair = null;
        GameData.LastPair = null;
        // Every average is zero here, so this first ranking follows the order of GameData.Players.
        GameData.PreviousRanking = GetRanking();

        // Empties the medley pool, so the first medley round refills it from the current source.
        GameData.Songs = [];
    }

    /// <summary>
    /// DuetsOnly falls back to ShowAll when the library has no duet, so the song screen is not left
    /// empty; Mixed also gives ShowAll.
    /// </summary>
    private EDuetOptions _GetDuetOptions()
    {
        switch (GameData.DuetSongs)
        {
            case EDuetSongs.NoDuets:
                return EDuetOptions.DontDisplay;
            case EDuetSongs.DuetsOnly:
                return CBase.Songs.GetSongs().Any(song => song.IsDuet) ?
                    EDuetOptions.ShowOnlyDuets :
                    EDuetOptions.ShowAll;
        }
        return EDuetOptions.ShowAll;
    }

    /// <summary>
    /// Refills the pool whenever it runs out, so a long game can repeat songs from earlier rounds.
    /// If the source has no suitable songs, the loop stops early and the round gets fewer song ids,
    /// possibly none.
    /// </summary>
    private void _PrepareMedleyRound()
    {
        var songIds = new List<int>();
        for (int i = 0; i < GameData.NumMedleySongs; i++)
        {
            if (GameData.Songs.Count == 0)
                this._UpdateSongList();
            if (GameData.Songs.Count == 0)
                break;

            songIds.Add(GameData.Songs[0]);
            GameData.Songs.RemoveAt(0);
        }

        this._PrepareRound(songIds.ToArray());
    }

    /// <summary>
    /// Next calls this only after confirming that CurrentPair is not null, so the pair lookup at
    /// the end has a pair. Each team's joker count is that player's remaining jokers.
    /// </summary>
    private void _PrepareSongSelection()
    {
        this._ScreenSongOptions.Selection.RandomOnly = true;
        this._ScreenSongOptions.Selection.SelectNextRandomSong = true;

        this._ScreenSongOptions.Sorting.IgnoreArticles = CBase.Config.GetIgnoreArticles();
        this._ScreenSongOptions.Sorting.DuetOptions = this._GetDuetOptions();

        switch (this.GameData.SongSource)
        {
            case ESongSource.SongDB:
                this._ScreenSongOptions.Sorting.SongSorting = CBase.Config.GetSongSorting();
                this._ScreenSongOptions.Sorting.Tabs = CBase.Config.GetTabs();
                this._ScreenSongOptions.Sorting.FilterPlaylistId = -1;

                this._ScreenSongOptions.Selection.SongIndex = -1;
                this._ScreenSongOptions.Selection.CategoryIndex = -1;
                this._ScreenSongOptions.Selection.CategoryChangeAllowed = true;
                break;
            // Locks the screen to the configured category with tabs on.
            case ESongSource.Category:
                this._ScreenSongOptions.Sorting.SongSorting = this.GameData.Sorting;
                this._ScreenSongOptions.Sorting.Tabs = EOffOn.TR_CONFIG_ON;
                this._ScreenSongOptions.Sorting.FilterPlaylistId = -1;

                this._ScreenSongOptions.Selection.CategoryIndex = this.GameData.CategoryIndex;
                this._ScreenSongOptions.Selection.CategoryChangeAllowed = false;
                break;
            // Limits the screen to the chosen playlist.
            case ESongSource.Playlist:
                this._ScreenSongOptions.Sorting.SongSorting = CBase.Config.GetSongSorting();
                this._ScreenSongOptions.Sorting.Tabs = EOffOn.TR_CONFIG_OFF;
                this._ScreenSongOptions.Sorting.FilterPlaylistId = this.GameData.PlaylistId;

                this._ScreenSongOptions.Selection.CategoryChangeAllowed = false;
                break;
        }

        var currentPair = CurrentPair;
        this._ScreenSongOptions.Selection.NumJokers = [currentPair.Players[0].Jokers, currentPair.Players[1].Jokers];
        this._ScreenSongOptions.Selection.TeamNames = [CBase.Profiles.GetPlayerName(currentPair.Players[0].ProfileId, 0),
                                                        CBase.Profiles.GetPlayerName(currentPair.Players[1].ProfileId, 0)];
    }

    /// <summary>
    /// Resets the game for two singers and gives player i the pair's player i on voice i. Outside
    /// medley, a duet song forces Duet, and a mode the song lacks falls back to Normal. Returns
    /// false when there is no pair or too few players.
    /// </summary>
    private bool _PrepareRound(int[] songIds)
    {
        CBase.Game.Reset();
        CBase.Game.ClearSongs();
        CBase.Game.SetNumPlayer(PlayersPerSong);

        var players = CBase.Game.GetPlayers();
        var pair = CurrentPair;
        if (players == null || players.Length < PlayersPerSong || pair == null)
            return false;

        for (int player = 0; player < PlayersPerSong; player++)
        {
            players[player].ProfileId = pair.Players[player].ProfileId;
            players[player].VoiceNr   = player;
        }

        foreach (int songId in songIds)
        {
            var song = CBase.Songs.GetSongById(songId);
            EGameMode gameMode = GameData.GameMode;
            if (gameMode != EGameMode.Medley)
            {
                if (song.IsDuet)
                    gameMode = EGameMode.Duet;
                else if (!song.IsGameModeAvailable(gameMode))
                    gameMode = EGameMode.Normal;
            }
            CBase.Game.AddSong(songId, gameMode);
        }

        return true;
    }

    /// <summary>
    /// Fills the pool only when it is empty. It takes songs from the chosen source that allow
    /// medley and are not duets, then shuffles them.
    /// </summary>
    private void _UpdateSongList()
    {
        if (GameData.Songs.Count > 0)
            return;

        switch (this.GameData.SongSource)
        {
            case ESongSource.Playlist:
                for (int i = 0; i < CBase.Playlist.GetSongCount(this.GameData.PlaylistId); ++i)
                {
                    int songId = CBase.Playlist.GetSong(this.GameData.PlaylistId, i).SongId;
                    var song = CBase.Songs.GetSongById(songId);
                    // duets don't get imported in medley mode and an invalid medley tag makes no sense
                    if (song.IsGameModeAvailable(EGameMode.Medley) && !song.IsDuet)
                        GameData.Songs.Add(songId);
                }
                break;
            case ESongSource.SongDB:
                var songs = CBase.Songs.GetSongs();
                GameData.Songs.AddRange(songs.Where(song => song.IsGameModeAvailable(EGameMode.Medley) && !song.IsDuet)
                                            .Select(song => song.Id));
                break;
            // Sorts the library into the configured category to read its visible songs. It then
            // clears the category and sorts again with the config sorting and tabs.
            case ESongSource.Category:
                // Save sorting options
                var sorting = CBase.Config.GetSongSorting();
                // Filter songs
                CBase.Songs.SortSongs(this.GameData.Sorting, EOffOn.TR_CONFIG_ON, CBase.Config.GetIgnoreArticles(),
                                            string.Empty, EDuetOptions.DontDisplay, -1);
                CBase.Songs.SetCategory(this.GameData.CategoryIndex);
                songs = CBase.Songs.GetVisibleSongs();

                GameData.Songs.AddRange(songs.Where(song => song.IsGameModeAvailable(EGameMode.Medley) && !song.IsDuet).Select(song => song.Id));

                // Restore sorting options
                CBase.Songs.SetCategory(-1);
                CBase.Songs.SortSongs(sorting, CBase.Config.GetTabs(), CBase.Config.GetIgnoreArticles(),
                                              String.Empty, EDuetOptions.DontDisplay, -1);
                break;
        }
        GameData.Songs.Shuffle();
    }

    /// <summary>
    /// Averages each partner's points over all rounds, which matters for a medley: 3000 and 5000
    /// over two rounds give 4000.
    /// </summary>
    private void _UpdateScores()
    {
        var pair = CurrentPair;
        if (pair == null)
            return;
        CPoints points = CBase.Game.GetPoints();
        if (points == null || points.NumRounds == 0)
            return;

        // Sum round points
        var roundSums = new double[PlayersPerSong];
        for (int round = 0; round < points.NumRounds; round++)
        {
            var roundPlayers = points.GetPlayer(round, PlayersPerSong);
            // If any round lacks data, it returns before changing anything, so the same pair stays
            // current.
            if (roundPlayers == null || roundPlayers.Length < PlayersPerSong)
                return;
            for (int i = 0; i < PlayersPerSong; i++)
                roundSums[i] += roundPlayers[i].Points;
        }

        // Takes the snapshot before the totals change, so it reflects the standings before this
        // song.
        GameData.PreviousRanking = GetRanking();

        // Set and calculate scores/wins/bonus of pair
        for (int i = 0; i < PlayersPerSong; i++)
            pair.Scores[i] = (int)Math.Round(roundSums[i] / points.NumRounds);

        pair.Bonus = GameData.HarmonyBonus && Math.Abs(pair.Scores[0] - pair.Scores[1]) <= HarmonyRange ? HarmonyBonusPoints : 0;
        pair.Sung = true;
        foreach (var player in pair.Players)
        {
            // Both partners get the full pair score, bonus included; for example, 4000 and 4300
            // plus 500 add 8800 to each player.
            player.TotalPoints += pair.PairScore;
            player.NumSongs++;
        }

        // Set best & last sung pair
        if (GameData.BestPair == null || pair.PairScore > GameData.BestPair.PairScore)
            GameData.BestPair = pair;
        GameData.LastPair = pair;

        // Increment indexes
        GameData.NumSongsSung++;
        GameData.PairIndex++;
        // Moves to the next pass after its last pair; once PassIndex reaches Passes.Count,
        // IsFinished becomes true.
        if (GameData.PairIndex >= GameData.Passes[GameData.PassIndex].Count)
        {
            GameData.PairIndex = 0;
            GameData.PassIndex++;
        }
        }

    /// <summary>
    /// OrderBy is stable, so players tied on both average and total keep their GameData.Players
    /// order.
    /// </summary>
    public List<CSwapPlayer> GetRanking()
    {
        return GameData.Players
            .OrderByDescending(player => player.Average)
            .ThenByDescending(player => player.TotalPoints)
            .ToList();
    }

    /// <summary>
    /// Counts only pairs that have already sung, not pairs scheduled for later passes.
    /// </summary>
    public int GetTimesTogether(CSwapPlayer player1, CSwapPlayer player2)
    {
        int sum = 0;
        foreach (var pass in GameData.Passes)
        {
            foreach (var pair in pass)
            {
                if (pair.Sung && pair.Players.Contains(player1) && pair.Players.Contains(player2))
                {
                    sum++;
                }
            }
        }
        return sum;
    }
}
