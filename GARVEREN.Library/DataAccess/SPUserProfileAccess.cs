/*
 * Looks up SharePoint user profiles and profile property definitions. Each method opens a site at
 * the URL from Common.GetCurrentSiteHomeUrl, builds a ServerContext and a UserProfileManager from
 * it, and disposes the site on return. No state is kept between calls, so the methods can be
 * called in any order.
 */
using Microsoft.SharePoint;
using Microsoft.Office.Server;
using Microsoft.Office.Server.UserProfiles;
using GARVEREN.Library.Utilities; 

namespace GARVEREN.Library.DataAccess
{
    public class SPUserProfileAccess
    {
        public UserProfile GetCurrentUserProfile()
        {
            using (SPSite site = new SPSite( Common.GetCurrentSiteHomeUrl()))
            {
                UserProfile profile = null;
                ServerContext context = ServerContext.GetContext(site);
                // The user comes from a separate site opened from the current request URL, while
                // profiles are read through the home site's context.
                SPUser user = DataAccessCommon.GetCurrentUser();
                UserProfileManager profileManager = new UserProfileManager(context);

                // A login name without a profile leaves profile null, so callers must handle a
                // null result.
                if (profileManager.UserExists(user.LoginName))
                {
                    profile = profileManager.GetUserProfile(user.LoginName);
                }
                return profile;
            }
        }

        /// <summary>
        /// Pass in a SPUser get back user profile..
        /// </summary>
        public UserProfile GetUserProfile(SPUser user)
        {
           using (SPSite site = new SPSite( Common.GetCurrentSiteHomeUrl()))
            {
                ServerContext context = ServerContext.GetContext(site);
                UserProfile profile = null;
                UserProfileManager profileManager = new UserProfileManager(context);

                // Same existence check as for the current user: null comes back when no profile
                // matches the login name.
                if (profileManager.UserExists(user.LoginName))
                {
                    profile = profileManager.GetUserProfile(user.LoginName);
                }

                return profile; 
            }
        }


        /// <summary>
        /// This will determine if a certain profile property exists.. useful when we are looking up properties such as HR ID 
        /// that may not exist till we start rolling out this solution. 
        /// </summary>
        public bool DoesProfilePropertyExist(string propertyName)
        {
            Property prop = null;
            bool propertyExists = false;

            using (SPSite site = new SPSite( Common.GetCurrentSiteHomeUrl()))
            {
                ServerContext context = ServerContext.GetContext(site);
                UserProfileManager profileManager = new UserProfileManager(context);

                // A null result here means the property is not defined, so the method returns
                // false.
                prop = profileManager.Properties.GetPropertyByName(propertyName);

                if (prop != null)
                    propertyExists = true;
   
            }
            return propertyExists; 
        }
    }
}
