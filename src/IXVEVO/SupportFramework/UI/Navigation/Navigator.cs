using System;

namespace IXVEVO.SupportFramework.UI.Navigation
{
    /// <summary>
    /// Tells the main window when an overlay is shown or hidden.
    /// </summary>
    public static class Navigator
    {
        /// <summary>
        /// Raised with the overlay's new visibility (a bool) as sender.
        /// </summary>
        public static event EventHandler OverlayVisibilityChanged;

        public static void SetOverlayVisibility(bool isVisible)
        {
            OverlayVisibilityChanged?.Invoke(isVisible, EventArgs.Empty);
        }
    }
}
