/*
 * Displays a weather summary for one location code and temperature unit, and lets the user search
 * for and pick a different location. Page_Load chooses the location code in this order: the user's
 * profile property, then the MSNWeatherLocationCode app setting, then the built-in default.
 * Postback handlers switch between the summary and change-location panels, fill the list from
 * WeatherMan.GetLocations and save the chosen code back to the profile. OnPreRender then fetches
 * the summary through WeatherMan.GetWeatherSummary and writes its HTML. The handlers and the
 * rendering step share state through the Default* fields, and any caught error replaces every
 * child control with a message.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using AjaxControlToolkit;
using Microsoft.SharePoint;
using Microsoft.Office.Server.UserProfiles;

using GARVEREN.Library.DataAccess;
using GARVEREN.Library.Utilities;


namespace GARVEREN.WebParts.WeatherWidget
{
    public partial class WeatherWidgetUserControl:System.Web.UI.UserControl {
        /// <summary>
        /// Set by both HandleException overloads when the widget's content has been replaced with
        /// an error message.
        /// </summary>
        private bool _error = false;

        /// <summary>
        /// These start with the same values for each request; Page_Load and the Go, Celsius and
        /// Fahrenheit handlers overwrite them before OnPreRender reads them.
        /// </summary>
        private string DefaultLocation = "Las Vegas, NV";
        private string DefaultLocationCode = "wc:USNV0049";
        private string DefaultUnit = "F";

        /// <summary>
        /// Set by BtnFind_Click so that CreateChildControls keeps the user's search text instead of
        /// writing DefaultLocation into the box.
        /// </summary>
        private bool findClicked = false;

        private SummayWeather summaryWeather = null;


        public HttpCookie myWeatherCookie = null;



        /// <summary>
        /// Scans the app-setting keys one at a time with an ordinal, case-sensitive comparison, and
        /// returns false when there are no keys at all.
        /// </summary>
        private bool IsPresentAppConigKeyValue( string keyName ) {
            if( WebConfigurationManager.AppSettings.HasKeys() ) {
                for( int i = 0; i < WebConfigurationManager.AppSettings.Keys.Count; i++ ) {
                    if( WebConfigurationManager.AppSettings.GetKey( i ) == keyName ) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Page_Load runs before postback event handlers, so a location chosen in BtnGo_Click
        /// overrides this value for the same request.
        /// </summary>
        protected void Page_Load( object sender, EventArgs e ) {
            if( !GetWeatherData( "MyWeatherConfiguration" ) ) {
                if( IsPresentAppConigKeyValue( "MSNWeatherLocationCode" ) ) {
                    DefaultLocationCode = WebConfigurationManager.AppSettings["MSNWeatherLocationCode"];
                }
            }
        }

        /// <summary>
        /// Returns true only when a profile exists, the property is defined, and its value is
        /// non-null and renders to a non-empty string. A non-null value that renders empty is still
        /// written to DefaultLocationCode, so the code stays empty unless the app setting is
        /// present.
        /// </summary>
        private bool GetWeatherData( string userProfileProperty ) {
            bool ret = false;

            SPUserProfileAccess spUserProfileAccess = new SPUserProfileAccess();
            UserProfile userProfile = spUserProfileAccess.GetCurrentUserProfile();

            if( userProfile != null ) {
                if( spUserProfileAccess.DoesProfilePropertyExist( userProfileProperty ) ) {
                    if( userProfile[userProfileProperty].Value != null ) {
                        DefaultLocationCode = userProfile[userProfileProperty].ToString();
                        if( !string.IsNullOrEmpty( DefaultLocationCode ) ) ret = true;
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// Returns the current DefaultLocationCode, as set by Page_Load or BtnGo_Click.
        /// </summary>
        private string GetLocCode() {
            try {
            } catch( System.Exception ex ) {
                HandleException( "ex1" + ex.Message );
            }
            return DefaultLocationCode;
        }




        /// <summary>
        /// Called once per request from OnPreRender. Only the summary panel is cleared here; the
        /// details panel is appended to.
        /// </summary>
        private void DisplayWeatherSummary() {
            try {
                string locationCode = GetLocCode();
                string temperatureUnit = GetTemperatureUnit();
                summaryWeather = WeatherMan.GetWeatherSummary( locationCode, temperatureUnit );


                pnlWeatherSummary.Controls.Clear();

                if( summaryWeather != null ) {
                    // The summary markup is an outer table holding the icon cell and a nested
                    // table whose single row has a temperature cell and a location cell.
                    string modifiedImageHtml = this.ModifyImageSize( summaryWeather.imageHtml );

                    pnlWeatherSummary.Controls.Add( new LiteralControl( "<Table class='OBDERIO-WeatherSummaryTable'><tr><td valign=\"top\">" ) );
                    pnlWeatherSummary.Controls.Add( new LiteralControl( modifiedImageHtml ) );
                    pnlWeatherSummary.Controls.Add( new LiteralControl( "</td><td valign=\"top\"><table><tr><td class='OBDERIO-WeatherTempratureTD'>" ) );
                    pnlWeatherSummary.Controls.Add( new LiteralControl( summaryWeather.currentTemperature ) );
                    pnlWeatherSummary.Controls.Add( new LiteralControl( "</td>" ) );
                    pnlWeatherSummary.Controls.Add( new LiteralControl( "<td class='OBDERIO-WeatherLocationTD'>" ) );
                    pnlWeatherSummary.Controls.Add( new LiteralControl( summaryWeather.locationName ) );
                    pnlWeatherSummary.Controls.Add( new LiteralControl( "</td></tr>" ) );
                    pnlWeatherSummary.Controls.Add( new LiteralControl( "</Table></td></tr></Table>" ) );

                    OBDERIOWeatherIIpnlWeatherDetails.Controls.Add( new LiteralControl( summaryWeather.detailWeather ) );
                }
            } catch( System.Exception ex ) {
                this.HandleException( ex );
            }
        }

        /// <summary>
        /// Takes the two characters after width=" and after height=" and replaces every occurrence
        /// of those two-character strings with 30. For example, width="64" height="48" gives "64"
        /// and "48", so both attributes become "30".
        /// </summary>
        private string ModifyImageSize( string p ) {
            string ret = p;
            int i = ret.IndexOf( "width=\"" );
            string s1 = ret.Substring( i + 7, 2 );
            i = ret.IndexOf( "height=\"" );
            string s2 = ret.Substring( i + 8, 2 );
            ret = ret.Replace( s1, "30" ).Replace( s2, "30" );
            return ret;
        }

        private string GetTemperatureUnitN() {
            string ret = DefaultUnit;
            try {
                if( HttpContext.Current.Request.Cookies["OBDERIOWeatherCookies2"] != null ) {
                    ret = myWeatherCookie["OBDERIOTempUnit"].ToString();
                }
                if( ret.ToUpper().Equals( "F" ) ) {
                    Fahrenheit.Enabled = false;
                    Celsius.Enabled = true;
                }
                if( ret.ToUpper().Equals( "C" ) ) {
                    Fahrenheit.Enabled = true;
                    Celsius.Enabled = false;
                }
            } catch( System.Exception ex ) {
                HandleException( "ex2" + ex.Message );
            }
            return ret;
        }
        /// <summary>
        /// Returns DefaultUnit and disables the link for the unit already in use, so only the other
        /// unit can be clicked.
        /// </summary>
        private string GetTemperatureUnit() {
            string ret = DefaultUnit;
            try {
                if( ret.ToUpper().Equals( "F" ) ) {
                    Fahrenheit.Enabled = false;
                    Celsius.Enabled = true;
                }
                if( ret.ToUpper().Equals( "C" ) ) {
                    Fahrenheit.Enabled = true;
                    Celsius.Enabled = false;
                }
            } catch( System.Exception ex ) {
                HandleException( "ex2" + ex.Message );
            }
            return ret;
        }


        /// <summary>
        /// Switches to change-location mode by hiding the summary, the unit links and the details
        /// button. BtnCancel_Click and BtnGo_Click reverse this.
        /// </summary>
        public void LblChangeWeather_Click( object sender, EventArgs e ) {
            try {
                pnlWeatherSummary.Visible = false;
                pnlChangeLocation.Visible = true;
                pnlTwoLinks.Visible = false;
                OBDERIOWeatherIIDetailsButton.Visible = false;
            } catch( System.Exception ex ) {
                HandleException( ex );
            }
        }

        public void BtnCancel_Click( object sender, EventArgs e ) {
            pnlWeatherSummary.Visible = true;
            pnlChangeLocation.Visible = false;
            pnlTwoLinks.Visible = true;
            OBDERIOWeatherIIDetailsButton.Visible = true;
        }

        public void BtnFind_Click( object sender, EventArgs e ) {
            try {
                // The flag is set before the empty-text check, so an empty search still keeps the
                // text box from being reset.
                findClicked = true;
                if( TxtWeather.Text == string.Empty ) return;

                List<string> locList = GARVEREN.Library.Utilities.WeatherMan.GetLocations( TxtWeather.Text.Trim() );
                ddlLocationList.Items.Clear();
                string[] temp;
                foreach( string item in locList ) {
                    // Each entry is expected as code^name: part 0 becomes the item's value and
                    // part 1 its display text. An entry without '^' throws, and HandleException
                    // then replaces the widget.
                    temp = item.Split( '^' );
                    ddlLocationList.Items.Add( new ListItem( temp[1], temp[0] ) );
                }
                // The list and Go button are hidden when no locations match.
                if( ddlLocationList.Items.Count > 0 ) {
                    ddlLocationList.Visible = true;
                    BtnGo.Visible = true;
                } else {
                    ddlLocationList.Visible = false;
                    BtnGo.Visible = false;
                }
            } catch( System.Exception ex ) {
                HandleException( ex );
            }
        }

        public void BtnGo_Click( object sender, EventArgs e ) {
            string lcCode = string.Empty;
            try {
                pnlTwoLinks.Visible = true;
                pnlChangeLocation.Visible = false;
                pnlWeatherSummary.Visible = true;
                OBDERIOWeatherIIDetailsButton.Visible = true;

                // When nothing is selected, lcCode stays empty, and only the panel visibility
                // changes.
                if( ddlLocationList.Items.Count > -1 )
                    if( ddlLocationList.SelectedIndex > -1 ) {
                        TxtWeather.Text = ddlLocationList.SelectedItem.ToString();
                        // The value and the display text are joined with '^' and split again
                        // below. For example, value "A1" and text "Reno, NV" give "A1^Reno, NV",
                        // which yields the code "A1" and the location "Reno, NV".
                        lcCode = ddlLocationList.SelectedValue + "^" + ddlLocationList.SelectedItem.ToString();
                    }

                if( lcCode != "" ) {
                    DefaultLocationCode = lcCode.Substring( 0, lcCode.IndexOf( "^" ) );
                    DefaultLocation = lcCode.Substring( lcCode.IndexOf( "^" ) + 1 ).Trim();
                    // Only the code is saved to the profile, so the next request's Page_Load finds
                    // it through GetWeatherData.
                    UpdateWeatherData( "MyWeatherConfiguration", lcCode.Substring( 0, lcCode.IndexOf( "^" ) ) );
                }
            } catch( System.Exception ex ) {
                HandleException( ex );
            }
        }

        /// <summary>
        /// Replaces all values of the named profile property with the single given value and
        /// commits. It does nothing for an empty value, a missing profile or an undefined property.
        /// Any exception is swallowed, so a failed save leaves the widget showing the new location
        /// for this request only.
        /// </summary>
        private void UpdateWeatherData( string userProfilePropertyName, string userProfilePropertyValue ) {
            try {
                SPUserProfileAccess spUserProfileAccess = new SPUserProfileAccess();
                SPUser currentUser = DataAccessCommon.GetCurrentUser();
                UserProfile currentUserProfile = null;

                // The delegate runs under SharePoint's elevated identity. AllowUnsafeUpdates is
                // switched on around the commit and off again afterwards.
                Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(delegate() {
                    currentUserProfile = spUserProfileAccess.GetUserProfile( currentUser );
                    SPContext.Current.Web.AllowUnsafeUpdates = true;
                    if( currentUserProfile != null ) {
                        if( spUserProfileAccess.DoesProfilePropertyExist( userProfilePropertyName ) ) {
                            if( !string.IsNullOrEmpty( userProfilePropertyValue ) ) {
                                currentUserProfile[userProfilePropertyName].Clear();
                                currentUserProfile[userProfilePropertyName].Add( userProfilePropertyValue );
                                currentUserProfile.Commit();
                            }
                        }
                    }
                    SPContext.Current.Web.AllowUnsafeUpdates = false;
                } );
            } catch( Exception ) { }
        }


        /// <summary>
        /// DefaultUnit changes only for this request, because the field starts as "F" on every new
        /// control instance. The summary built in OnPreRender afterwards still uses "C".
        /// </summary>
        public void Celsius_Click( object sender, EventArgs e ) {
            try {
                DefaultUnit = "C";
                Celsius.Enabled = false;
                Fahrenheit.Enabled = true;
            } catch( System.Exception ex ) {
                HandleException( "ex6:" + ex.Message );
            }
        }

        public void Fahrenheit_Click( object sender, EventArgs e ) {
            try {
                DefaultUnit = "F";
                Celsius.Enabled = true;
                Fahrenheit.Enabled = false;
            } catch( System.Exception ex ) {
                HandleException( "ex7:" + ex.Message );
            }
        }

        /// <summary>
        /// Clears all children, including the panels, so the rendered widget shows only the
        /// message.
        /// </summary>
        private void HandleException( System.Exception ex ) {
            _error = true;
            this.Controls.Clear();
            this.Controls.Add( new LiteralControl( ex.Message ) );
        }

        /// <summary>
        /// Used where the message carries a short prefix that identifies the failing step.
        /// </summary>
        private void HandleException( string p ) {
            _error = true;
            this.Controls.Clear();
            this.Controls.Add( new LiteralControl( p ) );
        }

        /// <summary>
        /// The text box shows DefaultLocation unless a search has just been run in this request.
        /// </summary>
        protected override void CreateChildControls() {
            try {
                base.CreateChildControls();
                if( !findClicked ) {
                    TxtWeather.Text = DefaultLocation;
                }
            } catch( System.Exception ex ) {
                HandleException( "ex4" + ex.Message );
            }
        }

        /// <summary>
        /// The summary is built here, after the postback handlers, so it reflects the location and
        /// unit those handlers set.
        /// </summary>
        protected override void OnPreRender( EventArgs e ) {
            base.OnPreRender( e );
            DisplayWeatherSummary();
        }

        /// <summary>
        /// Renders only the children, without the user control's own wrapper. A child that throws
        /// is followed by the error message.
        /// </summary>
        protected override void Render( HtmlTextWriter writer ) {
            try {
                this.RenderChildren( writer );
            } catch( System.Exception ex ) {
                HandleException( ex );
                // HandleException has just cleared the children, so this second pass writes only
                // the message.
                this.RenderChildren( writer );
            }
        }
    }
}
