using System;
using System.Linq;

namespace VocaluxeLib.PartyModes.PartnerSwap
{
    /// <summary>
    /// Songs screen: where the songs come from and how they are sung. Like the Config screen it
    /// edits GameData directly, so every slide change is stored at once, including on the way back.
    /// </summary>
    public class CPartyScreenPartnerSwapSongs : CPartyScreenPartnerSwap
    {
        private const string _SelectSlideSongSource = "SelectSlideSongSource";
        private const string _SelectSlideSorting = "SelectSlideSorting";
        private const string _SelectSlideCategory = "SelectSlideCategory";
        private const string _SelectSlidePlaylist = "SelectSlidePlaylist";
        private const string _SelectSlideGameMode = "SelectSlideGameMode";
        private const string _SelectSlideNumMedleySongs = "SelectSlideNumMedleySongs";
        private const string _ButtonNext = "ButtonNext";
        private const string _ButtonBack = "ButtonBack";

        private const int _MaxMedleySongs = 10;

        protected override int _ScreenVersion => 1;

        public override void Init()
        {
            base.Init();
            _ThemeSelectSlides = new string[] { _SelectSlideSongSource, _SelectSlideSorting, _SelectSlideCategory,
                _SelectSlidePlaylist, _SelectSlideGameMode, _SelectSlideNumMedleySongs };
            _ThemeButtons = new string[] { _ButtonNext, _ButtonBack };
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
                    _PartyMode.Back();
                    break;
                case Keys.Enter:
                    _OnSelect();
                    break;
                case Keys.Left:
                case Keys.Right:
                    // The sorting may have changed, so store it and rebuild the category slide.
                    _UpdateSlides();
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
                _PartyMode.Back();

            return true;
        }

        public override void OnShow()
        {
            base.OnShow();
            // Each slide lists its values in enum order (ESongSource, ESongSorting, then EGameMode's
            // Normal and Medley), so _UpdateSlides casts the selection index straight to the enum.
            _FillSlide(_SelectSlideSongSource, (int)_PartyMode.GameData.SongSource,
                "TR_SCREENSONGS_SOURCE_ALL", "TR_SCREENSONGS_SOURCE_CATEGORY", "TR_SCREENSONGS_SOURCE_PLAYLIST");
            _FillSlide(_SelectSlideSorting, (int)_PartyMode.GameData.Sorting, Enum.GetNames<ESongSorting>());
            _UpdateCategorySlide();
            _FillSlide(_SelectSlidePlaylist, _PartyMode.GameData.PlaylistId, CBase.Playlist.GetPlaylistNames());
            _FillSlide(_SelectSlideGameMode, (int)_PartyMode.GameData.GameMode, "TR_SCREENSONGS_MODE_NORMAL", "TR_SCREENSONGS_MODE_MEDLEY");
            _FillSlide(_SelectSlideNumMedleySongs, _PartyMode.GameData.NumMedleySongs - 1,
                Enumerable.Range(1, _MaxMedleySongs).Select(i => i.ToString()).ToArray());
        }

        public override bool UpdateGame()
        {
            return true;
        }

        private void _OnSelect()
        {
            // Store the slides before leaving, so Back also keeps the edited settings.
            _UpdateSlides();
            if (_Buttons[_ButtonBack].Selected)
                _PartyMode.Back();
            if (_Buttons[_ButtonNext].Selected)
                _PartyMode.Next();
        }

        private void _FillSlide(string name, int selection, params string[] values)
        {
            _SelectSlides[name].Clear();
            foreach (string value in values)
                _SelectSlides[name].AddValue(CBase.Language.Translate(value, PartyModeId));
            _SelectSlides[name].Selection = selection;
        }

        private void _UpdateSlides()
        {
            _PartyMode.GameData.SongSource = (ESongSource)_SelectSlides[_SelectSlideSongSource].Selection;
            _PartyMode.GameData.Sorting = (ESongSorting)_SelectSlides[_SelectSlideSorting].Selection;
            _PartyMode.GameData.CategoryIndex = _SelectSlides[_SelectSlideCategory].Selection;
            _PartyMode.GameData.PlaylistId = _SelectSlides[_SelectSlidePlaylist].Selection;
            _PartyMode.GameData.GameMode = (EGameMode)_SelectSlides[_SelectSlideGameMode].Selection;
            _PartyMode.GameData.NumMedleySongs = _SelectSlides[_SelectSlideNumMedleySongs].Selection + 1;
            // Runs last, so the categories follow the sorting just read.
            _UpdateCategorySlide();
        }

        // The categories follow the sorting; an index past the new list is kept inside it.
        private void _UpdateCategorySlide()
        {
            _FillSlide(_SelectSlideCategory, _PartyMode.GameData.CategoryIndex, CBase.Songs.GetCategoryNames(_PartyMode.GameData.Sorting));
            _PartyMode.GameData.CategoryIndex = _SelectSlides[_SelectSlideCategory].Selection;
        }
    }
}
