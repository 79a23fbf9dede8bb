/*
 * Shows the partner swap party's hub between songs. It has a ranking table, the pair who sing next
 * and the player who sits out, the best pair so far, the last song's result and, once the party is
 * finished, the champion. LoadTheme clones the theme's row template into one CRankRow per possible
 * player. OnShow refreshes everything from GameData and restarts a stopwatch, and UpdateGame then
 * calls _UpdateAnimations every frame to slide rows from their previous to their new rank and pop
 * texts in. _LastSeenSongs persists across showings, so the animation plays only once per new song
 * result. Keys and mouse both route to _OnBack and _OnSelect, which use an exit confirmation popup
 * to choose between returning, advancing or fading to the party screen.
 */
using System.Collections.Generic;
using System.Diagnostics;
using VocaluxeLib.Draw;
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.PartnerSwap
{
    /// <summary>
    /// One ranking line: clones of the template elements, the player shown, and 0-based
    /// OldRank/NewRank between which the row's Y is interpolated.
    /// </summary>
    internal class CRankRow
    {
        public CSwapPlayer Player;
        public CStatic Highlight;
        public CStatic Avatar;
        public CText Pos;
        public CText Name;
        public CText Songs;
        public CText Average;
        public int OldRank, NewRank;
    }

    public class CPartyScreenPartnerSwapMain : CPartyScreenPartnerSwap
    {
        private const string _TextPopupReallyExit = "TextPopupReallyExit";
        private const string _TextPass = "TextPass";
        private const string _TextRowPos = "TextRowPos";
        private const string _TextRowName = "TextRowName";
        private const string _TextRowSongs = "TextRowSongs";
        private const string _TextRowAverage = "TextRowAverage";
        private const string _TextPairName1 = "TextPairName1";
        private const string _TextPairName2 = "TextPairName2";
        private const string _TextAmp = "TextAmp";
        private const string _TextTogether = "TextTogether";
        private const string _TextPause = "TextPause";
        private const string _TextLastResult = "TextLastResult";
        private const string _TextHarmony = "TextHarmony";
        private const string _TextBestLabel = "TextBestLabel";
        private const string _TextBestNames = "TextBestNames";
        private const string _TextBestScore = "TextBestScore";
        private const string _TextChampionLabel = "TextChampionLabel";
        private const string _TextChampion = "TextChampion";
        private const string _ButtonNextRound = "ButtonNextRound";
        private const string _ButtonBack = "ButtonBack";
        private const string _ButtonExit = "ButtonExit";
        private const string _ButtonPopupYes = "ButtonPopupYes";
        private const string _ButtonPopupNo = "ButtonPopupNo";
        private const string _StaticPopupBG = "StaticPopupBG";
        private const string _StaticRowHighlight = "StaticRowHighlight";
        private const string _StaticRowAvatar = "StaticRowAvatar";
        private const string _StaticPairAvatar1 = "StaticPairAvatar1";
        private const string _StaticPairAvatar2 = "StaticPairAvatar2";
        private const string _StaticBestAvatar1 = "StaticBestAvatar1";
        private const string _StaticBestAvatar2 = "StaticBestAvatar2";
        private const string _ParticleEffectChampion = "ParticleEffectChampion";

        /// <summary>
        /// A row for rank r sits at Y 260 + 54·r, so rank 2 sits at 368.
        /// </summary>
        private const float _FirstRowY = 260f;
        private const float _RowStep = 54f;
        // Rank slide: rows change position once the results are in
        private const float _RankDelay = 300f;
        /// <summary>
        /// Milliseconds, compared directly with the stopwatch's ElapsedMilliseconds.
        /// </summary>
        private const float _RankDuration = 700f;
        private const float _PopDuration = 700f;

        /// <summary>
        /// While true, Back and Enter act on the popup instead of the main buttons.
        /// </summary>
        private bool _ExitPopupVisible;
        /// <summary>
        /// Theme color keys for ranks 0 to 2, indexed by NewRank.
        /// </summary>
        private readonly string[] _RankColors = { "Top1Color", "Top2Color", "Top3Color" };
        private List<CRankRow> _Rows;

        private readonly Stopwatch _AnimTimer = new Stopwatch();
        /// <summary>
        /// Starts at -1 so it never equals a real song count.
        /// </summary>
        private int _LastSeenSongs = -1;
        private bool _ShowNewResult;

        /// <summary>
        /// Theme font heights saved at load. The animations scale these base values, so repeated
        /// frames do not compound the scaling.
        /// </summary>
        private float _LastResultHeight, _HarmonyHeight, _ChampionHeight;
        /// <summary>
        /// Theme rect of the first pair avatar, saved because the outro moves that avatar.
        /// _UpdatePair restores it.
        /// </summary>
        private SRectF _PairAvatar1Rect;

        protected override int _ScreenVersion => 1;

        public override void Init()
        {
            base.Init();
            _ThemeTexts = new string[] { _TextPopupReallyExit, _TextPass, _TextRowPos, _TextRowName, _TextRowSongs, _TextRowAverage,
                _TextPairName1, _TextPairName2, _TextAmp, _TextTogether, _TextPause, _TextLastResult, _TextHarmony,
                _TextBestLabel, _TextBestNames, _TextBestScore, _TextChampionLabel, _TextChampion };
            _ThemeButtons = new string[] { _ButtonNextRound, _ButtonBack, _ButtonExit, _ButtonPopupYes, _ButtonPopupNo };
            _ThemeStatics = new string[] { _StaticPopupBG, _StaticRowHighlight, _StaticRowAvatar,
                _StaticPairAvatar1, _StaticPairAvatar2, _StaticBestAvatar1, _StaticBestAvatar2 };
            _ThemeParticleEffects = new string[] { _ParticleEffectChampion };
        }

        public override void LoadTheme(string xmlPath)
        {
            base.LoadTheme(xmlPath);
            _Rows = new List<CRankRow>();
            // One row per possible player. Rows beyond the current ranking are hidden in
            // _UpdateRanking.
            for (int i = 0; i < _PartyMode.MaxPlayers; i++)
            {
                var row = new CRankRow
                {
                    Highlight = CMenu.GetNewStatic(_Statics[_StaticRowHighlight]),
                    Avatar = CMenu.GetNewStatic(_Statics[_StaticRowAvatar]),
                    Pos = CMenu.GetNewText(_Texts[_TextRowPos]),
                    Name = CMenu.GetNewText(_Texts[_TextRowName]),
                    Songs = CMenu.GetNewText(_Texts[_TextRowSongs]),
                    Average = CMenu.GetNewText(_Texts[_TextRowAverage])
                };
                row.Avatar.Aspect = EAspect.LetterBox;
                _AddStatic(row.Highlight);
                _AddStatic(row.Avatar);
                _AddText(row.Pos);
                _AddText(row.Name);
                _AddText(row.Songs);
                _AddText(row.Average);
                _Rows.Add(row);
            }
            // The templates are hidden, and only their clones are drawn.
            _Statics[_StaticRowHighlight].Visible = false;
            _Statics[_StaticRowAvatar].Visible = false;
            _Texts[_TextRowPos].Visible = false;
            _Texts[_TextRowName].Visible = false;
            _Texts[_TextRowSongs].Visible = false;
            _Texts[_TextRowAverage].Visible = false;

            _Statics[_StaticPairAvatar1].Aspect = EAspect.LetterBox;
            _Statics[_StaticPairAvatar2].Aspect = EAspect.LetterBox;
            _Statics[_StaticBestAvatar1].Aspect = EAspect.LetterBox;
            _Statics[_StaticBestAvatar2].Aspect = EAspect.LetterBox;
            _PairAvatar1Rect = _Statics[_StaticPairAvatar1].Rect;
            _LastResultHeight = _Texts[_TextLastResult].Font.Height;
            _HarmonyHeight = _Texts[_TextHarmony].Font.Height;
            _ChampionHeight = _Texts[_TextChampion].Font.Height;
        }

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            base.HandleInput(keyEvent);

            if (keyEvent.KeyPressed)
                return true;

            switch (keyEvent.Key)
            {
                case Keys.Escape:
                case Keys.Back:
                    _OnBack();
                    break;
                case Keys.Enter:
                    _OnSelect();
                    break;
            }
            return true;
        }

        public override bool HandleMouse(SMouseEvent mouseEvent)
        {
            base.HandleMouse(mouseEvent);

            if (mouseEvent.LB && _IsMouseOverCurSelection(mouseEvent))
                _OnSelect();
            if (mouseEvent.RB)
                _OnBack();

            return true;
        }

        public override void OnShow()
        {
            base.OnShow();

            // Animate the transition when a new song result is there
            _ShowNewResult = _PartyMode.GameData.LastPair != null && _PartyMode.GameData.NumSongsSung != _LastSeenSongs;
            _LastSeenSongs = _PartyMode.GameData.NumSongsSung;

            // _UpdateRanking reads _ShowNewResult, so the flag must be computed first.
            _UpdateRanking();
            _UpdatePair();
            _UpdateBestPair();
            _UpdateLastResult();

            // Restarted before the first _UpdateAnimations, so the first frame shows t = 0, with
            // rows still at their old ranks.
            _AnimTimer.Reset();
            _AnimTimer.Start();
            _UpdateAnimations();

            bool anySongSung = _PartyMode.GameData.NumSongsSung > 0;
            // Back is offered only before any song. After that Exit replaces it, and it asks for
            // confirmation unless the party is finished.
            _Buttons[_ButtonBack].Visible = !anySongSung;
            _Buttons[_ButtonExit].Visible = anySongSung;
            _Buttons[_ButtonNextRound].Visible = !_PartyMode.IsFinished;

            // The popup is closed on every showing.
            _ShowPopup(false);
            if (_PartyMode.IsFinished)
                _SelectElement(_Buttons[_ButtonExit]);
            else
                _SelectElement(_Buttons[_ButtonNextRound]);
        }

        public override bool UpdateGame()
        {
            _UpdateAnimations();
            return true;
        }

        private void _OnBack()
        {
            // Checks run in order: close an open popup, go back if nothing was sung, end a
            // finished party, otherwise ask for confirmation.
            if (_ExitPopupVisible)
                _ShowPopup(false);
            else if (_PartyMode.GameData.NumSongsSung == 0)
                _PartyMode.Back();
            else if (_PartyMode.IsFinished)
                _EndParty();
            else
                _ShowPopup(true);
        }

        private void _OnSelect()
        {
            if (_ExitPopupVisible)
            {
                if (_Buttons[_ButtonPopupYes].Selected)
                    _EndParty();
                if (_Buttons[_ButtonPopupNo].Selected)
                    _ShowPopup(false);
            }
            else
            {
                // Visible is checked along with Selected, so a hidden button never triggers its
                // action.
                if (_Buttons[_ButtonNextRound].Selected && _Buttons[_ButtonNextRound].Visible)
                    _PartyMode.Next();
                if (_Buttons[_ButtonBack].Selected && _Buttons[_ButtonBack].Visible)
                    _PartyMode.Back();
                if (_Buttons[_ButtonExit].Selected && _Buttons[_ButtonExit].Visible)
                {
                    if (_PartyMode.IsFinished)
                        _EndParty();
                    else
                        _ShowPopup(true);
                }
            }
        }

        private void _EndParty()
        {
            CBase.Graphics.FadeTo(EScreen.Party);
        }

        private void _ShowPopup(bool visible)
        {
            _ExitPopupVisible = visible;
            _Statics[_StaticPopupBG].Visible = _ExitPopupVisible;
            _Texts[_TextPopupReallyExit].Visible = _ExitPopupVisible;
            _Buttons[_ButtonPopupYes].Visible = _ExitPopupVisible;
            _Buttons[_ButtonPopupNo].Visible = _ExitPopupVisible;
            // Focus starts on No, so an immediate Enter closes the popup instead of ending the
            // party.
            if (_ExitPopupVisible)
                _SelectElement(_Buttons[_ButtonPopupNo]);
        }

        // Cubic in/out, for the smooth rank changes
        private static float _EaseInOut(float t) => t < 0.5f ? 4f * t * t * t : 1f - (float)System.Math.Pow(-2f * t + 2f, 3) / 2f;
        // Slight overshoot, for the texts that pop in
        private static float _EaseOutBack(float t)
        {
            // The result is 0 at t=0 and 1 at t=1, with an overshoot in between. At t=0.5 it is 1
            // − 2.70158·0.125 + 1.70158·0.25 ≈ 1.088.
            const float c1 = 1.70158f;
            return 1f + (c1 + 1f) * (float)System.Math.Pow(t - 1f, 3) + c1 * (float)System.Math.Pow(t - 1f, 2);
        }

        private string _GetName(CSwapPlayer player) => CBase.Profiles.GetPlayerName(player.ProfileId, 0);

        private string _GetPairNames(CSwapPair pair) => _GetName(pair.Players[0]) + " & " + _GetName(pair.Players[1]);

        private void _UpdateRanking()
        {
            // Players ordered by rank, so the list index is the 0-based rank.
            var ranking = _PartyMode.GetRanking();
            // Without a new result the old and new rankings are the same list, so no row moves.
            var oldRanking = _ShowNewResult ? _PartyMode.GameData.PreviousRanking : ranking;

            for (int i = 0; i < _Rows.Count; i++)
            {
                CRankRow row = _Rows[i];
                bool visible = i < ranking.Count;
                // Rows are bound to players by their index in GameData.Players. The rank only
                // decides where the row is drawn.
                row.Player = visible ? _PartyMode.GameData.Players[i] : null;

                row.Avatar.Visible = visible;
                row.Pos.Visible = visible;
                row.Name.Visible = visible;
                row.Songs.Visible = visible;
                row.Average.Visible = visible;
                // Reset here and recomputed below, so a former leader loses the highlight.
                row.Highlight.Visible = false;
                if (!visible)
                    continue;

                row.NewRank = ranking.IndexOf(row.Player);
                row.OldRank = oldRanking.IndexOf(row.Player);
                // A player missing from the previous ranking starts at the new rank and does not
                // slide.
                if (row.OldRank < 0)
                    row.OldRank = row.NewRank;

                row.Avatar.Texture = CBase.Profiles.GetAvatar(row.Player.ProfileId);
                row.Name.Text = _GetName(row.Player);
                row.Songs.Text = row.Player.NumSongs.ToString();
                row.Average.Text = row.Player.Average.ToString("N0");
                // Shown 1-based, so NewRank 0 reads "1.".
                row.Pos.Text = (row.NewRank + 1) + ".";

                // Show the highlight only if the player really sung
                row.Highlight.Visible = row.NewRank == 0 && row.Player.NumSongs > 0;
                SColorF color = _Texts[_TextRowName].Color;
                // A top-three color applies only if the player has sung and the theme defines the
                // color. Otherwise the template name color is used.
                if (row.Player.NumSongs > 0 && row.NewRank < _RankColors.Length &&
                    CBase.Themes.GetColor(_RankColors[row.NewRank], PartyModeId, out SColorF themeColor))
                {
                    color = themeColor;
                }
                row.Pos.Color = color;
                row.Name.Color = color;
            }
        }

        // Place a rank row: avatar, highlight and name/songs/average columns are vertical aligned
        private void _PlaceRow(CRankRow row, float y)
        {
            // Centers the element on the name text's height. A 40-high text with a 50-high
            // highlight puts it 5 above y.
            row.Highlight.Y = y + (_Texts[_TextRowName].H - row.Highlight.H) / 2f;
            row.Avatar.Y = y + (_Texts[_TextRowName].H - row.Avatar.H) / 2f;
            row.Pos.Y = y;
            row.Name.Y = y;
            row.Songs.Y = y;
            row.Average.Y = y;
        }

        private void _UpdatePair()
        {
            bool finished = _PartyMode.IsFinished;
            CSwapPair pair = _PartyMode.CurrentPair;
            // Not shown after the party ends or when there is no current pair.
            bool showPair = !finished && pair != null;

            _Statics[_StaticPairAvatar2].Visible = showPair;
            _Texts[_TextPairName1].Visible = showPair;
            _Texts[_TextPairName2].Visible = showPair;
            _Texts[_TextAmp].Visible = showPair;
            _Texts[_TextTogether].Visible = showPair;
            _Texts[_TextPass].Visible = showPair;
            CSwapPlayer rest = _PartyMode.CurrentBreak;
            _Texts[_TextPause].Visible = showPair && rest != null;
            // The pause text is filled whenever someone sits out, even while hidden.
            if (rest != null)
                _Texts[_TextPause].Text = CBase.Language.Translate("TR_SCREENMAIN_PAUSE", PartyModeId) + " " + _GetName(rest);

            // Restores the theme rect before any outro repositioning, because the finished branch
            // below moves this avatar.
            _Statics[_StaticPairAvatar1].MaxRect = _PairAvatar1Rect;
            // Also shown when finished, because it then displays the winner.
            _Statics[_StaticPairAvatar1].Visible = showPair || finished;
            if (showPair)
            {
                _Statics[_StaticPairAvatar1].Texture = CBase.Profiles.GetAvatar(pair.Players[0].ProfileId);
                _Statics[_StaticPairAvatar2].Texture = CBase.Profiles.GetAvatar(pair.Players[1].ProfileId);

                _Texts[_TextPairName1].Text = _GetName(pair.Players[0]);
                _Texts[_TextPairName2].Text = _GetName(pair.Players[1]);
                // Shown as times + 1, so a pair who sang together twice before reads 3 in place of
                // %n.
                int times = _PartyMode.GetTimesTogether(pair.Players[0], pair.Players[1]);
                _Texts[_TextTogether].Text = times == 0 ? CBase.Language.Translate("TR_SCREENMAIN_FIRST_TIME", PartyModeId)
                    : CBase.Language.Translate("TR_SCREENMAIN_TIMES_TOGETHER", PartyModeId).Replace("%n", (times + 1).ToString());
                // Indices are 0-based and shown 1-based. PassIndex 0 with 3 passes reads "1 / 3",
                // and the song count comes from the current pass's list.
                _Texts[_TextPass].Text = CBase.Language.Translate("TR_SCREENMAIN_PASS", PartyModeId) + " "
                    + (_PartyMode.GameData.PassIndex + 1) + " / " + _PartyMode.GameData.Passes.Count
                    + "   ·   " + CBase.Language.Translate("TR_SCREENMAIN_SONG", PartyModeId) + " "
                    + (_PartyMode.GameData.PairIndex + 1) + " / " + _PartyMode.GameData.Passes[_PartyMode.GameData.PassIndex].Count;
            }

            // Outro: winner avatar at the center + party-popper effect
            _Texts[_TextChampionLabel].Visible = finished;
            _Texts[_TextChampion].Visible = finished;
            _ParticleEffects[_ParticleEffectChampion].Visible = finished;
            if (finished)
            {
                // The winner is the first entry of the ranking.
                CSwapPlayer winner = _PartyMode.GetRanking()[0];
                _Texts[_TextChampion].Text = _GetName(winner);
                _Statics[_StaticPairAvatar1].Texture = CBase.Profiles.GetAvatar(winner.ProfileId);
                // Center Avatar1 between the two avatar slots
                float centerX = (_PairAvatar1Rect.X + _Statics[_StaticPairAvatar2].Rect.X + _Statics[_StaticPairAvatar2].Rect.W) / 2f;
                _Statics[_StaticPairAvatar1].X = centerX - _PairAvatar1Rect.W / 2f;
                _Statics[_StaticPairAvatar1].Y = _PairAvatar1Rect.Y + 60f;
            }
        }

        private void _UpdateBestPair()
        {
            CSwapPair pair = _PartyMode.GameData.BestPair;
            bool visible = pair != null;
            _Statics[_StaticBestAvatar1].Visible = visible;
            _Statics[_StaticBestAvatar2].Visible = visible;
            _Texts[_TextBestNames].Visible = visible;
            _Texts[_TextBestScore].Visible = visible;
            // The label key depends on whether the party is finished. It is set before the early
            // return, so it updates even with no best pair.
            _Texts[_TextBestLabel].Text = _PartyMode.IsFinished ? "TR_SCREENMAIN_BEST_PAIR_FINAL" : "TR_SCREENMAIN_BEST_PAIR";
            if (!visible)
                return;

            _Statics[_StaticBestAvatar1].Texture = CBase.Profiles.GetAvatar(pair.Players[0].ProfileId);
            _Statics[_StaticBestAvatar2].Texture = CBase.Profiles.GetAvatar(pair.Players[1].ProfileId);
            _Texts[_TextBestNames].Text = _GetPairNames(pair);
            // N0 gives thousands separators and no decimals.
            _Texts[_TextBestScore].Text = pair.PairScore.ToString("N0");
        }

        private void _UpdateLastResult()
        {
            CSwapPair pair = _PartyMode.GameData.LastPair;
            // The last result is hidden once the party is finished.
            _Texts[_TextLastResult].Visible = pair != null && !_PartyMode.IsFinished;
            // The harmony line is shown only when the last pair earned a positive bonus.
            _Texts[_TextHarmony].Visible = pair != null && pair.Bonus > 0 && !_PartyMode.IsFinished;
            if (pair == null)
                return;

            _Texts[_TextLastResult].Text = CBase.Language.Translate("TR_SCREENMAIN_LAST_SONG", PartyModeId) + " "
                + _GetPairNames(pair) + "   ·   " + pair.PairScore.ToString("N0");
            _Texts[_TextHarmony].Text = CBase.Language.Translate("TR_SCREENMAIN_HARMONY_BONUS", PartyModeId)
                + " +" + pair.Bonus;
        }

        private void _UpdateAnimations()
        {
            // Milliseconds since OnShow restarted the timer.
            long t = _AnimTimer.ElapsedMilliseconds;

            // Rows slide to their new place (only after a song has been scored)
            float rankT = _ShowNewResult ? _EaseInOut(System.Math.Max(0f, System.Math.Min(1f, (t - _RankDelay) / _RankDuration))) : 1f;

            foreach (CRankRow row in _Rows)
            {
                // Rows without a player are hidden and are not placed.
                if (row.Player == null)
                    continue;
                float oldY = _FirstRowY + row.OldRank * _RowStep;
                float newY = _FirstRowY + row.NewRank * _RowStep;
                _PlaceRow(row, oldY + (newY - oldY) * rankT);
            }

            // Result and harmony bonus pop in
            float popT = (_ShowNewResult && t < _PopDuration) ? 0.3f + 0.7f * _EaseOutBack(t / _PopDuration) : 1f;
            // popT starts at 0.3 and reaches 1 at 700 ms, overshooting in between (about 1.06 at
            // 350 ms). Without a new result it stays at 1.
            _Texts[_TextLastResult].Font.Height = _LastResultHeight * popT;
            _Texts[_TextHarmony].Font.Height = _HarmonyHeight * popT;

            // The champion pops in, then pulses gently
            if (_PartyMode.IsFinished)
            {
                // Pops in on every showing of a finished party, whether or not there is a new
                // result. It then pulses ±3% with a period of about 1.43 s (1.4π rad/s).
                float championT = t < _PopDuration ? 0.3f + 0.7f * _EaseOutBack(t / _PopDuration)
                    : 1f + 0.03f * (float)System.Math.Sin((t - _PopDuration) / 1000.0 * System.Math.PI * 1.4);
                _Texts[_TextChampion].Font.Height = _ChampionHeight * championT;
            }
        }
    }
}
