namespace Talvitec.Common
{
    /// <summary>
    /// The numbers differ from PackChannelDetails, where the curated pack is 2, so do not cast
    /// between them.
    /// </summary>
    public enum ViewPackageEnum
    {
        TalvitecCuratePack = 1,
        TalvitecBouquet = 2,
        BroadcasterBouquet = 3,
        BroadcasterAlarcarte = 4
    }
}
