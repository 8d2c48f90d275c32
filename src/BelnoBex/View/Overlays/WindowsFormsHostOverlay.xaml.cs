/*
 * Hosts a WinForms WebBrowser in a borderless overlay window that tracks a target element of its
 * owner window, and fills it with an ad page. The constructor gathers everything the page needs up
 * front: connectivity, a script URL read from the registry, a server check on that URL, an API key
 * and device attributes. It then starts a one-shot timer that leads to ShowAdsBanner.
 * ShowAdsBanner either loads the generated HTML and subscribes the window, visibility and browser
 * handlers, or collapses the overlay. UnloadAdsBanner and OnClosed undo those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using HP.OCF.Common.AdsService;
using HP.OCF.Common.Factory;
using IXVEVO.SupportFramework.Common.Utilities;
using BelnoBex.Utils;
using BelnoBex.ViewModel;

namespace BelnoBex.View.Overlays
{
    /// <summary>
    /// Interaction logic for WindowsFormsHostOverlay.xaml
    /// Creates an overlay which hosts content rendered by any WinForms.Control
    /// See https://social.msdn.microsoft.com/Forums/vstudio/en-US/6f406808-08cf-4efa-bcd1-b9bf2225e5a1/advertising-banner-window?forum=wpf
    /// </summary>
    public partial class WindowsFormsHostOverlay : Window
    {
        /// <summary>
        /// Element the overlay sits over; its visibility drives Show and Hide, and its ActualHeight
        /// sizes the overlay.
        /// </summary>
        private FrameworkElement _frameworkElement;
        /// <summary>
        /// Null when the hosted control is not a WebBrowser, yet most methods here dereference it,
        /// so the child passed in must be a WebBrowser.
        /// </summary>
        private WebBrowser _webBrowser;
        private MainWindowVM mainWindowVM;
        private string _apiKey;
        /// <summary>
        /// Both flags are computed once in the constructor, so ShowAdsBanner acts on a snapshot
        /// taken at construction time.
        /// </summary>
        private bool _isInternetConnected;
        private bool _isUrlValid;
        /// <summary>
        /// Fallback script URL; GetJavaScriptURL returns it when the registry has no value or
        /// reading fails, and writes it to the registry when the value is missing.
        /// </summary>
        private string _adsUrl = "https://ads-resources.example/AdService/JS/AdsService.js";
        private IAdsService _adsService;
        /// <summary>
        /// Stays null when no ads service instance is returned; GetJsonParameters then produces an
        /// empty device array.
        /// </summary>
        private Dictionary<string, IDeviceAttributes> _deviceAttributes;
        /// <summary>
        /// Used as a one-shot delay: it is started in the constructor and stopped on its first
        /// tick.
        /// </summary>
        private DispatcherTimer adsBannerTimer = new DispatcherTimer();

        // The browser's DWebBrowserEvents2 event NewWindow3, raised when an ad opens a new window
        private static readonly Guid DWebBrowserEvents2 = new Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D");
        private const int DISPID_NEWWINDOW3 = 273;
        private delegate void NewWindow3EventHandler(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl);
        /// <summary>
        /// Kept in a field so the same delegate instance can be passed to ComEventsHelper.Remove
        /// and stays reachable while the COM event holds it.
        /// </summary>
        private NewWindow3EventHandler _newWindow3Handler;

        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsFormsHostOverlay"/> class.
        /// </summary>
        /// <param name="target">The target element to overlay.</param>
        /// <param name="child">The child Control to overlay.</param>
        public WindowsFormsHostOverlay(FrameworkElement target, Control child)
        {
            this.InitializeComponent();
            _frameworkElement = target;
            _WindowsFormHost.Child = child;
            _webBrowser = child as WebBrowser;
            // The owner window is the one containing the target element; sizing and positioning
            // later read it through Owner.
            this.Owner = GetWindow(_frameworkElement);
            this.mainWindowVM = CommonUtils.MainVMInstance;
            // Order matters here: _adsUrl must hold its default before GetJavaScriptURL uses it as
            // the fallback, and the URL must be resolved before IsAdsUrlValid sends its HEAD
            // request to it.
            this._isInternetConnected = IsInternetConnected();
            this._adsUrl = GetJavaScriptURL();
            // This check runs synchronously during construction and waits for the server's
            // response or a failure.
            this._isUrlValid = IsAdsUrlValid(this._adsUrl);
            this._apiKey = GetAPIKey();
            this._adsService = AdsServiceFactory.GetInstance();
            this._deviceAttributes = this._adsService?.GetAttributes();

            // A 1 ms interval lets the first tick run only after the dispatcher has finished the
            // current work, so the banner is shown after construction completes.
            this.adsBannerTimer.Interval = TimeSpan.FromMilliseconds(1);
            this.adsBannerTimer.Tick += OnAdsBannerTimerTicks;
            this.adsBannerTimer.Start();            
        }

        public void UnloadAdsBanner()
        {
            // Marshalled to this window's dispatcher so it can be called from any thread; emptying
            // DocumentText replaces the ad page with an empty document.
            this.Dispatcher.Invoke(() =>
            {
                this.RemoveHandlers();
                this._webBrowser.DocumentText = "";
                this.mainWindowVM.WebBrowserOverlayVisibility = Visibility.Collapsed;
            });
        }

        public void ShowAdsBanner()
        {
            // The Task only hands the work back to the UI dispatcher, so the browser and window
            // calls below still run on the UI thread.
            Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (this._isInternetConnected && this._isUrlValid)
                    {
                        this.LoadAdsServiceHtml();                    
                        // Handlers are added only when a page is loaded, so position tracking and
                        // new-window interception are active only while an ad can be shown.
                        this.SetHandlers();
                        this.mainWindowVM.WebBrowserOverlayVisibility = Visibility.Visible;
                    }
                    else
                    {
                        // Without ads the owner is fixed at 550 high, the same height that
                        // PositionAndResize requires before it shows the overlay.
                        this.Owner.MinHeight = 550;
                        this.Owner.Height = 550;
                        this.mainWindowVM.WebBrowserOverlayVisibility = Visibility.Collapsed;
                    }
                });
            });
        }

        /// <summary>
        /// Callback handler to load advertisement in timed manner
        /// after window is loaded
        /// </summary>
        private void OnAdsBannerTimerTicks(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire exactly once.
            this.adsBannerTimer.Stop();
            Dispatcher.CurrentDispatcher.Invoke(() =>
            {
                // Calls ShowAdsBanner on the overlay instance held by CommonUtils, not necessarily
                // on this window.
                CommonUtils.WindowsFormsHostOverlay.ShowAdsBanner();
            });
        }

        /// <summary>
        /// Show or hide this overlay based on IsVisible of the target element.
        /// Hide ads banner if there is no image or ad content loaded
        /// </summary>
        private void _frameworkElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hidden target: the overlay hides. Target visible with at least one image in the
            // document: the overlay shows. Otherwise the overlay visibility is collapsed and set
            // back to Visible about 50 ms later on a background task.
            if (!_frameworkElement.IsVisible)
            {
                this.Hide();
            }
            else if (_webBrowser.Document.Images.Count > 0)
            {
                this.Show();
            }
            else // There is no images or ads to be loaded, so hide,
            {
                this.mainWindowVM.WebBrowserOverlayVisibility = Visibility.Collapsed;
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(50);
                    this.Dispatcher.Invoke(() => { return mainWindowVM.WebBrowserOverlayVisibility = Visibility.Visible; });
                });
            }
            // Returns keyboard focus to the owner after any of the three branches, so the overlay
            // does not keep focus.
            this.Owner.Focus();
        }

        /// <summary>
        /// Load Cotton Candy Ads Service Java Script File as html
        /// </summary>
        private void LoadAdsServiceHtml()
        {
            string tp_name = this.mainWindowVM.ApplicationName;
            // Language is sent lowercased and country uppercased, for example "EN" and "us" become
            // "en" and "US".
            string language = this.mainWindowVM.Language.ToLower();
            string country = this.mainWindowVM.Country.ToUpper();

            string htmlContent = "<!DOCTYPE HTML>";
            htmlContent += "<html>\n";
            htmlContent += "<head>\n";
            htmlContent += "<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\">\n";
            htmlContent += "<title>Extend Your IXVEVO Support Coverage</title>\n";
            // The external script is loaded in the head, before the body script runs; the body
            // calls getAds, which the page does not define itself.
            htmlContent = htmlContent + "<script src=\"" + this._adsUrl
               + "\" type=\"text/javascript\"></script>\n";
            htmlContent += "<style> @media screen and (-ms-high-contrast:active) { body { background-color:white; }} </style>\n";
            htmlContent += "</head>\n";
            htmlContent += "<body>\n";
            htmlContent += "<div id='ads1' >\n";
            htmlContent += "<script type='text/javascript'>\n";
            htmlContent += "var data1 = { };\n";
            htmlContent = htmlContent + "data1.TPName = \"" + tp_name +
               "\";\n";
            htmlContent += "data1.AdsType = \"largeleaderboard\";\n";
            htmlContent = htmlContent + "data1.Lang = \"" + language +
               "\";\n";
            htmlContent = htmlContent + "data1.Country = \"" + country + "\";\n";
            htmlContent = htmlContent + "data1.TPSectionName = \"" + tp_name +
               "\";\n";
            htmlContent = htmlContent + "data1.XApiKey = \"" + this._apiKey +
               "\";\n";
            // Inserts the JSON array from GetJsonParameters, which is "[]" when no device could be
            // chosen.
            htmlContent = htmlContent + "data1.Devices = " + GetJsonParameters() + ";\n";
            // Asks the loaded script to fill the div with id ads1 using the data object built
            // above.
            htmlContent += "getAds('ads1', data1);\n";
            htmlContent += "var imgListads1;\n";
            htmlContent += "var Imaxads1 = 0;\n";
            htmlContent += "var Iads1 = 0;\n";
            // Rotation step: it hides the current image, moves the index forward (wrapping to 0
            // once it has passed Imaxads1), shows the next image and schedules itself again.
            htmlContent += "function NextImgads1() {\n";
            htmlContent +=
               "var ads1ArrayRotTime = document.getElementById('ads1Array')"
               + ".value.split(',');\n";
            htmlContent += "imgListads1[Iads1].style.display = \"none\";\n";
            htmlContent += "if (Iads1 < Imaxads1) \n";
            htmlContent += "Iads1++;\n";
            htmlContent += "else \n";
            htmlContent += "Iads1 = 0;\n";
            htmlContent +=
               "imgListads1[Iads1].style.display = \"inline-block\";\n";
            // The delay comes from the entry for the new index in the hidden ads1Array value,
            // after the colon; for "a:3000,b:5000" and index 1 the next step waits 5000 ms.
            htmlContent +=
               "setTimeout(NextImgads1, ads1ArrayRotTime[Iads1].split"
               + "(':')[1]);\n";
            htmlContent += "}\n";
            htmlContent += "</script>\n";
            htmlContent += "<input type = \"hidden\" id = \"ads1Array\" value "
               + "= \"\"/>\n";
            htmlContent += "</div> </body> </html>\n";

            //Suppress the Java Script Errors. Otherwise a pop up window will come up..
            _webBrowser.ScriptErrorsSuppressed = true;
            // Assigning DocumentText replaces the whole document, which is also how
            // UnloadAdsBanner clears it.
            _webBrowser.DocumentText = htmlContent;
        }

        /// <summary>
        /// Get the Device Attributes in Json format
        /// </summary>
        /// <returns> Device Attributes in string </returns>
        private string GetJsonParameters()
        {
            string attr = "[";
            try
            {
                // deviceKey remembers the first key seen and is used only if no device is marked
                // primary.
                string deviceKey = null;
                List<IDeviceAttributes> attributes = new List<IDeviceAttributes>();
                // At most one device is chosen: the first whose PrimaryDevice reads "true" in any
                // letter case, otherwise the first key enumerated. A null dictionary makes this
                // foreach throw, and the catch then leaves the result as "[]".
                foreach (string key in _deviceAttributes?.Keys)
                {
                    if (_deviceAttributes[key].PrimaryDevice.ToLower().Equals("true")) //first priority
                    {
                        attributes.Add(_deviceAttributes[key]);
                        break;
                    }
                    deviceKey = deviceKey ?? key;
                }
                // ContainsKey repeats a check on a key that came from the same dictionary; it only
                // guards the fallback lookup.
                if (attributes.Count == 0 && !string.IsNullOrEmpty(deviceKey) && _deviceAttributes.ContainsKey(deviceKey)) //second priority
                {
                    attributes.Add(_deviceAttributes[deviceKey]);
                }

                // Device Attributes shout be sent as a Base64 encoded string to Cotton Candy to support Asian locales.
                for (int i = 0; i < attributes.Count; i++)
                {
                    // A comma is added before every object except the first.
                    attr += ((i > 0) ? "," : string.Empty);
                    attr += "{";
                    attr = attr + "\"BOD\":\"" + ToBase64(attributes[i].BOD) + "\",";
                    attr = attr + "\"CED\":\"" + ToBase64(attributes[i].CED) + "\",";
                    attr = attr + "\"Dynamic\":\"" + ToBase64(attributes[i].Dynamic) + "\",";
                    attr = attr + "\"EOSDate\":\"" + ToBase64(attributes[i].EOSDate) + "\",";
                    attr = attr + "\"HPSAVersion\":\"" + ToBase64(attributes[i].HPSAVersion) + "\",";
                    attr = attr + "\"InkLevels\":\"" + ToBase64(attributes[i].InkLevels) + "\",";
                    attr = attr + "\"MASL\":\"" + ToBase64(attributes[i].MASL) + "\",";
                    attr = attr + "\"PCount\":\"" + ToBase64(attributes[i].PCount) + "\",";
                    // PrimaryDevice is the one field written as plain text; every other field goes
                    // through ToBase64.
                    attr = attr + "\"PrimaryDevice\":\"" + attributes[i].PrimaryDevice + "\",";
                    attr = attr + "\"ProductAudience\":\"" + ToBase64(attributes[i].ProductAudience) + "\",";
                    attr = attr + "\"ProductBigSeriesOid\":\"" + ToBase64(attributes[i].ProductBigSeriesOid) + "\",";
                    attr = attr + "\"ProductLineCode\":\"" + ToBase64(attributes[i].ProductLineCode) + "\",";
                    attr = attr + "\"ProductLineGroup\":\"" + ToBase64(attributes[i].ProductLineGroup) + "\",";
                    attr = attr + "\"ProductNameOid\":\"" + ToBase64(attributes[i].ProductNameOid) + "\",";
                    attr = attr + "\"ProductNumber\":\"" + ToBase64(attributes[i].ProductNumber) + "\",";
                    attr = attr + "\"ProductSeriesOid\":\"" + ToBase64(attributes[i].ProductSeriesOid) + "\",";
                    attr = attr + "\"ProductType\":\"" + ToBase64(attributes[i].ProductType) + "\",";
                    attr = attr + "\"SysID\":\"" + ToBase64(attributes[i].SysID) + "\",";
                    attr = attr + "\"WED\":\"" + ToBase64(attributes[i].WED) + "\",";
                    attr = attr + "\"WinVersion\":\"" + ToBase64(attributes[i].WinVersion) + "\",";
                    attr = attr + "\"WSD\":\"" + ToBase64(attributes[i].WSD) + "\"";
                    attr += "}";
                }
            }
            catch (System.Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in GetJsonParameters(): {ex.Message}", DebugLog.IndentType.None);
                }
            }

            // The closing bracket is added even after an exception, so the caller always gets text
            // that starts with "[" and ends with "]".
            attr += "]";
            return attr;
        }

        /// <summary>
        /// Converts the given string to Base64 encoded string.
        /// </summary>
        /// <param name="value">The given string.</param>
        /// <returns>The Base64 encoded string.</returns>
        internal String ToBase64(string value)
        {
            // Null or empty becomes ""; anything else is UTF-8 encoded before Base64, so "ab"
            // becomes "YWI=".
            return (String.IsNullOrEmpty(value) ? "" :
                  Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value)));
        }

        #region Registry related
        /// <summary>
        /// Get the Cotton Candy URL
        /// </summary>
        /// <returns>Cotton Candy URL</returns>
        private string GetJavaScriptURL()
        {
            // Starts from the default so that any failure below still returns a usable URL.
            string URL = this._adsUrl;

            Microsoft.Win32.RegistryKey m_RegistryKey = null;

            try
            {
                String hpath = "SOFTWARE\\" + HPSACommon.Set64BitPath() + CommonUtils.GetHPPath() +
                   "\\HPActiveSupport\\Resources\\AdsWebService";
                // Opened writable under HKEY_LOCAL_MACHINE and created when missing, which needs
                // write access to that hive; otherwise the exception is logged and the default URL
                // returned.
                m_RegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(hpath, true);
                if (m_RegistryKey == null)
                {
                    m_RegistryKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(hpath,
                        Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                }

                if (m_RegistryKey != null)
                {
                    // An existing "Url" value wins over the default; when it is missing the
                    // default is written back, so later runs read it from the registry.
                    object objvalue = m_RegistryKey.GetValue("Url");
                    if (objvalue != null)
                    {
                        URL = objvalue.ToString();
                    }
                    else
                    {
                        m_RegistryKey.SetValue("Url", URL, Microsoft.Win32.RegistryValueKind.String);
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in GetJavaScriptURL(): {ex.Message}", DebugLog.IndentType.None);
                }
            }
            finally
            {
                // Closed in finally so the key is released on both the success and the exception
                // paths.
                if (m_RegistryKey != null)
                {
                    m_RegistryKey.Close();
                }
            }

            return URL;
        }

        #endregion

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unsubscribed again after RemoveHandlers, so the visibility handler is detached
            // whether or not SetHandlers ever ran.
            _frameworkElement.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(_frameworkElement_IsVisibleChanged);
            RemoveHandlers();
        }

        /// <summary>
        /// Runs on owner move, resize and state change and on Loaded. While the overlay is visible
        /// it sizes it to the owner width minus 20 and the target height plus 10, then positions
        /// it. It collapses the overlay when the owner is too small, and makes it visible again
        /// once the owner is large enough.
        /// </summary>
        private void PositionAndResize(object sender, EventArgs e)
        {
            if (this.mainWindowVM.WebBrowserOverlayVisibility == Visibility.Visible)
            {
                this.Width = Owner.Width - 20;
                this.Height = _frameworkElement.ActualHeight + 10;
                var position = GetRelativePosition();
                Left = position.X;
                Top = position.Y;
                // Collapses once the owner is lower than 550; for example, a 540-high owner
                // collapses the overlay, and resizing it to 600 passes the check in the else
                // branch and shows it again.
                if (Owner.Width <= this.Width || Owner.Height < 550)
                {
                    this.mainWindowVM.WebBrowserOverlayVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (Owner.Width >= this.Width + 20 && Owner.Height >= 550)
                {
                    this.mainWindowVM.WebBrowserOverlayVisibility = Visibility.Visible;
                }
            }
        }

        private Point GetRelativePosition()
        {
            var position = new Point();
            // For a maximized window, WPF's Left and Top hold the restore bounds, so the on-screen
            // position is read from Window's private _actualLeft and _actualTop fields by
            // reflection.
            if (this.Owner.WindowState == WindowState.Maximized)
            {
                var actualLeftPropertyField = typeof(Window).GetField("_actualLeft",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                position.X = (double)actualLeftPropertyField.GetValue(this.Owner);
                var actualTopPropertyField = typeof(Window).GetField("_actualTop",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                position.Y = (double)actualTopPropertyField.GetValue(this.Owner) + this.Owner.Height - 137;
            }
            else
            {
                position.X = this.Owner.Left;
                position.Y = this.Owner.Top + this.Owner.Height - 145;
            }

            // Centers horizontally; with Width equal to the owner width minus 20 this adds 10, so
            // an 800-wide owner at Left 100 places the overlay at X 110.
            position.X += (this.Owner.Width - this.Width) / 2;
            return position;
        }

        private void SetHandlers()
        {
            _frameworkElement.IsVisibleChanged += _frameworkElement_IsVisibleChanged;
            Owner.LocationChanged += PositionAndResize;
            Owner.SizeChanged += PositionAndResize;
            Owner.StateChanged += PositionAndResize;
            this.Loaded += PositionAndResize;
            // The null check keeps the COM sink from being attached twice when SetHandlers is
            // called again.
            if (_newWindow3Handler == null)
            {
                _newWindow3Handler = WindowsFormsHostOverlay_NewWindow3;
                ComEventsHelper.Combine(_webBrowser.ActiveXInstance, DWebBrowserEvents2, DISPID_NEWWINDOW3, _newWindow3Handler);
            }
        }

        private void RemoveHandlers()
        {
            _frameworkElement.IsVisibleChanged -= _frameworkElement_IsVisibleChanged;
            Owner.LocationChanged -= PositionAndResize;
            Owner.SizeChanged -= PositionAndResize;
            Owner.StateChanged -= PositionAndResize;
            this.Loaded -= PositionAndResize;
            // After removal the field is cleared so a later SetHandlers attaches a fresh sink.
            if (_newWindow3Handler != null)
            {
                ComEventsHelper.Remove(_webBrowser.ActiveXInstance, DWebBrowserEvents2, DISPID_NEWWINDOW3, _newWindow3Handler);
                _newWindow3Handler = null;
            }
        }

        private void WindowsFormsHostOverlay_NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
        {
            try
            {
                // Only a web page is opened: an ad may ask for any URL or scheme.
                Uri url;
                // Only absolute http or https URLs are handed to the shell, which opens them in
                // the default browser.
                if (Uri.TryCreate(bstrUrl, UriKind.Absolute, out url) && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = url.AbsoluteUri,
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in WindowsFormsHostOverlay_NewWindow3(): {ex.Message}", DebugLog.IndentType.None);
                }
            }
            finally
            {
                // Set in finally so the embedded browser never opens its own window, even when
                // parsing or starting the process throws.
                Cancel = true;
            }
        }

        private string GetAPIKey()
        {
            string apikey = "";
            object pHPFrameworkService = null;

            try
            {
                pHPFrameworkService = CommonUtils.InvokeHPFrameworkServiceInterface<object>("Instance", null, null);
                var hostAndKey = CommonUtils.InvokeHPFrameworkServiceInterface<Dictionary<string, string>>("GetHostAndKey", null, pHPFrameworkService);
                // The key is the first value the dictionary enumerates; an empty dictionary or any
                // exception leaves "".
                if (hostAndKey.Count > 0)
                {
                    var eKeys = hostAndKey.Values.GetEnumerator();
                    if (eKeys.MoveNext())
                    {
                        apikey = eKeys.Current.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage($"Exception in GetApiKey(): {ex.Message}", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }

            return apikey;
        }

        private bool IsAdsUrlValid(string url)
        {
            bool isUrlValid = false;

            try
            {
                // These ServicePointManager settings are process-wide and also apply to other
                // HttpWebRequest calls made later in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls |
                    SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                ServicePointManager.ServerCertificateValidationCallback = delegate (object sender,
                    System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                    System.Security.Cryptography.X509Certificates.X509Chain chain,
                    System.Net.Security.SslPolicyErrors sslPolicyErrors)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("ServerCertificateValidationCallback called.", DebugLog.IndentType.None);
                    }
                    // The certificate is accepted only when SslPolicyErrors reports no error.
                    return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                };

                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                // HEAD asks for the status without downloading the script body.
                request.Method = "HEAD";
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                // Only 200 counts as valid; statuses that make GetResponse throw a WebException
                // end in the catch and leave false.
                isUrlValid = response.StatusCode == HttpStatusCode.OK;
                response.Close();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in IsAdsUrlValid({url}): { ex.Message}", DebugLog.IndentType.None);
                }
            }

            return isUrlValid;
        }

        private bool IsInternetConnected()
        {
            bool isInternetAvailbale = false;
            try
            {
                int description;
                // The connection-description flags are ignored; only the boolean result is used,
                // and it is false if the call throws.
                isInternetAvailbale = InternetGetConnectedState(out description, 0);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception in InternetGetConnectedState(): {ex.Message}", DebugLog.IndentType.None);
                }
            }
            return isInternetAvailbale;
        }
    }
}
