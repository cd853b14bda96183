/*
 * Names a linked account by platform and id; both stay settable after construction.
 */
namespace CaldaTra.Extended.Cloud.Common.Authentication
{
    public class LinkedAccountInfo
    {
        public LinkedAccountPlatform Platform { get; set; }
        public string Id { get; set; }

        /// <summary>
        /// Empty form: platform None and an empty id, never a null id.
        /// </summary>
        public LinkedAccountInfo()
        {
            Platform = LinkedAccountPlatform.None;
            Id = string.Empty;
        }

        public LinkedAccountInfo(LinkedAccountPlatform platform, string id)
        {
            Platform = platform;
            Id = id;
        }
    }

}
