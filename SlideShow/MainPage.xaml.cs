using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;
using System.Xml;
using System.Text;
using System.Windows.Browser;

namespace SlideShow
{
    public partial class MainPage : UserControl
    {
        DispatcherTimer sltimer;
        /// <summary>
        /// These arrays hold ten nulls until the XML lists at least one Image.
        /// </summary>
        string[] _images = new string[10];
        string[] _imagenames = new string[10];
        /// <summary>
        /// This is -1 until the first picture is shown, then the index of the picture in Image2.
        /// </summary>
        int _lastIndex = -1;

        public MainPage()
        {
            InitializeComponent();
            // The download is asynchronous, so the tiles and the timer are only created in the
            // completion handler.
            GetImageArray();

            Loaded += new RoutedEventHandler(Page_Loaded);
        }


        private void GetImageArray()
        {
            Uri uri = new Uri(@"ImagePath.xml", UriKind.Relative);
            WebClient client = new WebClient();
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
            client.DownloadStringAsync(uri);
        }

        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // If the download is cancelled, fails, returns null or lists no Image, no tiles are
            // built and the timer never starts.
            if (!e.Cancelled && e.Error == null && e.Result != null)
            {
                StringReader sr = new StringReader(e.Result);
                XmlReader reader = XmlReader.Create(sr);
                StringBuilder urlBuilder = new StringBuilder();
                StringBuilder nameBuilder = new StringBuilder();
                int countIndex = 0;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Image")
                    {
                        // A missing attribute appends nothing and leaves an empty entry.
                        nameBuilder.Append(reader.GetAttribute("name"));
                        nameBuilder.Append("/");
                        urlBuilder.Append(reader.GetAttribute("url"));
                        // Every value is followed by a separator, so splitting leaves one empty
                        // trailing entry. For two images, "a/b/" gives {"a","b",""}, with Length
                        // 3. A name containing '/' or a url containing '#' adds extra entries.
                        urlBuilder.Append("#");
                        countIndex = countIndex + 1;
                    }

                }
                if (countIndex != 0)
                {
                    _imagenames = nameBuilder.ToString().Split('/');
                    _images = urlBuilder.ToString().Split('#');
                    CreateSlides();
                }
            }
        }

        private void CreateSlides()
        {
            // Length - 1 skips the empty trailing entry, so there is one tile per listed image.
            // Tag holds the zero-based index and the label is one-based.
            for (int i = 0; i < _images.Length - 1; i++)
            {
                Button slideButton = new Button()
                {
                    Content = (i + 1).ToString(),
                    Padding = new Thickness(6, 0, 6, 0),
                    Margin = new Thickness(2),
                    Tag = i,
                    FontSize = 10,
                    BorderThickness = new Thickness(0)
                };


                // Set the button's style.
                slideButton.Style = Resources["ButtonStyle1"] as Style;

                // Add a Click event to the button first so that you can preview 
                // images before the slide show starts. If you did not provide this 
                // feature, the code for the Click event can be moved to the Loaded 
                // event and the Timer code could serve as the Tick event code.
                slideButton.Click += new RoutedEventHandler(button_Click);

                // Add the Numbered Tiles to the StackPanel.
                MyList.Children.Add(slideButton);
            }

            // The initial picture to display when the page loads is the first 
            // picture.
            ScrollToImage(0);

            // Create a timer to facilitate the setup of a slide show presentation.
            sltimer = new DispatcherTimer();
            // TimeSpan(days, hours, minutes, seconds) sets an interval of three seconds.
            sltimer.Interval = new TimeSpan(0, 0, 0, 3);

            // Start the Silverlight Timer.
            sltimer.Tick += new EventHandler(sltimer_Tick);
            sltimer.Start();
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The handler removes itself so it runs once; it does nothing else.
            Loaded -= new RoutedEventHandler(Page_Loaded);
        }
        void sltimer_Tick(object sender, System.EventArgs e)
        {
            // The current picture is found by matching Image2.Tag against the names, so a
            // duplicate name always matches its first occurrence. Tiles before the match are
            // reset. If nothing matches, the picture does not change.
            for (int i = 0; i < _images.Length - 1; i++)
            {
                // When a tile is pressed in the timer, the image shown is the one that 
                // corresponds to the button's place on the StackPanel.
                if (Image2.Tag.ToString() == _imagenames[i])
                {
                    // This is false only for the last picture, which wraps to 0. With 3 images,
                    // Length is 4 and i = 2 wraps.
                    if (i < _images.Length - 2)
                    {
                        ScrollToImage(i + 1);
                        // Set the style - Uncheck last and check on current.
                        Button buttonUnchecked = (Button)MyList.Children[i];
                        buttonUnchecked.Style = Resources["ButtonStyle1"] as Style;
                        Button buttonChecked = (Button)MyList.Children[i + 1];
                        buttonChecked.Style = Resources["ButtonStyle2"] as Style;
                        return;
                    }
                    else
                    {
                        ScrollToImage(0);
                        // Set the style - Creates a "toggle" effect.
                        Button buttonUnchecked = (Button)MyList.Children[i];
                        buttonUnchecked.Style = Resources["ButtonStyle1"] as Style;
                        Button buttonChecked = (Button)MyList.Children[0];
                        buttonChecked.Style = Resources["ButtonStyle2"] as Style;
                        return;
                    }

                    // If the image selected in the timer is not equal to the buttons on
                    // the StackPanel, set the style to "unchecked."
                }
                else
                {
                    Button buttonUnchecked = (Button)MyList.Children[i];
                    buttonUnchecked.Style = Resources["ButtonStyle1"] as Style;
                }
            }

        }
        void button_Click(object sender, RoutedEventArgs e)
        {
            // Tag is the zero-based index set in CreateSlides, which matches the tile's position
            // in MyList.
            int i = (int)(sender as Button).Tag;
            ScrollToImage(i);

            // Set the style for the selected tile as "active."
            Button buttonChecked = (Button)MyList.Children[i];
            buttonChecked.Style = Resources["ButtonStyle2"] as Style;

            // Iterate through the StackPanel and set all other buttons as 
            // "unchecked."
            for (int j = 0; j < MyList.Children.Count; j++)
            {
                if (j != i)
                {
                    Button buttonUnchecked = (Button)MyList.Children[j];
                    buttonUnchecked.Style = Resources["ButtonStyle1"] as Style;
                }
            }
        }


        private void ScrollToImage(int index)
        {
            // On the first call, Image2 is shown directly with no slide, and Image1 is left
            // untouched.
            if (Image2.Source == null)
            {
                _lastIndex = index;
                Image2.Source = new BitmapImage(new Uri(_images[index], UriKind.Relative));
                Image2.Stretch = System.Windows.Media.Stretch.Fill;
                Image2.Tag = _imagenames[index];
                return;
            }


            // The cast yields null unless RenderTransform is a TranslateTransform.
            TranslateTransform offset1 = Image1.RenderTransform as TranslateTransform;
            // Image1 takes the previous picture and Image2 the new one. This must run before
            // _lastIndex is updated.
            Image1.Source = new BitmapImage(new Uri(_images[_lastIndex], UriKind.Relative));
            Image1.Stretch = System.Windows.Media.Stretch.Fill;
            // One click handler at a time: the one added on an earlier change is taken off first.
            Image1.MouseLeftButtonDown -= new MouseButtonEventHandler(Image1_MouseLeftButtonDown);
            Image1.MouseLeftButtonDown += new MouseButtonEventHandler(Image1_MouseLeftButtonDown);
            Image1.Visibility = System.Windows.Visibility.Visible;

            TranslateTransform offset2 = Image2.RenderTransform as TranslateTransform;
            Image2.Source = new BitmapImage(new Uri(_images[index], UriKind.Relative));
            Image2.Stretch = System.Windows.Media.Stretch.Fill;
            Image2.Tag = _imagenames[index];
            Image2.MouseLeftButtonDown -= new MouseButtonEventHandler(Image2_MouseLeftButtonDown);
            Image2.MouseLeftButtonDown += new MouseButtonEventHandler(Image2_MouseLeftButtonDown);

            _lastIndex = index;


            DoubleAnimation doubleAnimation_Slide1 = new DoubleAnimation();
            doubleAnimation_Slide1.From = 0;
            doubleAnimation_Slide1.To = -550;
            // A zero duration makes each offset jump straight to its To value, so Image1 ends at
            // -550 and Image2 ends at 0.
            doubleAnimation_Slide1.Duration = TimeSpan.FromSeconds(0);
            doubleAnimation_Slide1.EasingFunction = new BackEase();

            Storyboard story_Slide1 = new Storyboard();

            Storyboard.SetTarget(doubleAnimation_Slide1, offset1);
            Storyboard.SetTargetProperty(doubleAnimation_Slide1, new PropertyPath("(TranslateTransform.X)"));


            // Begin the story.
            story_Slide1.Children.Add(doubleAnimation_Slide1);
            story_Slide1.Begin();

            DoubleAnimation doubleAnimation_Slide2 = new DoubleAnimation();
            doubleAnimation_Slide2.From = 550;
            doubleAnimation_Slide2.To = 0;
            doubleAnimation_Slide2.Duration = TimeSpan.FromSeconds(0);
            doubleAnimation_Slide2.EasingFunction = new BackEase();

            Storyboard story_Slide2 = new Storyboard();

            Storyboard.SetTarget(doubleAnimation_Slide2, offset2);
            Storyboard.SetTargetProperty(doubleAnimation_Slide2, new PropertyPath("(TranslateTransform.X)"));


            // Begin the story.
            story_Slide2.Children.Add(doubleAnimation_Slide2);
            story_Slide2.Begin();

        }

        private void Image1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HtmlPopupWindowOptions popupWindow = new HtmlPopupWindowOptions();
            popupWindow.Left = 200;
            popupWindow.Top = 300;
            popupWindow.Width = 500;
            popupWindow.Height = 300;

            // When the host disallows popups, the click is ignored.
            if (HtmlPage.IsPopupWindowAllowed)
            {
                // Reusing the window name "new" loads later popups into the same browser window.
                // The picture's relative URI is resolved against the .xap's address, as the
                // picture itself was.
                HtmlPage.PopupWindow(new Uri(Application.Current.Host.Source, (Image1.Source as BitmapImage).UriSource), "new", popupWindow);
            }


        }

        private void Image2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HtmlPopupWindowOptions popupWindow = new HtmlPopupWindowOptions();
            popupWindow.Left = 200;
            popupWindow.Top = 300;
            popupWindow.Width = 500;
            popupWindow.Height = 300;

            if (HtmlPage.IsPopupWindowAllowed)
            {
                HtmlPage.PopupWindow(new Uri(Application.Current.Host.Source, (Image2.Source as BitmapImage).UriSource), "new", popupWindow);
            }
        }





    }
}
