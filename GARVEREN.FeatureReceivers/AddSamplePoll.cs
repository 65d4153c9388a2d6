/*
 * On activation, creates a survey list in a web opened from the parent site collection and adds
 * one required three-option choice question to it; the other feature events do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace GARVEREN.FeatureReceivers
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation and uninstallation.
    /// </summary>
    public class AddSamplePoll : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The cast assumes a site-collection-scoped feature and sits outside the try, so other
            // scopes throw here; using disposes the opened web.
            using (SPWeb web = ((SPSite)properties.Feature.Parent).OpenWeb())
            {
                try
                {
                    Guid listGuid = web.Lists.Add("GARVEREN Sample Survey", "Sample Survey", SPListTemplateType.Survey);
                    // Lists.Add returns only the Guid, so the list is fetched to configure it.
                    SPList spList = web.Lists[listGuid];
                    spList.WriteSecurity = 2;
                    string fieldName = "Is SharePoint2010 Exciting";
                    System.Collections.Specialized.StringCollection choices = new System.Collections.Specialized.StringCollection();
                    choices.Add("Yes");
                    choices.Add("No");
                    choices.Add("Cannot Say");
                    // Arguments make the field required and keep its full name as the internal
                    // name.
                    spList.Fields.Add(fieldName, SPFieldType.Choice, true, false, choices);                   
                    // Update saves both WriteSecurity and the new field.
                    spList.Update();
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// Deactivation leaves the created survey in place.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }
}
