/*
 * Extends BaseOutputDto with a single password string.
 */
using SQLiteNetExtensions.Attributes;

namespace Talvitec.Model
{
    public class UserPasswordDto : BaseOutputDto
    {
        public string UserPassword { get; set; }
    }
}
