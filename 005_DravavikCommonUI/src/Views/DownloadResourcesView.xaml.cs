using System.Windows.Controls;

namespace Dravavik.Common.UI.Views;

/// <summary>
/// The list of server-side exports in the shell's export pop-up, with their progress and the
/// download, abort and delete buttons.
/// </summary>
public partial class DownloadResourcesView : UserControl
{
    public DownloadResourcesView()
    {
        InitializeComponent();
    }
}
