// Stand-in for the host game's party mode base class: what the host calls on a party mode.
using System.Collections.Generic;
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes
{
    public abstract class CPartyMode(int id)
    {
        public readonly int ID = id;
        protected SScreenSongOptions _ScreenSongOptions;
        protected readonly Dictionary<string, IMenu> _Screens = [];

        public abstract int MinMics { get; }
        public abstract int MaxMics { get; }
        public abstract int MinPlayers { get; }
        public abstract int MaxPlayers { get; }
        public abstract int MinTeams { get; }
        public abstract int MaxTeams { get; }
        public abstract int MinPlayersPerTeam { get; }
        public abstract int MaxPlayersPerTeam { get; }

        public void AddScreen(CMenuParty screen, string name) => _Screens[name] = screen;

        public virtual bool Init() => true;
        public abstract void SetDefaults();
        public abstract void UpdateGame();
        public abstract IMenu GetStartScreen();
        public abstract SScreenSongOptions GetScreenSongOptions();
        public abstract void OnSongChange(int songIndex, ref SScreenSongOptions screenSongOptions);
        public abstract void OnCategoryChange(int categoryIndex, ref SScreenSongOptions screenSongOptions);
        public abstract void SetSearchString(string searchString, bool visible);
        public abstract void JokerUsed(int teamNr);
        public abstract void SongSelected(int songId);
        public abstract void LeavingHighscore();
    }
}
