using Microsoft.SharePoint;

namespace GARVEREN.Library.Utilities
{
    public static class Common
    {
        /// <summary>
        /// The URL of the current request's site collection.
        /// </summary>
        public static string GetCurrentSiteHomeUrl()
        {
            return SPContext.Current.Site.Url;
        }
    }
}
