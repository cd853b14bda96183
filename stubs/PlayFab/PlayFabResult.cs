// Stand-in for the PlayFab SDK's call results: PlayFabResult<T>, PlayFabError and the error
// codes the project and this stand-in's title server use.
using System.Text;

namespace PlayFab
{
    /// <summary>
    /// Either Error or Result is set: a failed call has a null Result.
    /// </summary>
    public class PlayFabResult<TResult> where TResult : class
    {
        public PlayFabError Error;
        public TResult Result;
    }

    public class PlayFabError
    {
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        /// <summary>
        /// One line per piece: the message, then the details the server gave.
        /// </summary>
        public string GenerateErrorReport()
        {
            var report = new StringBuilder();
            report.Append(HttpCode).Append(' ').Append(HttpStatus).Append(": ").Append(ErrorMessage);
            if (ErrorDetails != null)
            {
                foreach (var detail in ErrorDetails)
                {
                    report.Append('\n').Append(detail.Key).Append(": ").Append(string.Join(", ", detail.Value));
                }
            }

            return report.ToString();
        }
    }

    /// <summary>
    /// Travels by name in the title server's error answers.
    /// </summary>
    public enum PlayFabErrorCode
    {
        Unknown,
        ConnectionError,
        ServiceUnavailable,
        InvalidParams,
        NotAuthenticated,
        AccountNotFound,
        AccountAlreadyLinked,
        LinkedAccountAlreadyClaimed,
        LinkedDeviceAlreadyClaimed,
        InvalidDisplayName,
        NameNotAvailable,
        ItemNotFound,
        StoreNotFound,
        WrongVirtualCurrency,
        WrongPrice,
        InsufficientFunds,
        InvalidReceipt,
        ReceiptAlreadyUsed,
        AdPlacementNotFound,
        AllAdPlacementViewsAlreadyConsumed,
    }
}
