// Stand-in for the host game: a console program that loads the party mode, shows its screens and
// the host's own party, song and sing screens, reads typed commands and prints the shown screen.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using VocaluxeLib;
using VocaluxeLib.Menu;
using VocaluxeLib.PartyModes;

CHost host = new(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "library.txt"));
Console.WriteLine(host.Print());
for (string line; (line = Console.ReadLine()) != null;)
    Console.WriteLine(host.Command(line));

public class CHost
{
    public const string PartyModeName = "PartnerSwap";
    public readonly CPartyMode PartyMode;
    public IMenu Screen;
    private readonly Stopwatch _SinceShown = new();

    /// <summary>Sets the services on CBase, then loads the party mode and its screens and shows the party screen.</summary>
    public CHost(string libraryFile)
    {
        string folder = Path.Combine(AppContext.BaseDirectory, "PartyModes", PartyModeName);
        CBase.Load(libraryFile, Path.Combine(folder, "Languages", "en.xml"));
        Type[] types = Assembly.Load(PartyModeName).GetTypes();
        PartyMode = (CPartyMode)Activator.CreateInstance(types.Single(type => type.IsSubclassOf(typeof(CPartyMode))), 0);
        foreach (Type type in types.Where(type => !type.IsAbstract && type.IsSubclassOf(typeof(CMenuParty))))
        {
            var screen = (CMenuParty)Activator.CreateInstance(type);
            PartyMode.AddScreen(screen, type.Name);
            screen.AssignPartyMode(PartyMode);
            screen.Init();
            screen.LoadTheme(Path.Combine(folder, "Themes"));
        }
        CBase.Graphics.Screens[EScreen.Party] = new CScreenParty(PartyMode);
        CBase.Graphics.Screens[EScreen.Song] = new CScreenSong(PartyMode);
        CBase.Graphics.Screens[EScreen.Sing] = new CScreenSing(PartyMode);
        CBase.Graphics.FadeTo(EScreen.Party);
        _ShowNext();
    }

    /// <summary>Handles one typed line and returns what the screen then shows.</summary>
    public string Command(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1].Trim() : "";
        string message = "";
        if (Enum.TryParse(words[0], true, out Keys key) && Enum.IsDefined(key) && arg == "")
        {
            Screen.HandleInput(new SKeyEvent { Key = key, KeyPressed = true });
            Screen.HandleInput(new SKeyEvent { Key = key, KeyPressed = false });
        }
        else if (words[0] == "click" && Screen is CMenu menu)
            message = menu.Click(arg) ? "" : "no element " + arg;
        else if (words[0] == "rclick")
            Screen.HandleMouse(new SMouseEvent { RB = true });
        else
            message = (Screen as CHostScreen)?.Command(words[0], arg) ?? "unknown command: " + line;
        _ShowNext();
        return (message == "" ? "" : "! " + message + "\n") + Print();
    }

    /// <summary>Draws frames until a second has passed since the screen was shown, so animations settle, then prints it.</summary>
    public string Print()
    {
        while (_SinceShown.ElapsedMilliseconds < 1000)
        {
            Screen.UpdateGame();
            Thread.Sleep(20);
        }
        Screen.UpdateGame();
        return Screen.Draw();
    }

    private void _ShowNext()
    {
        while (CBase.Graphics.NextScreen != null)
        {
            Screen = CBase.Graphics.NextScreen;
            CBase.Graphics.NextScreen = null;
            Screen.OnShow();
            _SinceShown.Restart();
        }
    }
}
