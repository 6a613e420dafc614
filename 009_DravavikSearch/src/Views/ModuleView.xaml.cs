/*
 * Top-level search view holding the tab control and a floating view container, and able to run
 * detached. The constructor gives it a fixed identity, a system logger, resize states and
 * active-module notification. The logger is attached on first load. Player visibility calls go to
 * every VideoControl inside the tab control; the floating-view calls forward to
 * FloatingViewContainer.
 */
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common;
using Dravavik.Common.UI.Behaviors;
using Dravavik.Common.UI.Commands;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Controls.PlayerControl;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Search.Views;

public partial class ModuleView : IInjectableView, IDetachableView, IResizableScreen, IPlayerVisibilityController, IFloatingViewContainer, IModuleView {
   private readonly ISystemLogger _logger;
   public bool IsStartup { get; set; }
   public string Title => Tag?.ToString();
   public Guid UniqueId { get; private set; }
   
   public event Action OnDispose;
   public int ViewOrder { get; set; } = 2;
   public bool CanDetach { get; private set; } = true;

   public ModuleView(ILoggerFactory loggerFactory) {
      // A constant Guid, so every instance reports the same UniqueId.
      UniqueId = new Guid("53da0440-2702-427c-a34a-121acff1a249");

      InitializeComponent();
      _logger = loggerFactory.GetSystemLogger(ModuleNames.SearchModule);
      LoadSupportedStates();
      this.NotifyActiveModuleWhenVisible();
      Name = ModuleNames.SearchModule;
      Loaded += ModuleView_Loaded;
   }

   // Add logger to new window
   private void ModuleView_Loaded(object sender, RoutedEventArgs e) {
      // Unsubscribing first means the logger is attached only once even if Loaded fires again
      // later.
      Loaded -= ModuleView_Loaded;
      ModuleLoggerBehavior.SetModuleLogger(this, _logger);
   }

   public ResizableStateChain ResizableStateChain { get; set; }

   private void LoadSupportedStates() {
      // The supported states chain from Detached to Normal.
      ResizableStateChain = ResizableStateChain.Create(WinState.Detached).Next(WinState.Normal).Finish();
   }

   public void ShowPlayers() {
      // ToList collects the visual-tree search results before each control is told to show its
      // players.
      tabCtrl.FindVisualChildren<VideoControl>()
             .ToList()
             .ForEach(v => v.ShowPlayers());
   }

   public void HidePlayers() {
      tabCtrl.FindVisualChildren<VideoControl>()
             .ToList()
             .ForEach(v => v.HidePlayers());
   }

   #region local filter bar

   public void ExecuteCommand(FloatingVmWrapper floatingVmWrapper) {
      if(floatingVmWrapper is null) {
         return;
      }

      // On the UI thread the call runs at once; from any other thread it is queued to the
      // dispatcher and this method returns before it runs.
      if(Dispatcher.CheckAccess()) {
         FloatingViewContainer.ExecuteCommand(floatingVmWrapper);
      } else {
         Dispatcher.BeginInvoke(() => FloatingViewContainer.ExecuteCommand(floatingVmWrapper));
      }
   }

   public void CloseView(FloatingVmWrapper floatingVmWrapper) {
      FloatingViewContainer.CloseView(floatingVmWrapper);
   }

   public void SetContext(string context) {
      FloatingViewContainer.SetContext(context);
   }
   #endregion
}
