/*
 * Login outcome holding a success flag, error text and user, all false or null until a caller sets
 * them.
 */
namespace CaldaTra.Extended.Cloud.Common.Authentication
{
    public class CloudLoginResult
    {
        public bool WasSuccess { get; set; }
        public string Error { get; set; }
        public UserInfo User { get; set; }


        public CloudLoginResult()
        {

        }
    }
}
