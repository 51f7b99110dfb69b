/*
 * Pairs a broadcaster package name with a 64-bit package count.
 */
namespace Talvitec.Model
{
    public class BroadCasterBouquestsDto
    {
        public string BroadCastPackageName { get; set; }
        public long PackageCount { get; set; }
    }
}
