using Microsoft.SharePoint;
using System.Web; 

namespace GARVEREN.Library.DataAccess
{
    public static class DataAccessCommon
    {
        public static SPUser GetCurrentUser()
        {
            // The web and its site are opened for this call alone, so both are disposed here.
            using (SPWeb web = GetCurrentWeb())
            using (SPSite site = web.Site)
            {
                return web.CurrentUser;
            }
        }

        public static SPWeb GetCurrentWeb()
        {
            // Requires HttpContext.Current, so calls from timer jobs or console code fail here.
            SPSite site = new SPSite(HttpContext.Current.Request.Url.ToString());
            // The site stays open for the returned web; the caller disposes both (web.Site).
            return site.OpenWeb();
        }
    }
}
