/*
 * Shows a one-question poll backed by a SharePoint survey list: the current user picks a choice
 * and votes, then sees a thank-you note with a 3D chart of vote counts and percentages. OnLoad
 * forces CreateChildControls, which finds the survey list by name, checks that it is a survey,
 * reads its first Choice field into a radio list and puts a vote panel inside an UpdatePanel. The
 * Vote button handler adds a list item and sets voteClick. OnPreRender then shows or hides panels
 * based on hasVoted, and RenderContents adds the thanks panel and chart once the user has voted.
 * Any failure goes through HandleException, whose _error flag makes the later page phases skip
 * their work.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.DataVisualization.Charting;
using System.Collections.Generic;
using System.Data;
using Microsoft.SharePoint.WebControls;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI.WebControls;
using System.Runtime.CompilerServices;
using System.Web.UI;
using System.Web;
using System.Text;

namespace GARVEREN.WebParts.QuickPoll {
    /// <summary>
    /// Besides WebPart, implements IWebEditable, so the hidden properties below are edited through
    /// the editor part that CreateEditorParts returns rather than the default property pane.
    /// </summary>
    public class QuickPoll : Microsoft.SharePoint.WebPartPages.WebPart, IWebEditable {

        #region Public Properties

        #region ChartWidth
        /// <summary>
        /// Pixel width passed to Unit.Pixel when the chart is built; it is stored per user, so each
        /// user can size their own chart.
        /// </summary>
        private int chartWidth = 200;

        [WebBrowsable(false), 
        WebDisplayName("Chart Width"),
        WebDescription("Enter the of the chart."),
        Personalizable(PersonalizationScope.User),
        Category("Chart Settings"),
        DefaultValue(200)]
        public int ChartWidth {
            get { return chartWidth; }
            set { chartWidth = value; }
        }
        #endregion ChartWidth

        #region ChartHeight
        /// <summary>
        /// Pixel height of the chart, also stored per user.
        /// </summary>
        private int chartHeight = 200;

        [WebBrowsable(false),
        Personalizable(PersonalizationScope.User),
        WebDisplayName("Chart Height"),
        WebDescription("Enter the of the chart."),
        Category("Chart Settings"),
        DefaultValue(200)]
        public int ChartHeight {
            get { return chartHeight; }
            set { chartHeight = value; }
        }
        #endregion ChartHeight

        #region ChartType
        /// <summary>
        /// Series type used for the results chart. It is shared across all users and defaults to a
        /// pie.
        /// </summary>
        private SeriesChartType chartType = SeriesChartType.Pie;

        [WebBrowsable(false),
        WebDisplayName("Chart Type"),
        Personalizable(PersonalizationScope.Shared),
        Category("Chart Settings"),
        DefaultValue(SeriesChartType.Pie)]
        public SeriesChartType ChartType {
            get { return chartType; }
            set { chartType = value; }
        }
        #endregion ChartType
        #endregion Public Properties

        /// <summary>
        /// Rebuilt on every call to GenerateChart; it is only non-null after a thanks panel has
        /// been created.
        /// </summary>
        Chart Chart1 = null;
        /// <summary>
        /// Once true, CreateChildControls, OnLoad, OnPreRender and RenderContents skip their normal
        /// work, leaving only the message that HandleException placed in Controls.
        /// </summary>
        private bool _error = false;
        SPList surveyList = null;
        SPWeb curWeb = null;
        private string _surveyListName = "GARVEREN Sample Survey";
        public string AnyExceptions = string.Empty;

        private RadioButtonList rblChoices = null;
        private Button lbtnVote = null;
        /// <summary>
        /// Set in CreateChildControls or the vote handler; OnPreRender reads it to choose which
        /// panel is visible.
        /// </summary>
        private bool hasVoted = false;
        private Panel pnlVote = null;
        private Panel pnlThanks = null;
        private SPFieldChoice choiceField = null;
        private List<string> responseList = null;
        /// <summary>
        /// Static name of the survey's Choice field, used as the FieldRef in the CAML count
        /// queries; it is filled from the first Choice field found.
        /// </summary>
        string questionName = string.Empty;
        /// <summary>
        /// Set only after a vote is saved in this request, so RenderContents shows results even
        /// before the author query is rerun.
        /// </summary>
        private bool voteClick = false;
        UpdatePanel updatePanel = null;
        System.Web.UI.WebControls.Image progressImg = null;
        UpdateProgress updateProgress = null;


        #region SurveyListName
        /// <summary>
        /// Title of the survey list looked up in the current web. It is shared for all users and
        /// edited through the editor part.
        /// </summary>
        [WebBrowsable(false),
        Category("Quick Poll"),
        Personalizable(PersonalizationScope.Shared)]
        public string SurveyListName {
            get { return _surveyListName; }
            set { _surveyListName = value; }
        }
        #endregion SurveyListName

        /// <summary>
        /// Builds a table of choices and their vote counts from responseList and questionName,
        /// which GetResultSet or CreateChildControls must fill first; otherwise it returns null.
        /// </summary>
        private DataTable GetResponseSet() {
            DataTable dt = null;

            if (surveyList != null && responseList != null) {
                dt = new DataTable();
                dt.Columns.Add("response", typeof(string));
                dt.Columns.Add("responseCount", typeof(int));

                foreach (string response in responseList) {
                    string choice = response;
                    int responseCount = 0;

                    SPQuery spQuery = new SPQuery();
                    // Both the field name and the choice text are HTML-encoded so that characters
                    // like & or < keep the CAML XML well-formed.
                    spQuery.Query = "<Where><Eq><FieldRef Name='" + SPEncode.HtmlEncode(questionName) + "' /><Value Type=\"Choice\">" + SPEncode.HtmlEncode(choice) + "</Value></Eq></Where>";
                    responseCount = surveyList.GetItems(spQuery).Count;

                    dt.Rows.Add(response, responseCount);
                }
            }

            return dt;
        }

        /// <summary>
        /// Returns true when the list has at least one item whose Author matches the current user's
        /// display name; the query only needs the count, not the items.
        /// </summary>
        private bool UserHasVoted(SPList surveyList) {
            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append("<Where><Eq><FieldRef Name='Author' />");
            sbQuery.Append(string.Format("<Value Type='User'>{0}</Value></Eq></Where>", SPEncode.HtmlEncode(this.curWeb.CurrentUser.Name)));

            SPQuery query = new SPQuery();
            query.Query = sbQuery.ToString();

            SPListItemCollection items = surveyList.GetItems(query);

            if (items.Count > 0) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Builds the vote panel: a radio list in one table row and the Vote button in a nested
        /// table, each added only if it has been created.
        /// </summary>
        private void AddVotePanel() {
            pnlVote = new Panel();
            pnlVote.Controls.Add(new LiteralControl("<table id='VoteTable'><tr><td>"));
            if (rblChoices != null) {
                pnlVote.Controls.Add(rblChoices);
            }
            pnlVote.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            pnlVote.Controls.Add(new LiteralControl("<table id='SurveyButtonTable'><tr><td>"));            
            if (lbtnVote != null) {
                pnlVote.Controls.Add(lbtnVote);
            }
            pnlVote.Controls.Add(new LiteralControl("</td><td>"));
            pnlVote.Controls.Add(new LiteralControl("</td></tr></table>"));
            pnlVote.Controls.Add(new LiteralControl("</td></tr></table>"));
        }
              

        /// <summary>
        /// Same layout as the overload above, but also places the panel in the given UpdatePanel's
        /// content container, so voting triggers a partial postback instead of a full page refresh.
        /// </summary>
        private void AddVotePanel(UpdatePanel voteUpdatePanel) {
            pnlVote = new Panel();
            pnlVote.Controls.Add(new LiteralControl("<table id='VoteTable'><tr><td>"));
            if (rblChoices != null) {
                pnlVote.Controls.Add(rblChoices);
            }
            pnlVote.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            pnlVote.Controls.Add(new LiteralControl("<table id='SurveyButtonTable'><tr><td>"));
            if (lbtnVote != null) {
                pnlVote.Controls.Add(lbtnVote);
            }
            pnlVote.Controls.Add(new LiteralControl("</td><td>"));
            pnlVote.Controls.Add(new LiteralControl("</td></tr></table>"));
            pnlVote.Controls.Add(new LiteralControl("</td></tr></table>"));
            voteUpdatePanel.ContentTemplateContainer.Controls.Add(pnlVote);
        }

        /// <summary>
        /// Builds the thank-you panel and then calls GenerateChart, so the chart reflects vote
        /// counts as of this call.
        /// </summary>
        private void AddThanksPanel() {
            pnlThanks = new Panel();
            pnlThanks.Controls.Add(new LiteralControl("<table id='ThanksTable'><tr><td>"));
            pnlThanks.Controls.Add(new LiteralControl("Thank You for voting"));
            pnlThanks.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            pnlThanks.Controls.Add(new LiteralControl("</td></tr></table>"));
            GenerateChart();
            pnlThanks.Controls.Add(Chart1);
        }
        
        /// <summary>
        /// Same as the overload above, but also adds the thanks panel to the given UpdatePanel's
        /// content container.
        /// </summary>
        private void AddThanksPanel(UpdatePanel thanksUpdatePanel) {
            pnlThanks = new Panel();
            pnlThanks.Controls.Add(new LiteralControl("<table id='ThanksTable'><tr><td>"));
            pnlThanks.Controls.Add(new LiteralControl("Thank You for voting"));
            pnlThanks.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
            pnlThanks.Controls.Add(new LiteralControl("</td></tr></table>"));
            GenerateChart();
            pnlThanks.Controls.Add(Chart1);
            thanksUpdatePanel.ContentTemplateContainer.Controls.Add(pnlThanks);
        }
        
        /// <summary>
        /// Builds a new chart from GetResultSet. It uses one 3D chart area, one series whose points
        /// carry percentage labels, a table-style legend docked below, and the size from ChartWidth
        /// and ChartHeight.
        /// </summary>
        private void GenerateChart() {
            Chart1 = new Chart();
            // The chart needs the page to render its image tag through the HTTP handler set below.
            Chart1.Page = this.Page;
                
            Chart1.ImageType = ChartImageType.Png;
            Chart1.ImageStorageMode = ImageStorageMode.UseHttpHandler;
            Chart1.RenderType = RenderType.ImageTag;
            // With no built-in palette, the five custom colours below are what colour the points.
            Chart1.Palette = ChartColorPalette.None;

            Color[] customColors = new Color[5] {
                                                    Color.RoyalBlue,
                                                    Color.OrangeRed,                                          
                                                    Color.LightGreen,
                                                    Color.Orange,
                                                    Color.LightBlue                                                    
                                                };
            this.Chart1.PaletteCustomColors = customColors;

            Chart1.ChartAreas.Add("datedLabel");
            Chart1.ChartAreas["datedLabel"].Area3DStyle.Enable3D = true;
            // Create a series. 
            Series s1 = new Series("Results");
            
            // Add points to the series.
            DataTable dtResults = GetResultSet();
            if (dtResults != null) {
                foreach (DataRow dr in dtResults.Rows) {
                    string response = dr["response"].ToString();
                    int responseCount = Convert.ToInt32(dr["responseCount"]);
                    // The percentage column holds a two-decimal string fraction; for example
                    // "0.33" becomes 33.00 and the label reads "33.00%".
                    decimal responsePercentage = Convert.ToDecimal(dr["percentage"]) * 100;
                    DataPoint point = new DataPoint();
                    point.LegendText = response;
                    // A choice with zero votes still gets a legend entry but has no Y value, axis
                    // label or percentage label, so it draws no slice.
                    if (responseCount > 0) {
                        point.AxisLabel = response;
                        point.Label = responsePercentage + "%";
                        point.SetValueY(responseCount);
                    }
        
                    s1.Points.Add(point);
                }
            }
          
            // Takes the type from the ChartType property, so changing that setting changes how the
            // results are drawn.
            s1.ChartType = ChartType;
            
            Chart1.Series.Add(s1);
            
            // Create Legend
            Chart1.Legends.Add("Legend1");
            Chart1.Legends["Legend1"].Enabled = true;
            Chart1.Legends["Legend1"].Alignment = System.Drawing.StringAlignment.Near;
            Chart1.Legends["Legend1"].Docking = System.Web.UI.DataVisualization.Charting.Docking.Bottom;
            Chart1.Legends["Legend1"].InterlacedRows = true;
            Chart1.Legends["Legend1"].IsDockedInsideChartArea = false;
            Chart1.Legends["Legend1"].LegendStyle = LegendStyle.Table;

            // Chart width and height
            Chart1.Width = Unit.Pixel(ChartWidth);
            Chart1.Height = Unit.Pixel(ChartHeight);
        }

        /// <summary>
        /// Re-reads the survey's first Choice field, counts the items for each choice with a CAML
        /// query, and adds a percentage column computed against the total of all counts. It returns
        /// null when there is no list or no response list.
        /// </summary>
        private DataTable GetResultSet() {
            DataTable dt = null;
            int totalCount = 0;
            if (surveyList != null) {
                foreach (SPField spField in surveyList.Fields) {
                    if (spField.Type == SPFieldType.Choice) {
                        // Only the first Choice field is used; the break below stops the scan, and
                        // responseList and questionName are overwritten with its values.
                        choiceField = (SPFieldChoice)spField;                        // This is the Choice Field - only one per survey for now

                        questionName = spField.StaticName;
                        responseList = new List<string>();

                        foreach (string choice in choiceField.Choices) {
                            responseList.Add(choice);
                        }
                        break;
                    }

                }                

                if (responseList != null) {
                    dt = new DataTable();
                    dt.Columns.Add("response", typeof(string));
                    dt.Columns.Add("responseCount", typeof(int));
                    // Declared as a string because GetPercentage returns text; it is filled in a
                    // second pass, once totalCount is known.
                    dt.Columns.Add("percentage", typeof(string));

                    foreach (string response in responseList) {
                        string choice = response;
                        int responseCount = 0;

                        SPQuery spQuery = new SPQuery();
                        spQuery.Query = "<Where><Eq><FieldRef Name='" + SPEncode.HtmlEncode(questionName) + "' /><Value Type=\"Choice\">" + SPEncode.HtmlEncode(choice) + "</Value></Eq></Where>";
                        responseCount = surveyList.GetItems(spQuery).Count;
                        // The running total includes every choice, so the percentages in the
                        // second pass add up to about 1 after rounding.
                        totalCount += responseCount;

                        dt.Rows.Add(response, responseCount, string.Empty);
                    }
                }

                // A second pass is needed because each percentage depends on the final total. For
                // example, counts 1, 2 and 0 give a total of 3 and fractions "0.33", "0.67" and
                // "0".
                if (dt != null) {
                    foreach (DataRow dr in dt.Rows) {
                        int count = int.Parse(dr["responseCount"].ToString());
                        dr["percentage"] = GetPercentage(count, totalCount);
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns count/totalcount as a decimal fraction rounded to two places, not multiplied by
        /// 100. A total of zero gives "0" instead of dividing by zero.
        /// </summary>
        private string GetPercentage(int count, int totalcount) {
            decimal percentage = 0;
            if (totalcount > 0) {
                percentage = (Convert.ToDecimal(count) / Convert.ToDecimal(totalcount));
            }
            percentage=Math.Round(percentage,2);
            return percentage.ToString();
        }

        #region CreateChildControls
        /// <summary>
        /// Builds the whole control tree on each request. It validates the list, records whether
        /// the user already voted, fills the radio list from the Choice field, and assembles the
        /// vote panel and progress indicator inside the UpdatePanel.
        /// </summary>
        protected override void CreateChildControls() {
            if (!_error) {
                try {
                    base.CreateChildControls();

                    updatePanel = new UpdatePanel();
                    updatePanel.ID = "quickPollUpdatePanel";
                    updatePanel.ChildrenAsTriggers = true;
                    // Conditional mode with ChildrenAsTriggers means the UpdatePanel refreshes
                    // only when a control inside it, such as the Vote button, posts back.
                    updatePanel.UpdateMode = UpdatePanelUpdateMode.Conditional;

                    if (SurveyListName == string.Empty) {
                        HandleException("Please Edit the WebPart to Select the Survey List!");
                        return;
                    }

                    curWeb = SPControl.GetContextWeb(this.Context);

                    #region SurveyList
                    // Indexing Lists by a title that does not exist throws, so the catch records
                    // an error message. surveyList then stays null, and the check below replaces
                    // that message with a more detailed one, because HandleException clears
                    // Controls first.
                    try {
                        surveyList = curWeb.Lists[SurveyListName];
                    } catch (Exception) {
                        HandleException(string.Format("{0} does not exist in the current web!", SurveyListName));
                    }

                    if (surveyList == null) {
                        HandleException(string.Format("{0} does not exist in the current web! Please Modify the Shared Web Part to add a Survey List", SurveyListName));
                        return;
                    }


                    // Any list that is not of the Survey base type is rejected before its fields
                    // are read.
                    if (surveyList.BaseType != SPBaseType.Survey) {
                        HandleException(string.Format("{0} is not a Survey List! Please Enter a Survey List name.", SurveyListName));
                        return;
                    }
                    #endregion SurveyList
                    // Checked before the controls are built, so OnPreRender can hide the vote
                    // panel for a user who voted on an earlier visit.
                    if (UserHasVoted(surveyList)) {
                        hasVoted = true;
                    }

                questionName = string.Empty;
                string choiceTitle = string.Empty;
                rblChoices = new RadioButtonList();
                rblChoices.RepeatDirection = RepeatDirection.Vertical;
                rblChoices.RepeatLayout = RepeatLayout.Table;

                lbtnVote = new Button();
                lbtnVote.Text = "Vote";
                // The handler is attached on every request, before the button joins the tree, so
                // ASP.NET can raise Click on the postback that follows.
                lbtnVote.Click += new EventHandler(lbtnVote_Click);

                foreach (SPField spField in surveyList.Fields) {
                    if (spField.Type == SPFieldType.Choice) {
                        choiceField = (SPFieldChoice)spField;                        // This is the Choice Field - only one per survey for now
                        questionName = spField.StaticName;
                        choiceTitle = spField.Title;
                        // A Choice field with no options throws here; the outer catch turns that
                        // into the message shown in place of the poll.
                        if (choiceField.Choices.Count < 1) {
                            throw new Exception("No Response Choices found for this Poll");
                        }
                        responseList = new List<string>();

                        foreach (string choice in choiceField.Choices) {
                            // Each choice is both the text and the value, so SelectedValue is the
                            // exact choice string saved by the vote handler.
                            rblChoices.Items.Add(new ListItem(choice, choice, true));
                            responseList.Add(choice);
                        }
                        break;
                    }
                }

                
                progressImg = new System.Web.UI.WebControls.Image();
                progressImg.ID = "progressIndicator";
                progressImg.AlternateText = "Please wait...";
                progressImg.ImageUrl = "/_Layouts/Images/GARVEREN/Common/icons/indicator_white.gif";
                updateProgress = new UpdateProgress();
                updateProgress.ID = "voteUpdateProgress";
                // Linked by ID to the UpdatePanel created above, so the indicator appears only
                // during that panel's asynchronous postbacks.
                updateProgress.AssociatedUpdatePanelID = "quickPollUpdatePanel";
                
                // The template adds the same image instance each time it is instantiated.
                updateProgress.ProgressTemplate = new CompiledTemplateBuilder(container => container.Controls.Add(progressImg));

                // The vote panel goes into the UpdatePanel's content before the UpdatePanel is
                // added to Controls, so it sits between the title row and the closing table
                // markup.
                AddVotePanel(updatePanel);
                
                Controls.Add(new LiteralControl("<table id='SurveyTable'><tr><td><b>"));
                Controls.Add(new LiteralControl(choiceTitle));
                Controls.Add(new LiteralControl("</b></td></tr><tr><td>"));
                
                if(updatePanel != null) {
                    Controls.Add(updatePanel);                
                }
                // The progress control is added after the vote panel, inside the same UpdatePanel
                // content.
                updatePanel.ContentTemplateContainer.Controls.Add(updateProgress);

                Controls.Add(new LiteralControl("</td></tr></table>"));
                } catch (Exception e) {
                    HandleException(e);
                }
            }
        }
        #endregion

        #region OnLoad
        /// <summary>
        /// Calling EnsureChildControls here makes sure the controls, and the Vote button's handler,
        /// exist before postback events are raised.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            if (!_error) {
                try {
                    base.OnLoad(e);
                    this.EnsureChildControls();
                } catch (Exception ex) {
                    HandleException(ex);
                }
            }
        }
        #endregion OnLoad

        #region lbtnVote_Click

        /// <summary>
        /// On Vote
        ///  Save Result
        ///  Toggle Panels
        ///  Recreate chart and redraw
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void lbtnVote_Click(object sender, EventArgs e) {
            // Checked again at click time, so a user who already has an item in the list cannot
            // add a second one; the handler just marks them as voted.
            if (UserHasVoted(surveyList)) {
                hasVoted = true;
                return;
            }

            SPListItem newSurveyItem = surveyList.Items.Add();
            newSurveyItem["Created"] =  DateTime.Now;
            // Builds a display name from the list's item count plus one; for example, a count of 4
            // gives "View Response #5".
            newSurveyItem["Name"] = "View Response #" + (surveyList.Items.Count + 1).ToString();
            // The answer is stored by the Choice field's Id, using the field found in
            // CreateChildControls.
            newSurveyItem[choiceField.Id] = rblChoices.SelectedValue;
            string userName = curWeb.CurrentUser.LoginName;
            // Saves the new item to the list; the author query below can only find the vote after
            // this call.
            newSurveyItem.Update();

            // RenderContents adds the thanks panel and chart once voteClick is set.
            if (UserHasVoted(surveyList)) {
                hasVoted = true;
            }
        
            // Click is raised before OnPreRender, so hasVoted set above already hides the vote
            // panel in this same request.
            voteClick = true;
        }
        #endregion lbtnVote_Click

        #region OnPreRender
        /// <summary>
        /// Fire before rendering contents - display Vote Panel if the user hasn't voted
        /// Display Thanks Panel if the user has voted
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e) {
            // Only toggles panels that already exist; during PreRender the thanks panel is
            // normally still null, because RenderContents creates it later and it is visible by
            // default.
            if (!_error) {
                try {
                if (hasVoted) {
                    if (pnlVote != null) {
                        pnlVote.Visible = false;
                    }
                    if (pnlThanks != null) {
                        pnlThanks.Visible = true;
                    }
                } else {
                    if (pnlVote != null) {
                        pnlVote.Visible = true;
                    }
                    if (pnlThanks != null) {
                        pnlThanks.Visible = false;
                    }
                }
                } catch (Exception ex) {
                    HandleException(ex);
                }
            }
        }
        #endregion OnPreRender

        #region RenderContents
        /// <summary>
        /// Writes the outer styling divs and the title, adds the thanks panel and chart when a vote
        /// was just cast or the user has one on record, then renders the children.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer) {
            if (!_error) {
                // Render code needed by DWP styling
                writer.Write("<div class='right_rcleft'></div>");
                writer.Write("<div class='right_rccenter ms-WPTitle'><span>" + Title + "</span></div>");
                writer.Write("<div class='right_rcright'></div>");
                writer.Write("<div class='rightContentArea'>");

                try {
                    // voteClick covers the request in which the vote was saved; UserHasVoted
                    // covers later visits.
                    if (voteClick || UserHasVoted(surveyList)) {
                        AddThanksPanel(updatePanel);
                        updatePanel.ContentTemplateContainer.Controls.Add(pnlThanks);
                    }
                } catch (Exception ex) {
                    HandleException(ex);
                }
            }    

                // Runs even when _error is set, so the message that HandleException left in
                // Controls is what gets rendered.
                this.RenderChildren(writer);

                writer.Write("</div>");

                writer.Write("<div class='lefteditSection leftEffects'></div>");
                writer.Write("<div class='right_rcbl'></div><div class='right_rcbc'></div><div class='right_rcbr'></div>");
        }
        #endregion RenderContents

        #region CreateEditorParts
        /// <summary>
        /// Supplies the custom editor part through which SurveyListName and the chart settings,
        /// hidden from the default pane, are edited.
        /// </summary>
        EditorPartCollection IWebEditable.CreateEditorParts() {
            List<EditorPart> _creatableToolParts = new List<EditorPart>();
            _creatableToolParts.Add(new QuickPollToolPart());
            return new EditorPartCollection(_creatableToolParts);
        }
        #endregion CreateEditorParts

        #region WebBrowsableObject
        /// <summary>
        /// Returns the web part itself, so the editor part reads and writes its properties
        /// directly.
        /// </summary>
        object IWebEditable.WebBrowsableObject {
            get { return this; }
        }
        #endregion WebBrowsableObject

                    
        #region HandleException
        /// <summary>
        /// Handles the Exception thrown and sets the error flag
        /// </summary>
        /// <param name="ex"></param>
        private void HandleException(Exception ex) {
            // Sets the flag first, then replaces every child control with the exception's message,
            // so the user sees only that text.
            _error = true;
            Controls.Clear();
            Controls.Add(new LiteralControl(ex.Message));
        }

        /// <summary>
        /// Same as the overload above, but takes a ready-made message; a later call replaces the
        /// message from an earlier one.
        /// </summary>
        private void HandleException(string ex) {
            _error = true;
            Controls.Clear();
            Controls.Add(new LiteralControl(ex));
        }
        #endregion HandleException

    }
}
