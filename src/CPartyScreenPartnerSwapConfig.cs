/*
 * Lets players set the options of a partner swap party before it starts: player count, passes,
 * harmony bonus, duet song mix and jokers. OnShow fills every select slide from the party mode's
 * GameData. Enter, Left/Right or a left click on the current selection then writes all slide
 * selections back into GameData through _UpdateSlides. That call also rebuilds the passes slide,
 * because its range depends on the player count. Leaving the screen is handed to the party mode's
 * Back and Next, and the values are always stored before those are called.
 */
using VocaluxeLib.Draw;

namespace VocaluxeLib.PartyModes.PartnerSwap
{
    public class CPartyScreenPartnerSwapConfig : CPartyScreenPartnerSwap
    {
        private const string _SelectSlideNumPlayers = "SelectSlideNumPlayers";
        private const string _SelectSlideNumPasses = "SelectSlideNumPasses";
        private const string _SelectSlideHarmonyBonus = "SelectSlideHarmonyBonus";
        private const string _SelectSlideDuetSongs = "SelectSlideDuetSongs";
        private const string _SelectSlideNumJokers = "SelectSlideNumJokers";
        private const string _ButtonNext = "ButtonNext";
        private const string _ButtonBack = "ButtonBack";

        protected override int _ScreenVersion => 1;

        public override void Init()
        {
            base.Init();
            // These names are the keys used later to index _SelectSlides and _Buttons.
            _ThemeSelectSlides = new string[] { _SelectSlideNumPlayers, _SelectSlideNumPasses, _SelectSlideHarmonyBonus,
                _SelectSlideDuetSongs, _SelectSlideNumJokers };
            _ThemeButtons = new string[] { _ButtonNext, _ButtonBack };
        }

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            base.HandleInput(keyEvent);

            // Events flagged KeyPressed are consumed with no action, and only the Key switch below
            // reacts.
            if (keyEvent.KeyPressed)
                return true;

            switch (keyEvent.Key)
            {
                case Keys.Escape:
                case Keys.Back:
                    _PartyMode.Back();
                    break;

                case Keys.Enter:
                    // Values are stored before the button check, so leaving with Enter keeps the
                    // current choices.
                    _UpdateSlides();
                    if (_Buttons[_ButtonBack].Selected)
                        _PartyMode.Back();
                    if (_Buttons[_ButtonNext].Selected)
                        _PartyMode.Next();
                    break;

                // Left and Right can change a slide value, so GameData is synced at once, and the
                // passes slide follows a new player count immediately.
                case Keys.Left:
                case Keys.Right:
                    _UpdateSlides();
                    break;
            }
            return true;
        }
        public override bool HandleMouse(SMouseEvent mouseEvent)
        {
            base.HandleMouse(mouseEvent);

            // Same sequence as Enter: save the slides, then act on a selected Back or Next button.
            if (mouseEvent.LB && _IsMouseOverCurSelection(mouseEvent))
            {
                _UpdateSlides();
                if (_Buttons[_ButtonBack].Selected)
                    _PartyMode.Back();
                if (_Buttons[_ButtonNext].Selected)
                    _PartyMode.Next();
            }
            // A right click always goes back, even after a left click was handled in the same
            // event.
            if (mouseEvent.RB)
                _PartyMode.Back();

            return true;
        }

        public override void OnShow()
        {
            base.OnShow();
            _SelectSlides[_SelectSlideNumPlayers].Clear();
            // The values run from MinPlayers to MaxPlayers, so the selection index is the count
            // minus MinPlayers, which _UpdateSlides reverses.
            for (int i = _PartyMode.MinPlayers; i <= _PartyMode.MaxPlayers; i++)
                _SelectSlides[_SelectSlideNumPlayers].AddValue(i.ToString());
            _SelectSlides[_SelectSlideNumPlayers].SelectedValue = _PartyMode.GameData.NumPlayer.ToString();
            // Built after the player slide because the passes range depends on NumPlayer.
            _UpdatePassesSlide();
            _SelectSlides[_SelectSlideHarmonyBonus].Clear();
            _SelectSlides[_SelectSlideHarmonyBonus].AddValue(CBase.Language.Translate("TR_BUTTON_NO", PartyModeId));
            _SelectSlides[_SelectSlideHarmonyBonus].AddValue(CBase.Language.Translate("TR_BUTTON_YES", PartyModeId));
            // Index 0 is No and 1 is Yes, matching the comparison with 1 in _UpdateSlides.
            _SelectSlides[_SelectSlideHarmonyBonus].Selection = _PartyMode.GameData.HarmonyBonus ? 1 : 0;
            _SelectSlides[_SelectSlideDuetSongs].Clear();
            _SelectSlides[_SelectSlideDuetSongs].AddValue(CBase.Language.Translate("TR_SCREENCONFIG_DUETS_MIXED", PartyModeId));
            _SelectSlides[_SelectSlideDuetSongs].AddValue(CBase.Language.Translate("TR_SCREENCONFIG_DUETS_ONLY", PartyModeId));
            _SelectSlides[_SelectSlideDuetSongs].AddValue(CBase.Language.Translate("TR_SCREENCONFIG_DUETS_NONE", PartyModeId));
            // The order Mixed, Only, None must match the EDuetSongs values, since the selection is
            // cast to and from the enum.
            _SelectSlides[_SelectSlideDuetSongs].Selection = (int)_PartyMode.GameData.DuetSongs;
            _SelectSlides[_SelectSlideNumJokers].Clear();
            // The values are 0..MaxJokers, so the selection index equals the joker count.
            for (int i = 0; i <= CPartyModePartnerSwap.MaxJokers; i++)
                _SelectSlides[_SelectSlideNumJokers].AddValue(i.ToString());
            _SelectSlides[_SelectSlideNumJokers].SelectedValue = _PartyMode.GameData.NumJokers.ToString();
        }

        /// <summary>
        /// Nothing animates here; there is no per-frame work.
        /// </summary>
        public override bool UpdateGame()
        {
            return true;
        }

        private void _UpdateSlides()
        {
            // Map slide indices back to values, e.g. with MinPlayers 3, selection 1 means 4
            // players.
            _PartyMode.GameData.NumPlayer = _SelectSlides[_SelectSlideNumPlayers].Selection + _PartyMode.MinPlayers;
            // Pass values start at 1, so selection 2 means 3 passes. _UpdatePassesSlide clamps
            // this afterwards.
            _PartyMode.GameData.NumPasses = _SelectSlides[_SelectSlideNumPasses].Selection + 1;
            _PartyMode.GameData.HarmonyBonus = _SelectSlides[_SelectSlideHarmonyBonus].Selection == 1;
            _PartyMode.GameData.DuetSongs = (EDuetSongs)_SelectSlides[_SelectSlideDuetSongs].Selection;
            _PartyMode.GameData.NumJokers = _SelectSlides[_SelectSlideNumJokers].Selection;
            // Rebuilt after NumPlayer is set, so the passes range and NumPasses follow the new
            // player count.
            _UpdatePassesSlide();
        }

        // Number of passes follows the player count (cf. CPartyModePartnerSwap.GetMaxPasses)
        private void _UpdatePassesSlide()
        {
            // Example: if GetMaxPasses returns 4 and NumPasses was 6, it becomes Min(4, 6) = 4,
            // and Max(1, …) keeps it at least 1.
            int maxPasses = CPartyModePartnerSwap.GetMaxPasses(_PartyMode.GameData.NumPlayer);
            _PartyMode.GameData.NumPasses = System.Math.Max(1, System.Math.Min(maxPasses, _PartyMode.GameData.NumPasses));
            _SelectSlides[_SelectSlideNumPasses].Clear();
            for (int i = 1; i <= maxPasses; i++)
                _SelectSlides[_SelectSlideNumPasses].AddValue(i.ToString());
            // The values are 1..maxPasses, so 4 passes selects index 3.
            _SelectSlides[_SelectSlideNumPasses].Selection = _PartyMode.GameData.NumPasses - 1;
        }
    }
}
