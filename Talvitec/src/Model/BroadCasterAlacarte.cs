/*
 * Pairs a broadcaster à-la-carte package name with a 64-bit package count.
 */
namespace Talvitec.Model
{
    public class BroadcasterAlacarte
    {
        public string BroadCastAlacartePackageName { get; set; }
        public long PackageCount { get; set; }
    }
}
