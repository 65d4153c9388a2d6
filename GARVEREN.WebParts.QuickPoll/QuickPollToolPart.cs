/*
 * Provides the editor pane for the QuickPoll web part, where the user sets chart width, height,
 * chart type and the survey list to chart. CreateChildControls builds the text boxes and
 * drop-downs. It fills the survey drop-down from the current web's survey lists that pass the
 * Choice-field check. SyncChanges copies the web part's saved values into those controls, and
 * ApplyChanges writes the user's edits back. Errors in any of the three are caught and kept in
 * toolPartException. ApplyChanges passes that message to the web part's AnyExceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.DataVisualization.Charting;

namespace GARVEREN.WebParts.QuickPoll
{
    /// <summary>
    /// Edits whatever part is in WebPartToEdit, but only acts when that part casts to QuickPoll.
    /// </summary>
    class QuickPollToolPart : System.Web.UI.WebControls.WebParts.EditorPart
    {
        private TextBox width, height;
        private DropDownList chartType;

        System.Collections.Generic.List<SPWeb> allWebsColection = null;
        private DropDownList ddSurveyLists = null;

        QuickPoll objWebPart = null;
        /// <summary>
        /// Holds the last caught error message; an empty string means no error is pending.
        /// </summary>
        string toolPartException = string.Empty;

        public QuickPollToolPart()
        {
            this.ID = "QuickPollToolPart";
            this.Title = "Select Chart type and Survey List";
            this.ChromeType = PartChromeType.TitleAndBorder;
        }

        //Methods to retrieve list collection with Quick Poll Entity
        private bool CheckQuickPollCompatibility(SPList checkList)
        {
            // Returns true at the first Choice field with at least two choices and ignores fields
            // of other types, so a survey whose only Choice field has one option is left out.
            foreach (SPField fl in checkList.Fields)
            {
                if (fl.Type == SPFieldType.Choice)
                {
                    // A poll's question is a Choice field, as QuickPoll reads it.
                    SPFieldChoice spFC = (SPFieldChoice)fl;
                    if (spFC.Choices.Count > 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private List<SPList> GetAllSurveyLists(SPWeb curWeb)
        {

            List<SPList> surveyColl = new List<SPList>();
            // Only survey-type lists are examined; the result keeps the order in which they are
            // enumerated.
            foreach (SPList spList in curWeb.GetListsOfType(SPBaseType.Survey))
            {
                if (CheckQuickPollCompatibility(spList))
                {
                    surveyColl.Add(spList);
                }
            }
            return surveyColl;
        }

        protected override void CreateChildControls()
        {

            try
            {
                // Cleared here so a message from an earlier control build is not forwarded again.
                toolPartException = string.Empty;

                this.Controls.Add(new LiteralControl("Width (px):<br />"));
                width = new TextBox();
                this.Controls.Add(width);
                this.Controls.Add(new LiteralControl("<br /><br />"));

                this.Controls.Add(new LiteralControl("Height (px):<br />"));
                height = new TextBox();
                this.Controls.Add(height);
                this.Controls.Add(new LiteralControl("<br /><br />"));

                this.Controls.Add(new LiteralControl("Chart Type:<br />"));
                chartType = new DropDownList();
                // Item text is the enum name, which the switch in ApplyChanges and FindByText in
                // SyncChanges both match on, so a new chart type must be added in all three
                // places.
                chartType.Items.Add(SeriesChartType.Doughnut.ToString());
                chartType.Items.Add(SeriesChartType.Pie.ToString());
                chartType.Items.Add(SeriesChartType.Pyramid.ToString());
                this.Controls.Add(chartType);

                //Create list collection controls

                this.Controls.Add(new LiteralControl("<br /><br />Select Survey List:<br/>"));
                allWebsColection = new List<SPWeb>();
                SPWeb spWeb = SPControl.GetContextWeb(this.Context);
                ddSurveyLists = new DropDownList();

                List<SPList> listsColl = GetAllSurveyLists(spWeb);

                if (listsColl.Count > 0)
                {
                    foreach (SPList list in listsColl)
                    {
                        // The title serves as both text and value, so SurveyListName stores a list
                        // title and SyncChanges matches on it.
                        ddSurveyLists.Items.Add(new ListItem(list.Title, list.Title));
                    }
                }

                if (ddSurveyLists != null)
                {
                    this.Controls.Add(ddSurveyLists);
                }

            }
            catch (Exception ex)
            {
                // Controls created before the failure stay in place, but later ones may stay null;
                // ApplyChanges then fails on them and forwards the error through its own catch.
                toolPartException = ex.Message;
            }
        }

        //Saves the values from the tool part controls into the web part
        public override bool ApplyChanges()
        {
            this.EnsureChildControls(); //Ensures that we have the control objects created
            try
            {
                objWebPart = this.WebPartToEdit as QuickPoll;

                //Sanity check
                if (objWebPart != null)
                {
                    //If any exceptions, save it in the web part object
                    if (toolPartException != string.Empty)
                    {
                        // Only a non-empty message is forwarded; otherwise the existing
                        // AnyExceptions value is left as it was.
                        objWebPart.AnyExceptions = toolPartException;
                    }

                    // SelectedIndex is below zero when the drop-down has no items, for example
                    // when no compatible survey exists, so the name is cleared.
                    if (ddSurveyLists.SelectedIndex < 0)
                    {
                        objWebPart.SurveyListName = string.Empty;
                    }
                    else
                    {
                        objWebPart.SurveyListName = ddSurveyLists.SelectedItem.Value;
                    }

                    //Save values into Web Part
                    string selectedChart = chartType.SelectedItem.Text;
                    // Text that matches no case leaves the web part's ChartType unchanged.
                    switch (selectedChart)
                    {
                        case "Doughnut":
                            objWebPart.ChartType = SeriesChartType.Doughnut;
                            break;
                        case "Pie":
                            objWebPart.ChartType = SeriesChartType.Pie;
                            break;
                        case "Pyramid":
                            objWebPart.ChartType = SeriesChartType.Pyramid;
                            break;
                    }

                    try
                    {
                        // An empty box keeps the stored width; "300" sets 300, while "300px" makes
                        // Parse throw, and the rethrown message reaches the outer catch and
                        // AnyExceptions.
                        if (!width.Text.Equals(string.Empty)) objWebPart.ChartWidth = Int32.Parse(width.Text);
                    }
                    catch
                    {
                        throw new Exception("ERROR: you must type only numbers in the Width text box.");
                    }

                    try
                    {
                        // Width, survey list and chart type are already written at this point, so
                        // a bad height still leaves those earlier changes applied.
                        if (!height.Text.Equals(string.Empty)) objWebPart.ChartHeight = Int32.Parse(height.Text);
                    }
                    catch
                    {
                        throw new Exception("ERROR: you must type only numbers in the Height text box.");
                    }


                }
                else
                {
                    // Returned only when the edited part is not a QuickPoll.
                    return false; //Web Part is not proper
                }

            }
            catch (Exception ex)
            {
                //Save any exception and return true
                toolPartException = ex.Message;
                // The null check covers a failure before or during the cast, when there is no web
                // part to receive the message.
                if (objWebPart != null) objWebPart.AnyExceptions = toolPartException;
            }
            // A failure still returns true, so the page does not stop. The message is passed on
            // to the web part's AnyExceptions.
            return true;

        }

        //Used to Sync up the data from the Saved Edit box to the current tool part control boxes
        public override void SyncChanges()
        {
            try
            {
                this.EnsureChildControls();
                objWebPart = this.WebPartToEdit as QuickPoll;

                //Sanity check
                if (objWebPart != null)
                {
                    // These locals shadow the text box fields, which is why the controls are
                    // reached through this.width and this.height below.
                    int width = objWebPart.ChartWidth;
                    int height = objWebPart.ChartHeight;
                    SeriesChartType schart = objWebPart.ChartType;

                    // FindByText returns null for a chart type outside the three items; the
                    // resulting exception skips the width, height and survey syncing below.
                    chartType.Items.FindByText(schart.ToString()).Selected = true;
                    this.width.Text = width.ToString();
                    this.height.Text = height.ToString();

                    //Sync Survey List selection
                    string dbListName = objWebPart.SurveyListName;

                    // If no title matches, no item is explicitly selected, so the drop-down shows
                    // its first entry.
                    for (int i = 0; i < ddSurveyLists.Items.Count; i++)
                    {
                        if (ddSurveyLists.Items[i].Value == dbListName)
                        {
                            ddSurveyLists.Items[i].Selected = true;
                            //Stop iterating as soon as a selection is found
                            break;
                        }
                    }

                }


            }
            catch (Exception ex)
            {
                // The message is not shown here; it reaches the web part only on the next
                // ApplyChanges call.
                toolPartException = ex.Message;
            }
        }
    }
}
