// Stand-in for the host game's menu library: screens, their theme elements, key and mouse input,
// and printing a screen as text in place of drawing it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VocaluxeLib.Draw;
using VocaluxeLib.PartyModes;

namespace VocaluxeLib.Menu
{
    public interface IMenu
    {
        bool HandleInput(SKeyEvent keyEvent);
        bool HandleMouse(SMouseEvent mouseEvent);
        void OnShow();
        bool UpdateGame();
        /// <summary>The screen as text: the host prints it in place of drawing it.</summary>
        string Draw();
    }

    public abstract class CMenuElement
    {
        public string Name;
        public SRectF Rect;
        public bool Visible = true;
        public bool Selected;

        public float X { get => Rect.X; set => Rect.X = value; }
        public float Y { get => Rect.Y; set => Rect.Y = value; }
        public float H => Rect.H;

        internal CMenuElement Clone() => (CMenuElement)MemberwiseClone();
        internal abstract string Draw();
    }

    public struct SFont
    {
        public float Height;
    }

    public class CText : CMenuElement
    {
        public string Text = "";
        public SColorF Color = SColorF.Parse(null);
        public SFont Font;

        internal override string Draw() => Text == "" ? "" : CBase.Language.Translate(Text)
            + (Color.ToString() == "#FFFFFF" ? "" : " " + Color);
    }

    public class CStatic : CMenuElement
    {
        public CTextureRef Texture;
        public EAspect Aspect;
        public SRectF MaxRect { set => Rect = value; }

        internal override string Draw() => "(" + Texture?.Name + ")";
    }

    public class CButton : CMenuElement
    {
        public string Text;

        internal override string Draw() => "[" + CBase.Language.Translate(Text) + "]";
    }

    public class CParticleEffect : CMenuElement
    {
        internal override string Draw() => "*" + Name + "*";
    }

    public class CSelectSlide : CMenuElement
    {
        public string Label;
        private readonly List<string> _Values = [];
        private int _Selection = -1;

        /// <summary>Kept inside the values; -1 only while there are none.</summary>
        public int Selection { get => _Selection; set => _Selection = _Values.Count == 0 ? -1 : Math.Clamp(value, 0, _Values.Count - 1); }
        public string SelectedValue { get => _Selection < 0 ? null : _Values[_Selection]; set => Selection = _Values.IndexOf(value); }

        public void Clear()
        {
            _Values.Clear();
            _Selection = -1;
        }

        public void AddValue(string value)
        {
            _Values.Add(value);
            Selection = _Selection;
        }

        internal override string Draw() => CBase.Language.Translate(Label) + ": < " + SelectedValue + " >";
    }

    public abstract class CMenu : IMenu
    {
        protected string[] _ThemeTexts = [], _ThemeButtons = [], _ThemeStatics = [], _ThemeSelectSlides = [], _ThemeParticleEffects = [];
        protected readonly Dictionary<string, CText> _Texts = [];
        protected readonly Dictionary<string, CButton> _Buttons = [];
        protected readonly Dictionary<string, CStatic> _Statics = [];
        protected readonly Dictionary<string, CSelectSlide> _SelectSlides = [];
        protected readonly Dictionary<string, CParticleEffect> _ParticleEffects = [];
        /// <summary>Every element in theme order, then the ones added.</summary>
        private readonly List<CMenuElement> _Elements = [];
        public int PartyModeId;

        protected abstract int _ScreenVersion { get; }

        public static CStatic GetNewStatic(CStatic template) => (CStatic)template.Clone();
        public static CText GetNewText(CText template) => (CText)template.Clone();

        public virtual void Init()
        {
        }

        /// <summary>
        /// Reads xmlPath/NAME.xml, NAME being the class name without its leading C: the screen version,
        /// every element the screen lists, and the theme colours.
        /// </summary>
        public virtual void LoadTheme(string xmlPath)
        {
            string file = Path.Combine(xmlPath, GetType().Name[1..] + ".xml");
            XElement root = XDocument.Load(file).Root;
            if ((int)root.Attribute("Version") != _ScreenVersion)
                throw new InvalidDataException(file + ": screen version " + root.Attribute("Version")?.Value + ", expected " + _ScreenVersion);
            foreach (XElement node in root.Elements())
            {
                string name = (string)node.Attribute("Name");
                if (node.Name == "Color")
                    CBase.Themes.Colors[name] = SColorF.Parse((string)node.Attribute("Value"));
                CMenuElement element = node.Name.LocalName switch
                {
                    "Text" when _ThemeTexts.Contains(name) => _Texts[name] = new CText
                        { Text = (string)node.Attribute("Text") ?? "", Color = SColorF.Parse((string)node.Attribute("Color")) },
                    "Button" when _ThemeButtons.Contains(name) => _Buttons[name] = new CButton { Text = (string)node.Attribute("Text") },
                    "Static" when _ThemeStatics.Contains(name) => _Statics[name] = new CStatic { Texture = new CTextureRef((string)node.Attribute("Texture")) },
                    "SelectSlide" when _ThemeSelectSlides.Contains(name) => _SelectSlides[name] = new CSelectSlide { Label = (string)node.Attribute("Label") },
                    "ParticleEffect" when _ThemeParticleEffects.Contains(name) => _ParticleEffects[name] = new CParticleEffect(),
                    _ => null
                };
                if (element == null)
                    continue;
                element.Name = name;
                element.Rect = new SRectF { X = (float)node.Attribute("X"), Y = (float)node.Attribute("Y"), W = (float)node.Attribute("W"), H = (float)node.Attribute("H") };
                if (element is CText text)
                    text.Font.Height = text.H;
                _Elements.Add(element);
            }
            string missing = _ThemeTexts.Concat(_ThemeButtons).Concat(_ThemeStatics).Concat(_ThemeSelectSlides).Concat(_ThemeParticleEffects)
                .FirstOrDefault(name => !_Elements.Any(element => element.Name == name));
            if (missing != null)
                throw new InvalidDataException(file + ": the theme has no element " + missing);
        }

        /// <summary>Acts on presses: Up/Down move the selection over the visible buttons and slides, Left/Right change the selected slide.</summary>
        public virtual bool HandleInput(SKeyEvent keyEvent)
        {
            List<CMenuElement> selectable = _Elements.Where(element => element.Visible && element is CButton or CSelectSlide).ToList();
            int index = selectable.FindIndex(element => element.Selected);
            if (!keyEvent.KeyPressed || selectable.Count == 0)
                return true;
            if (keyEvent.Key is Keys.Up or Keys.Down)
                _SelectElement(selectable[Math.Clamp(index + (keyEvent.Key == Keys.Up ? -1 : 1), 0, selectable.Count - 1)]);
            if (keyEvent.Key is Keys.Left or Keys.Right && index >= 0 && selectable[index] is CSelectSlide slide)
                slide.Selection += keyEvent.Key == Keys.Left ? -1 : 1;
            return true;
        }

        /// <summary>
        /// Does nothing in this stub, unlike the game's menus, which move the selection to the
        /// element under the mouse; here Click selects the element itself before it sends the
        /// click.
        /// </summary>
        public virtual bool HandleMouse(SMouseEvent mouseEvent) => true;

        /// <summary>Selects the first button or slide when nothing visible is selected.</summary>
        public virtual void OnShow()
        {
            if (!_Elements.Any(element => element.Selected && element.Visible))
                _SelectElement(_Elements.FirstOrDefault(element => element.Visible && element is CButton or CSelectSlide));
        }

        public virtual bool UpdateGame() => true;

        protected void _AddStatic(CStatic staticElement) => _Elements.Add(staticElement);
        protected void _AddText(CText text) => _Elements.Add(text);

        protected void _SelectElement(CMenuElement selected)
        {
            foreach (CMenuElement element in _Elements)
                element.Selected = element == selected;
        }

        protected bool _IsMouseOverCurSelection(SMouseEvent mouseEvent) => _Elements.Any(element => element.Selected && element.Visible
            && mouseEvent.X >= element.X && mouseEvent.X <= element.X + element.Rect.W && mouseEvent.Y >= element.Y && mouseEvent.Y <= element.Y + element.H);

        /// <summary>The host's `click NAME`: selects the visible element and sends a left click at its centre.</summary>
        public bool Click(string name)
        {
            CMenuElement element = _Elements.FirstOrDefault(candidate => candidate.Name == name && candidate.Visible);
            if (element == null)
                return false;
            _SelectElement(element);
            HandleMouse(new SMouseEvent { LB = true, X = (int)(element.X + element.Rect.W / 2), Y = (int)(element.Y + element.H / 2) });
            return true;
        }

        /// <summary>The visible elements in reading order: by Y, then X, one line a Y; the selected one marked with &gt;.</summary>
        public string Draw() => "== " + GetType().Name + " ==\n" + string.Join("\n", _Elements.Where(element => element.Visible && element.Draw() != "")
            .GroupBy(element => (int)Math.Round(element.Y)).OrderBy(line => line.Key)
            .Select(line => string.Join("   ", line.OrderBy(element => element.X).Select(element => (element.Selected ? "> " : "") + element.Draw()))));
    }

    public abstract class CMenuParty : CMenu
    {
        protected CPartyMode _PartyMode;

        public void AssignPartyMode(CPartyMode partyMode)
        {
            _PartyMode = partyMode;
            PartyModeId = partyMode.ID;
        }
    }

    /// <summary>
    /// The host's name picker: a slide over all profiles; Enter on it adds the shown profile to the
    /// single player list, or takes it out if it is in; Next shows only with _NumPlayer profiles.
    /// </summary>
    public abstract class CMenuPartyNameSelection : CMenuParty
    {
        private const string _SelectSlideProfiles = "SelectSlideProfiles";
        private const string _TextChosen = "TextChosen";
        private const string _ButtonNext = "ButtonNext";
        private const string _ButtonBack = "ButtonBack";

        /// <summary>
        /// Neither flag is read in this stub, which keeps every player in one list; the game's name
        /// selection uses them for teams and for letting the player count change.
        /// </summary>
        protected bool _AllowChangePlayerNum = true;
        protected bool _Teams = true;
        protected int _NumPlayer;
        protected List<Guid>[] _TeamList = [[]];

        public override void Init()
        {
            base.Init();
            _ThemeSelectSlides = [_SelectSlideProfiles];
            _ThemeTexts = [_TextChosen];
            _ThemeButtons = [_ButtonNext, _ButtonBack];
        }

        public override void OnShow()
        {
            base.OnShow();
            _SelectSlides[_SelectSlideProfiles].Clear();
            foreach (CProfile profile in CBase.Profiles.All)
                _SelectSlides[_SelectSlideProfiles].AddValue(profile.Name);
        }

        public void SetPartyModeData(int numPlayer) => _NumPlayer = numPlayer;

        public void SetPartyModeProfiles(List<Guid>[] profileIds)
        {
            _TeamList = profileIds.Select(list => new List<Guid>(list)).ToArray();
            _UpdateChosen();
        }

        public abstract void Back();
        public abstract void Next();

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            base.HandleInput(keyEvent);
            if (!keyEvent.KeyPressed && keyEvent.Key is Keys.Escape or Keys.Back)
                Back();
            if (!keyEvent.KeyPressed && keyEvent.Key == Keys.Enter)
                _OnSelect();
            return true;
        }

        public override bool HandleMouse(SMouseEvent mouseEvent)
        {
            if (mouseEvent.LB && _IsMouseOverCurSelection(mouseEvent))
                _OnSelect();
            if (mouseEvent.RB)
                Back();
            return true;
        }

        private void _OnSelect()
        {
            if (_SelectSlides[_SelectSlideProfiles].Selected)
            {
                Guid profileId = CBase.Profiles.All[_SelectSlides[_SelectSlideProfiles].Selection].Id;
                if (!_TeamList[0].Remove(profileId) && _TeamList[0].Count < _NumPlayer)
                    _TeamList[0].Add(profileId);
                _UpdateChosen();
            }
            else if (_Buttons[_ButtonNext].Selected && _Buttons[_ButtonNext].Visible)
                Next();
            else if (_Buttons[_ButtonBack].Selected)
                Back();
        }

        private void _UpdateChosen()
        {
            _Texts[_TextChosen].Text = "Chosen " + _TeamList[0].Count + " / " + _NumPlayer + ": "
                + string.Join(", ", _TeamList[0].Select(profileId => CBase.Profiles.GetPlayerName(profileId, 0)));
            _Buttons[_ButtonNext].Visible = _TeamList[0].Count == _NumPlayer;
        }
    }
}
