// Stand-in for the PlayFab SDK's PlayFabAuthenticationContext: the session a request is made
// for. The client sends ClientSessionTicket as the X-Authorization header.
namespace PlayFab
{
    public class PlayFabAuthenticationContext
    {
        public string ClientSessionTicket;
        public string PlayFabId;
        public string EntityToken;

        public PlayFabAuthenticationContext()
        {
        }
    }
}
