// Stand-in for the host game's library: the enums, structs and small types that party modes use.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VocaluxeLib
{
    public enum EOffOn { TR_CONFIG_OFF, TR_CONFIG_ON }
    public enum ESongSorting { TR_CONFIG_NONE, TR_CONFIG_ARTIST, TR_CONFIG_GENRE }
    public enum EDuetOptions { ShowAll, DontDisplay, ShowOnlyDuets }
    public enum ESongSource { SongDB, Category, Playlist }
    public enum EGameMode { Normal, Medley, Duet }
    public enum EScreen { Party, Song, Sing }
    public enum EAspect { LetterBox }
    public enum Keys { Enter, Escape, Back, Up, Down, Left, Right }

    public struct SKeyEvent
    {
        public Keys Key;
        public bool KeyPressed;
    }

    public struct SMouseEvent
    {
        public int X, Y;
        public bool LB, RB;
    }

    public static class CHelper
    {
        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Shared.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}

namespace VocaluxeLib.Draw
{
    public struct SRectF
    {
        public float X, Y, W, H;
    }

    public struct SColorF
    {
        public float R, G, B, A;

        /// <summary>Reads "#RRGGBB"; null gives white.</summary>
        public static SColorF Parse(string hex)
        {
            int rgb = hex == null ? 0xFFFFFF : int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
            return new SColorF { R = (rgb >> 16) / 255f, G = (rgb >> 8 & 255) / 255f, B = (rgb & 255) / 255f, A = 1f };
        }

        public override string ToString() => $"#{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}";
    }

    public class CTextureRef(string name)
    {
        public readonly string Name = name;
    }
}

namespace VocaluxeLib.Songs
{
    public record CSong(int Id, string Artist, string Title, string Genre, bool IsDuet, bool Medley)
    {
        public bool IsGameModeAvailable(EGameMode gameMode) => gameMode switch
        {
            EGameMode.Duet => IsDuet,
            EGameMode.Medley => Medley,
            _ => !IsDuet
        };
    }
}

namespace VocaluxeLib.Game
{
    public struct SPlayer
    {
        public Guid ProfileId;
        public int VoiceNr;
        public double Points;
    }

    /// <summary>The points of a game: one array of players a round (a round is one song).</summary>
    public class CPoints(SPlayer[][] rounds)
    {
        public int NumRounds => rounds.Length;

        public SPlayer[] GetPlayer(int round, int numPlayer) => rounds[round][..Math.Min(numPlayer, rounds[round].Length)];
    }
}

namespace VocaluxeLib.PartyModes
{
    public struct SScreenSongOptions
    {
        public SSelectionOptions Selection;
        public SSortingOptions Sorting;
    }

    public struct SSelectionOptions
    {
        public bool RandomOnly, PartyMode, CategoryChangeAllowed, SelectNextRandomSong;
        public int[] NumJokers;
        public string[] TeamNames;
        public int SongIndex, CategoryIndex;
    }

    public struct SSortingOptions
    {
        public string SearchString;
        public bool SearchActive;
        public EDuetOptions DuetOptions;
        public int FilterPlaylistId;
        public EOffOn IgnoreArticles, Tabs;
        public ESongSorting SongSorting;
    }
}
