/*
 * A WPF button that, on each click, closes the nearest popup it sits in.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Common.UI.Controls
{
    public class SearchNavigationButton : Button
    {
        #region Constructors

        public SearchNavigationButton() :
            base()
        {
            this.Click += new RoutedEventHandler(ExtendedButton_Click);
        }
        #endregion

        void ExtendedButton_Click(object sender, RoutedEventArgs e)
        {
            // Walks up the visual tree from this button through TreeHelper; when no Popup is
            // found, the click closes nothing.
            var popup = TreeHelper.VisualUpwardSearch<Popup>(this, true) as Popup;

            if (popup != null)
                popup.IsOpen = false;
        }
    }
}
