using System;
using System.Configuration;
using System.Globalization;
using System.Resources;

namespace BelnoBex.Utils
{
    /// <summary>
    /// The application's settings (App.config) and strings (Resources/Strings.resx)
    /// </summary>
    public class BelnoBexSettings
    {
        private static readonly ResourceManager Strings = new ResourceManager("BelnoBex.Resources.Strings", typeof(BelnoBexSettings).Assembly);

        /// <summary>
        /// Seconds to wait after each state data post
        /// </summary>
        public double StateDataPostingInterval
        {
            get { return Convert.ToDouble(ConfigurationManager.AppSettings["StateDataPostingInterval"], CultureInfo.InvariantCulture); }
        }

        public string getResourceTranslation(string key)
        {
            return Strings.GetString(key);
        }
    }
}
