/*
 * Holds a version number as a string rather than a numeric type.
 */
namespace Talvitec.Model
{
    public class VersionDetails
    {
        public string Version_Number { get; set; }
    }
}
