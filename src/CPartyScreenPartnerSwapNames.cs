/*
 * Player selection for the partner swap party. It reuses the generic name selection menu with a
 * fixed player count and no teams, loads the profile list kept in GameData, and writes the chosen
 * list back when the player leaves either way.
 */
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.PartnerSwap
{
    public class CPartyScreenPartnerSwapNames : CMenuPartyNameSelection
    {
        private new CPartyModePartnerSwap _PartyMode;

        protected override int _ScreenVersion => 1;

        public override void Init()
        {
            base.Init();
            // A typed view of the base party mode, hiding the inherited field.
            _PartyMode = (CPartyModePartnerSwap)base._PartyMode;

            // The count comes from the config screen and cannot be changed here.
            _AllowChangePlayerNum = false;
            _Teams = false;
        }

        public override void OnShow()
        {
            base.OnShow();
            // The trim below compares the stored profile list against _NumPlayer, removing entries
            // from the end.
            SetPartyModeData(_PartyMode.GameData.NumPlayer);
            // The profile list is persistent: drop the profiles which no longer fit
            while (_PartyMode.GameData.ProfileIds.Count > _NumPlayer)
                _PartyMode.GameData.ProfileIds.RemoveAt(_PartyMode.GameData.ProfileIds.Count - 1);
            // The stored list is passed as the single team.
            SetPartyModeProfiles([_PartyMode.GameData.ProfileIds]);
        }

        public override void Back()
        {
            // With one team list, the selection is saved before going back as well as forward.
            if (_TeamList.Length == 1)
                _PartyMode.GameData.ProfileIds = _TeamList[0];
            _PartyMode.Back();
        }

        public override void Next()
        {
            if (_TeamList.Length == 1)
                _PartyMode.GameData.ProfileIds = _TeamList[0];
            _PartyMode.Next();
        }
    }
}
