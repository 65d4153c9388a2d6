/*
 * Shows stock quotes fetched from a web service for a user-chosen list of symbols, either as a
 * multi-item list or one symbol at a time. On load, updateControls restores the symbols, refresh
 * seconds and view choice from an isolated storage file, ViewChangeHandler sets panel visibility,
 * and then a first request and a repeating timer start. Requests from load, timer or save all
 * complete in stockproxy_GetStockDataCompleted, which replaces stockList and repaints the active
 * view. btnSave_Click writes the settings back and reruns that sequence, and GetBrush and
 * Converter turn a change value into a gradient for falling, unchanged or rising prices.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using DalvaNex.stockProxy;
using System.Windows.Threading;
using System.ServiceModel;
using System.Windows.Data;
using System.IO;
using System.IO.IsolatedStorage;

namespace DalvaNex
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Settings file in the per-application isolated store; its lines are the symbol text, an
        /// "&amp;" line, the refresh seconds, another "&amp;" line and the view checkbox state.
        /// </summary>
        private const string _fileName = "stockSymbol.txt";
        /// <summary>
        /// Symbol text passed unchanged to GetStockDataAsync; null or empty means no request is
        /// made.
        /// </summary>
        private string _symbolList;
        /// <summary>
        /// Refresh interval kept as typed text; only a value that int.TryParse accepts starts a
        /// timer.
        /// </summary>
        private string _duration;
        /// <summary>
        /// Either "Multi" or "Single"; it starts as "Multi", so a missing or short settings file
        /// gives the list view.
        /// </summary>
        private string _viewtype = "Multi";
        /// <summary>
        /// Latest result set, replaced wholesale on each successful call and null until the first
        /// one arrives.
        /// </summary>
        private IList<stockProxy.StockData> stockList;
        /// <summary>
        /// Position of the next quote PaintSingleView shows; it keeps growing and is set back to
        /// zero only when it runs past the end of the list.
        /// </summary>
        private int _curIndex;
        /// <summary>
        /// Null until a numeric duration is first seen; btnSave_Click stops it before replacing it.
        /// </summary>
        private DispatcherTimer sltimer;
        public MainPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        /// <summary>
        /// Runs once the page is loaded. updateControls must come first, because the view choice,
        /// the first request and the timer all read the fields it fills.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            updateControls();
            ViewChangeHandler();
            // With no saved symbols nothing is requested, and the view stays empty until a save.
            if (_symbolList != string.Empty && _symbolList != null)
            {
                StockServiceClient stockproxy = new StockServiceClient();
                stockproxy.GetStockDataCompleted += new EventHandler<GetStockDataCompletedEventArgs>(stockproxy_GetStockDataCompleted);
                stockproxy.GetStockDataAsync(_symbolList);
            }
            int seconds;
            if (int.TryParse(_duration, out seconds))
            {
                sltimer = new DispatcherTimer();
                // The stored text is taken as whole seconds, for example "30" gives a 30 second
                // refresh. A non-numeric value starts no timer.
                sltimer.Interval = new TimeSpan(0, 0, 0, seconds);
                sltimer.Tick += new EventHandler(sltimer_Tick);
                sltimer.Start();
            }
        }

        /// <summary>
        /// Toggles the three panels from _viewtype; any other value leaves their visibility as it
        /// was.
        /// </summary>
        private void ViewChangeHandler()
        {
            if (_viewtype == "Multi")
            {
                dgStocker.Visibility = Visibility.Collapsed;
                grdsingle.Visibility = Visibility.Collapsed;
                lstStockMulti.Visibility = Visibility.Visible;
            }
            else if (_viewtype == "Single")
            {
                grdsingle.Visibility = Visibility.Visible;
                dgStocker.Visibility = Visibility.Collapsed;
                lstStockMulti.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Each tick creates a new client and issues a fresh request; the result arrives in the
        /// same completion handler, so it is painted in whatever view _viewtype names at arrival.
        /// An empty duration or symbol list makes the tick do nothing while the timer keeps
        /// running.
        /// </summary>
        private void sltimer_Tick(object sender, EventArgs e)
        {
            if (_duration != null && _duration != string.Empty && _symbolList != string.Empty &&_symbolList !=null)
            {
                StockServiceClient stockproxy = new StockServiceClient();
                stockproxy.GetStockDataCompleted += new EventHandler<GetStockDataCompletedEventArgs>(stockproxy_GetStockDataCompleted);
                stockproxy.GetStockDataAsync(_symbolList);
            }
        }

        /// <summary>
        /// A failed call leaves the old data on screen.
        /// </summary>
        private void stockproxy_GetStockDataCompleted(object sender, GetStockDataCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                return;
            }
            // Copies the service result into a new list, so the list the bindings held before
            // stays unchanged until the assignments below swap it out.
            stockList = new List<StockData>();
            foreach (StockData sd in e.Result)
            {
                stockList.Add(sd);
            }
            // The data context feeds the layout's bindings in both views; in Multi view the grid
            // also gets an explicit items source.
            this.layoutroot.DataContext = stockList;
            if (_viewtype == "Multi")
            {
                dgStocker.ItemsSource = stockList;
            }
            else
            {
                // In Single view each arriving result advances to the next symbol, so the timer
                // rotates through the list. With three quotes, successive refreshes show items 0,
                // 1, 2, then 0 again.
                PaintSingleView();
            }
        }
        /// <summary>
        /// Fills the single-quote fields from stockList[_curIndex] and then moves the index on, so
        /// the next call shows the following symbol. Outside Single view, or with no data, nothing
        /// changes.
        /// </summary>
        private void PaintSingleView()
        {
            if (_viewtype != "Single" || stockList == null || stockList.Count == 0)
            {
                return;
            }
            // An index past the end of the list throws ArgumentOutOfRangeException, and the catch
            // wraps to the first item.
            try
            {
                txtSymbol.Text = stockList[_curIndex].symbol;
                txtStockName.Text = stockList[_curIndex].StockName;
                txtLastTrade.Text = stockList[_curIndex].LastTrade;
                txtVolume.Text = stockList[_curIndex].Volume;
                txtChange.Content = stockList[_curIndex].Change;
                txtChange.Background = GetBrush(stockList[_curIndex].Change);
            }
            catch (ArgumentOutOfRangeException)
            {
                _curIndex = 0;
                txtSymbol.Text = stockList[_curIndex].symbol;
                txtStockName.Text = stockList[_curIndex].StockName;
                txtLastTrade.Text = stockList[_curIndex].LastTrade;
                txtVolume.Text = stockList[_curIndex].Volume;
                txtChange.Content = stockList[_curIndex].Change;
                txtChange.Background = GetBrush(stockList[_curIndex].Change);
            }
            // Incremented after painting, so once a quote is shown _curIndex names the next one,
            // not the one on screen.
            _curIndex++;
        }
        /// <summary>
        /// Saves the settings, applies them to the fields and the view, requests data at once and
        /// restarts the timer, then collapses the settings expander.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates any earlier file, so the store holds only the latest
                // settings.
                using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(_fileName, FileMode.Create, isoStore))
                {
                    using (StreamWriter writer = new StreamWriter(isoStream))
                    {
                        writer.WriteLine(txtSymbols.Text);
                        writer.WriteLine("&");
                        writer.WriteLine(txtTimeDuration.Text);
                        writer.WriteLine("&");
                        // Writes the nullable checkbox state as text; updateControls treats the
                        // word "True" as Single view.
                        writer.WriteLine(chkviewType.IsChecked);
                        writer.Close();
                    }
                }
            }
            // The fields are set from the text boxes directly, not read back from the file.
            _symbolList = txtSymbols.Text;
            _duration = txtTimeDuration.Text;
            bool? isChecked = chkviewType.IsChecked;
            // Only a checked box selects Single; unchecked or null both mean Multi.
            if (isChecked == true && isChecked != null)
            {
                _viewtype = "Single";
            }
            else
            {
                _viewtype = "Multi";
            }
            ViewChangeHandler();
            if (_symbolList != string.Empty && _symbolList != null)
            {
                StockServiceClient stockproxy = new StockServiceClient();
                stockproxy.GetStockDataCompleted += new EventHandler<GetStockDataCompletedEventArgs>(stockproxy_GetStockDataCompleted);
                stockproxy.GetStockDataAsync(_symbolList);
            }
            // Stopping the old timer first keeps it from issuing requests alongside the new one.
            // If the new duration is not a number, no timer runs after this.
            if (sltimer != null)
            {
                sltimer.Stop();
            }
            int seconds;
            if (int.TryParse(_duration, out seconds))
            {
                sltimer = new DispatcherTimer();
                sltimer.Interval = new TimeSpan(0, 0, 0, seconds);
                sltimer.Tick += new EventHandler(sltimer_Tick);
                sltimer.Start();
            }
            expander1.IsExpanded = false;
        }
        /// <summary>
        /// Requests fresh data only in Multi view. A CommunicationException raised while starting
        /// the call is shown in a message box, while errors that come back with the async result go
        /// to the completion handler.
        /// </summary>
        private void Update_Grid()
        {
            if (_viewtype != "Multi")
            {
                return;
            }
            try
            {
                if (_symbolList != string.Empty && _symbolList != null)
                {
                    StockServiceClient stockproxy = new StockServiceClient();
                    stockproxy.GetStockDataCompleted += new EventHandler<GetStockDataCompletedEventArgs>(stockproxy_GetStockDataCompleted);
                    stockproxy.GetStockDataAsync(_symbolList);
                }
            }
            catch (CommunicationException ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the settings file back into the fields and the text boxes. OpenOrCreate means a
        /// first run finds an empty file and leaves every field at its default. Storage failures
        /// are passed on to the caller.
        /// </summary>
        private void updateControls()
        {
            string content = string.Empty;
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(_fileName, FileMode.OpenOrCreate, isoStore))
                    {
                        using (StreamReader reader = new StreamReader(isoStream))
                        {
                            string line = string.Empty;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Each line is joined with a trailing comma, so the "&" lines
                                // become the part boundaries.
                                content += line + ",";
                            }
                        }
                    }
                }
                char[] partSeparator = new char[] { '&' };
                char[] lineSeparator = new char[] { ',' };
                // Example: symbols "AAA,BBB", duration "30" and a checked box give content
                // "AAA,BBB,&,30,&,True,", which splits into "AAA,BBB,", ",30," and ",True,".
                string[] parts = content.Split(partSeparator, StringSplitOptions.RemoveEmptyEntries);
                // Fewer than two parts, as with an empty file, keeps the defaults and leaves the
                // text boxes untouched.
                if (parts.Length < 2)
                {
                    return;
                }
                // Drops the comma added after the symbol line, so "AAA,BBB," becomes "AAA,BBB";
                // commas the user typed between symbols stay.
                _symbolList = parts[0].Substring(0, parts[0].LastIndexOf(','));
                string[] dur = parts[1].Split(lineSeparator, StringSplitOptions.RemoveEmptyEntries);
                // An empty duration line leaves ",," between the separators, which splits into
                // nothing, so dur[0] throws and the duration becomes empty.
                try
                {
                    _duration = dur[0];
                }
                catch (IndexOutOfRangeException)
                {
                    _duration = string.Empty;
                }
                // A file with only two parts keeps the current _viewtype and checkbox state.
                if (parts.Length == 3)
                {
                    string[] viewtype = parts[2].Split(lineSeparator, StringSplitOptions.RemoveEmptyEntries);
                    // The comparison is case sensitive and matches the text that a true checkbox
                    // state was written as.
                    if (viewtype[0] == "True")
                    {
                        _viewtype = "Single";
                        chkviewType.IsChecked = true;
                    }
                    else
                    {
                        _viewtype = "Multi";
                        chkviewType.IsChecked = false;
                    }
                }
                txtSymbols.Text = _symbolList;
                txtTimeDuration.Text = _duration;
            }
            catch (IsolatedStorageException e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// Steps the single view to the next quote without a new request.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PaintSingleView();
        }

        /// <summary>
        /// Picks one of three radial gradients from the sign of a change value, for the change
        /// badge in Single view; "N/A" counts as zero.
        /// </summary>
        private RadialGradientBrush GetBrush(string chngeval)
        {
            decimal chval;
            if (string.Equals(chngeval, "N/A"))
            {
                chval = 0;
            }
            else
            {
                // The feed writes a dot as the decimal separator, whatever the culture.
                chval = Convert.ToDecimal(chngeval, System.Globalization.CultureInfo.InvariantCulture);
            }
            RadialGradientBrush rgb = null;
            // Rounding to three places first means tiny values count as unchanged: "-0.0004"
            // rounds to 0 and gets the middle gradient, while "-0.002" gets the first.
            if (Math.Round(chval, 3) < 0)
            {
                rgb = new RadialGradientBrush();
                rgb.GradientOrigin = new Point(.258, .253);
                rgb.GradientStops.Add(new GradientStop { Offset = .209, Color = Color.FromArgb(255, 255, 173, 173) });
                rgb.GradientStops.Add(new GradientStop { Offset = 1, Color = Color.FromArgb(255, 103, 12, 47) });
                rgb.GradientStops.Add(new GradientStop { Offset = .048, Color = Colors.White });
                rgb.GradientStops.Add(new GradientStop { Offset = .522, Color = Color.FromArgb(255, 231, 140, 150) });
                rgb.GradientStops.Add(new GradientStop { Offset = .391, Color = Color.FromArgb(255, 238, 156, 164) });
                rgb.GradientStops.Add(new GradientStop { Offset = .73, Color = Color.FromArgb(255, 200, 96, 121) });
                rgb.GradientStops.Add(new GradientStop { Offset = .9, Color = Color.FromArgb(255, 166, 48, 89) });
            }
            else if (Math.Round(chval, 3) == 0)
            {
                rgb = new RadialGradientBrush();
                rgb.GradientOrigin = new Point(.258, .253);
                rgb.GradientStops.Add(new GradientStop { Offset = .209, Color = Color.FromArgb(255, 95, 132, 153) });
                rgb.GradientStops.Add(new GradientStop { Offset = 1, Color = Color.FromArgb(255, 4, 37, 110) });
                rgb.GradientStops.Add(new GradientStop { Offset = .048, Color = Colors.White });
                rgb.GradientStops.Add(new GradientStop { Offset = .522, Color = Color.FromArgb(255, 33, 112, 155) });
                rgb.GradientStops.Add(new GradientStop { Offset = .391, Color = Color.FromArgb(255, 15, 103, 151) });
                rgb.GradientStops.Add(new GradientStop { Offset = .73, Color = Color.FromArgb(255, 08, 69, 131) });
                rgb.GradientStops.Add(new GradientStop { Offset = .9, Color = Color.FromArgb(255, 05, 54, 104) });
            }
            else
            {
                rgb = new RadialGradientBrush();
                rgb.GradientOrigin = new Point(.258, .253);
                rgb.GradientStops.Add(new GradientStop { Offset = .209, Color = Color.FromArgb(255, 123, 163, 114) });
                rgb.GradientStops.Add(new GradientStop { Offset = 1, Color = Color.FromArgb(255, 38, 81, 30) });
                rgb.GradientStops.Add(new GradientStop { Offset = .048, Color = Colors.White });
                rgb.GradientStops.Add(new GradientStop { Offset = .522, Color = Color.FromArgb(255, 87, 167, 71) });
                rgb.GradientStops.Add(new GradientStop { Offset = .391, Color = Color.FromArgb(255, 09, 167, 27) });
                rgb.GradientStops.Add(new GradientStop { Offset = .73, Color = Color.FromArgb(255, 09, 124, 22) });
                rgb.GradientStops.Add(new GradientStop { Offset = .9, Color = Color.FromArgb(255, 04, 112, 16) });
            }
            return rgb;
        }

        /// <summary>
        /// Starts the savestory animation on press; the save itself happens in btnSave_Click.
        /// </summary>
        private void btnSave_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
                this.savestory.Begin();
        }

        /// <summary>
        /// Deletes the settings file so the next load starts from defaults; the fields and timer in
        /// memory keep the current settings until then.
        /// </summary>
        private void btnCache_Click(object sender, RoutedEventArgs e)
        {     
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isoStore.FileExists(_fileName))
                    {
                        isoStore.DeleteFile(_fileName);
                    }
                }
                MessageBox.Show("items removed from Isolated Storage");
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Shows a chart popup for the hovered symbol: the TextBlock's text is appended to a chart
        /// image address, and the popup opens at the pointer.
        /// </summary>
        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // GetPosition(null) gives the pointer relative to the application root, and that point
            // is used directly as the popup offsets.
            Point position = e.GetPosition(null);
            string symbl = (e.OriginalSource as TextBlock).Text;
            GraphImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("http://ichart.yahoo.com/t?s=" + symbl));
            MyPopup.HorizontalOffset = position.X ;
            MyPopup.VerticalOffset = position.Y;
            MyPopup.IsOpen = true;
        }

        /// <summary>
        /// Closing on leave keeps the popup visible only while the pointer is over a symbol.
        /// </summary>
        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            MyPopup.IsOpen = false;
        }
    }
    /// <summary>
    /// Binding converter with the same thresholds and gradients as GetBrush, so bound views color a
    /// change value the same way the single view does.
    /// </summary>
    public class Converter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast requires a string; a null value passes through Convert.ToDecimal as 0 and
            // so gets the unchanged gradient.
            string chngeval = (string)value;
            decimal chval;
            if (string.Equals(chngeval, "N/A"))
            {
                chval = 0;
            }
            else
            {
                // Text other than "N/A" that is not a number makes ToDecimal throw a
                // FormatException.
                chval = System.Convert.ToDecimal(chngeval, System.Globalization.CultureInfo.InvariantCulture);
            }
            RadialGradientBrush rgb = null;
            if (Math.Round(chval, 3) < 0)
            {
                rgb = new RadialGradientBrush();
                rgb.GradientOrigin = new Point(.258, .253);
                rgb.GradientStops.Add(new GradientStop { Offset = .209, Color = Color.FromArgb(255, 255, 173, 173) });
                rgb.GradientStops.Add(new GradientStop { Offset = 1, Color = Color.FromArgb(255, 103, 12, 47) });
                rgb.GradientStops.Add(new GradientStop { Offset = .048, Color = Colors.White });
                rgb.GradientStops.Add(new GradientStop { Offset = .522, Color = Color.FromArgb(255, 231, 140, 150) });
                rgb.GradientStops.Add(new GradientStop { Offset = .391, Color = Color.FromArgb(255, 238, 156, 164) });
                rgb.GradientStops.Add(new GradientStop { Offset = .73, Color = Color.FromArgb(255, 200, 96, 121) });
                rgb.GradientStops.Add(new GradientStop { Offset = .9, Color = Color.FromArgb(255, 166, 48, 89) });
            }
            else if (Math.Round(chval, 3) == 0)
            {
                rgb = new RadialGradientBrush();
                rgb.GradientOrigin = new Point(.258, .253);
                rgb.GradientStops.Add(new GradientStop { Offset = .209, Color = Color.FromArgb(255, 95, 132, 153) });
                rgb.GradientStops.Add(new GradientStop { Offset = 1, Color = Color.FromArgb(255, 4, 37, 110) });
                rgb.GradientStops.Add(new GradientStop { Offset = .048, Color = Colors.White });
                rgb.GradientStops.Add(new GradientStop { Offset = .522, Color = Color.FromArgb(255, 33, 112, 155) });
                rgb.GradientStops.Add(new GradientStop { Offset = .391, Color = Color.FromArgb(255, 15, 103, 151) });
                rgb.GradientStops.Add(new GradientStop { Offset = .73, Color = Color.FromArgb(255, 08, 69, 131) });
                rgb.GradientStops.Add(new GradientStop { Offset = .9, Color = Color.FromArgb(255, 05, 54, 104) });
            }
            else
            {
                rgb = new RadialGradientBrush();
                rgb.GradientOrigin = new Point(.258, .253);
                rgb.GradientStops.Add(new GradientStop { Offset = .209, Color = Color.FromArgb(255, 123, 163, 114) });
                rgb.GradientStops.Add(new GradientStop { Offset = 1, Color = Color.FromArgb(255, 38, 81, 30) });
                rgb.GradientStops.Add(new GradientStop { Offset = .048, Color = Colors.White });
                rgb.GradientStops.Add(new GradientStop { Offset = .522, Color = Color.FromArgb(255, 87, 167, 71) });
                rgb.GradientStops.Add(new GradientStop { Offset = .391, Color = Color.FromArgb(255, 09, 167, 27) });
                rgb.GradientStops.Add(new GradientStop { Offset = .73, Color = Color.FromArgb(255, 09, 124, 22) });
                rgb.GradientStops.Add(new GradientStop { Offset = .9, Color = Color.FromArgb(255, 04, 112, 16) });
            }
            return rgb;
        }
        /// <summary>
        /// Conversion runs one way only; a binding that writes back would throw here.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
