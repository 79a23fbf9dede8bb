// Stand-in for the host game's services behind CBase, working on the data of the host's library.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VocaluxeLib.Draw;
using VocaluxeLib.Game;
using VocaluxeLib.Menu;
using VocaluxeLib.Songs;

namespace VocaluxeLib
{
    public static class CBase
    {
        public static CConfig Config;
        public static CGraphics Graphics;
        public static CSongs Songs;
        public static CGame Game;
        public static CProfiles Profiles;
        public static CPlaylists Playlist;
        public static CLanguage Language;
        public static CThemes Themes;

        /// <summary>
        /// Lines of the library: "profile NAME | AVATAR", "song ARTIST | TITLE | GENRE | duet or solo |
        /// medley or -", "playlist NAME | TITLE; TITLE", otherwise a setting "NAME VALUE"; # starts a comment.
        /// </summary>
        public static void Load(string libraryFile, string languageFile)
        {
            Config = new CConfig();
            Graphics = new CGraphics();
            Songs = new CSongs();
            Game = new CGame();
            Profiles = new CProfiles();
            Playlist = new CPlaylists();
            Themes = new CThemes();
            Language = new CLanguage(XDocument.Load(languageFile).Root.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value));
            foreach (string line in File.ReadLines(libraryFile).Select(l => l.Trim()).Where(l => l != "" && l[0] != '#'))
            {
                string[] words = line.Split(' ', 2);
                string[] parts = words[1].Split('|', StringSplitOptions.TrimEntries);
                switch (words[0])
                {
                    case "profile":
                        Profiles.All.Add(new CProfile(Guid.NewGuid(), parts[0], parts[1]));
                        break;
                    case "song":
                        Songs.All.Add(new CSong(Songs.All.Count, parts[0], parts[1], parts[2], parts[3] == "duet", parts[4] == "medley"));
                        break;
                    case "playlist":
                        Playlist.All.Add(new CPlaylist(parts[0], parts[1].Split(';', StringSplitOptions.TrimEntries)
                            .Select(title => new CPlaylistSong(Songs.All.Single(song => song.Title == title).Id)).ToList()));
                        break;
                    default:
                        Config.Settings[words[0]] = words[1].Trim();
                        break;
                }
            }
        }
    }

    public class CConfig
    {
        public readonly Dictionary<string, string> Settings = [];

        public int GetMaxNumMics() => int.Parse(Settings["mics"]);
        public ESongSorting GetSongSorting() => Enum.Parse<ESongSorting>("TR_CONFIG_" + Settings["sorting"], true);
        public EOffOn GetIgnoreArticles() => Enum.Parse<EOffOn>("TR_CONFIG_" + Settings["ignorearticles"], true);
        public EOffOn GetTabs() => Enum.Parse<EOffOn>("TR_CONFIG_" + Settings["tabs"], true);
    }

    /// <summary>FadeTo only notes the next screen; the host shows it once the current command is handled.</summary>
    public class CGraphics
    {
        public readonly Dictionary<EScreen, IMenu> Screens = [];
        public IMenu NextScreen;

        public void FadeTo(IMenu screen) => NextScreen = screen;
        public void FadeTo(EScreen screen) => NextScreen = Screens[screen];
        public IMenu GetScreen(EScreen screen) => Screens[screen];
    }

    public class CSongs
    {
        public readonly List<CSong> All = [];
        public readonly HashSet<int> PartySongsSung = [];
        private List<CSong> _Sorted = [];
        private ESongSorting _Sorting;
        private EOffOn _Tabs;
        private int _Category = -1;

        public IEnumerable<CSong> GetSongs() => All;
        public CSong GetSongById(int songId) => All[songId];
        public void AddPartySongSung(int songId) => PartySongsSung.Add(songId);
        public void ResetSongSung(int catIndex) => PartySongsSung.Clear();

        /// <summary>Categories depend on the sorting alone, so an index means the same under every filter.</summary>
        public string[] GetCategoryNames(ESongSorting sorting) =>
            sorting == ESongSorting.TR_CONFIG_NONE ? [] : All.Select(song => _GetCategory(song, sorting)).Distinct().Order().ToArray();

        public void SortSongs(ESongSorting sorting, EOffOn tabs, EOffOn ignoreArticles, string searchString, EDuetOptions duetOptions, int playlistId)
        {
            _Sorting = sorting;
            _Tabs = tabs;
            _Sorted = All.Where(song => duetOptions == EDuetOptions.ShowAll || song.IsDuet == (duetOptions == EDuetOptions.ShowOnlyDuets))
                .Where(song => playlistId == -1 || CBase.Playlist.All[playlistId].Songs.Any(entry => entry.SongId == song.Id))
                .Where(song => (song.Artist + " " + song.Title).Contains(searchString ?? "", StringComparison.OrdinalIgnoreCase))
                .OrderBy(song => _GetCategory(song, sorting))
                .ThenBy(song => ignoreArticles == EOffOn.TR_CONFIG_ON && song.Artist.StartsWith("The ") ? song.Artist[4..] : song.Artist)
                .ThenBy(song => song.Title).ToList();
        }

        public void SetCategory(int categoryIndex) => _Category = categoryIndex;

        /// <summary>The sorted songs, only those of the set category when tabs are on.</summary>
        public List<CSong> GetVisibleSongs()
        {
            if (_Tabs == EOffOn.TR_CONFIG_OFF || _Category < 0)
                return _Sorted;
            string category = GetCategoryNames(_Sorting)[_Category];
            return _Sorted.Where(song => _GetCategory(song, _Sorting) == category).ToList();
        }

        private static string _GetCategory(CSong song, ESongSorting sorting) =>
            sorting == ESongSorting.TR_CONFIG_ARTIST ? song.Artist : sorting == ESongSorting.TR_CONFIG_GENRE ? song.Genre : "";
    }

    public class CGame
    {
        private SPlayer[] _Players = [];
        private readonly List<(CSong Song, EGameMode GameMode)> _Songs = [];
        private CPoints _Points;

        public void Reset() => _Points = null;
        public void ClearSongs() => _Songs.Clear();
        public void SetNumPlayer(int numPlayer) => _Players = new SPlayer[numPlayer];
        public SPlayer[] GetPlayers() => _Players;
        public void AddSong(int songId, EGameMode gameMode) => _Songs.Add((CBase.Songs.GetSongById(songId), gameMode));
        public int GetNumSongs() => _Songs.Count;
        public CSong GetSong(int index) => _Songs[index].Song;
        public EGameMode GetGameMode(int index) => _Songs[index].GameMode;
        public CPoints GetPoints() => _Points;
        public void SetPoints(CPoints points) => _Points = points;
    }

    public record CProfile(Guid Id, string Name, string Avatar);

    public class CProfiles
    {
        public readonly List<CProfile> All = [];

        public string GetPlayerName(Guid profileId, int playerNum) => All.Single(profile => profile.Id == profileId).Name;
        public CTextureRef GetAvatar(Guid profileId) => new(All.Single(profile => profile.Id == profileId).Avatar);
    }

    public record CPlaylistSong(int SongId);
    public record CPlaylist(string Name, List<CPlaylistSong> Songs);

    public class CPlaylists
    {
        public readonly List<CPlaylist> All = [];

        public string[] GetPlaylistNames() => All.Select(playlist => playlist.Name).ToArray();
        public int GetSongCount(int playlistId) => All[playlistId].Songs.Count;
        public CPlaylistSong GetSong(int playlistId, int index) => All[playlistId].Songs[index];
    }

    /// <summary>A key that has no text is shown as it is, so plain text passes through.</summary>
    public class CLanguage(Dictionary<string, string> texts)
    {
        /// <summary>
        /// partyModeId is ignored in this stub, so a party mode's keys are looked up in the host's
        /// one table; Vocaluxe looks a party mode's own texts up by that id.
        /// </summary>
        public string Translate(string key, int partyModeId = -1) => texts.GetValueOrDefault(key, key);
    }

    public class CThemes
    {
        public readonly Dictionary<string, SColorF> Colors = [];

        /// <summary>
        /// partyModeId is ignored in this stub, so every party mode shares the colours the themes
        /// loaded; Vocaluxe reads a party mode's own theme colours by that id.
        /// </summary>
        public bool GetColor(string name, int partyModeId, out SColorF color) => Colors.TryGetValue(name, out color);
    }
}
