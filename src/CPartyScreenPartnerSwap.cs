/*
 * Base class for the partner swap party screens; it exposes the party mode as its concrete type.
 */
using VocaluxeLib;
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.PartnerSwap;

public abstract class CPartyScreenPartnerSwap : CMenuParty
{
    protected new CPartyModePartnerSwap _PartyMode;

    public override void Init()
    {
        base.Init();

        _PartyMode = (CPartyModePartnerSwap)base._PartyMode;
    }
}
