/*
 * Plain state record with an integer id, a name and a helpline number string.
 */
namespace Talvitec.Model
{
    public class State
    {
        public int StateID { get; set; }
        public string StateName { get; set; }
        public string helpLineNo { get; set; }
    }
}
