/*
 * Holds a single flag, IsEnableLog, which is false unless set.
 */
namespace Talvitec.Model
{
    public class RemoteConfig
    {
        public bool IsEnableLog { get; set; }

    }
}
