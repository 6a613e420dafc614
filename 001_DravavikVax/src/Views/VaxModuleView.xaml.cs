/*
 * Code-behind for the VAX module view. It gives the view a fixed identity, places it fourth in
 * view order and marks it as not detachable. It limits resizing to a FullScreen then Maximized
 * chain. On request it shows or hides every streaming video player in its visual tree. Explicit
 * interface members expose the control's own DataContext and IsVisible.
 */
using System.Diagnostics;
using System.Windows.Controls;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.UI.Commands;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Vax.Views;

public partial class VaxModuleView : IInjectableView, IDetachableView, IResizableScreen, IPlayerVisibilityController, IModuleView
{

    #region Fields

    private readonly ISystemLogger _logger;

    #endregion

    /// <summary>
    /// Title is null when Tag is null.
    /// </summary>
    public string? Title => Tag?.ToString();

    public bool CanDetach => false;

    public bool IsStartup { get; set; }

    public Guid UniqueId { get; private set; }

    public int ViewOrder { get; set; } = 4;

    #region Constructor

    public VaxModuleView(ILoggerFactory loggerFactory)
    {
        // The id is parsed from a constant, so every instance of this view has the same id.
        UniqueId = Guid.Parse("7c9e6679-7425-40de-944b-e07fc1f90ae7");
        InitializeComponent();
        _logger = loggerFactory.GetSystemLogger(Common.Modules.VaxModule);
        // The view supports only these two window states, in the order FullScreen then
        // Maximized.
        LoadSupportedStates();
        // This is set after InitializeComponent, so it replaces any name set in the markup.
        Name = Common.Modules.VaxModule;
        this.NotifyActiveModuleWhenVisible();
    }

    #endregion

    #region Methods

    public ResizableStateChain ResizableStateChain { get; set; }

    private void LoadSupportedStates()
    {
        ResizableStateChain = ResizableStateChain.Create(WinState.FullScreen)
            .Next(WinState.Maximized)
            .Finish();
    }

    /// <summary>
    /// Show all streaming players
    /// </summary>
    public void ShowPlayers()
    {
        Debug.WriteLine("VaxModuleView - Show Players");
        // The visual tree is searched again on each call, so players added after construction are
        // included. ToList collects them before any is changed.
        TreeHelper.FindVisualChildren<Common.UI.Controls.PlayerControl.VideoControl>(this).ToList().ForEach(v => v.ShowPlayers());
    }

    /// <summary>
    /// Hide all streaming players
    /// </summary>
    public void HidePlayers()
    {
        Debug.WriteLine("VaxModuleView - Hide Players");
        TreeHelper.FindVisualChildren<Common.UI.Controls.PlayerControl.VideoControl>(this).ToList().ForEach(v => v.HidePlayers());
    }

    #endregion

    /// <summary>
    /// These explicit members forward to the inherited control properties of the same names.
    /// </summary>
    object IDetachableView.DataContext => DataContext;

    bool IResizableScreen.IsVisible => IsVisible;
}
