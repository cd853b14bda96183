/*
 * Pairs a link-account result type with a message; the constructor takes the type first, then the
 * message.
 */
namespace CaldaTra.Extended.Cloud.Common.Authentication
{
    public class LinkAccountResult
    {
        public string Message { get; set; }
        public LinkAccountResultType ResultType { get; set; }

        public LinkAccountResult(LinkAccountResultType type, string message)
        {
            ResultType = type;
            Message = message;
        }
    }
}
