using Microsoft.SharePoint;
using System.Web; 

namespace GARVEREN.Library.DataAccess
{
    public static class DataAccessCommon
    {
        public static SPUser GetCurrentUser()
        {
            return GetCurrentWeb().CurrentUser;
        }

        public static SPWeb GetCurrentWeb()
        {
            // Requires HttpContext.Current, so calls from timer jobs or console code fail here.
            using (SPSite site = new SPSite(HttpContext.Current.Request.Url.ToString()))
            {
                // The returned web outlives its disposed site and is never disposed by these
                // methods.
                return site.OpenWeb();
            }
        }
    }
}
