using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Monitoring.Persistence;

namespace Dravavik.Monitoring.ViewModels
{
    /// <summary>
    /// Plays a tour on a layout tab: shows each tour item's view in turn for its dwell time (in
    /// seconds), wrapping to the first item, until it is paused or disposed.
    /// </summary>
    public class TabContentTourVisitorVm : BindableBase, IDisposable
    {
        private readonly IResourceService _resourceService;
        private TabContentLayoutVm _host;
        private TourResourceVm _tourVm;
        private IEnumerator<TourItem> _tourItems;
        private IDisposable _timer;
        private bool _isTourPaused;
        private DelegateCommand<string> _pauseTourCommand;

        public event Action<TourResourceVm> DeletionRequested;

        public TabContentTourVisitorVm(IResourceService resourceService)
        {
            _resourceService = resourceService;
        }

        public bool IsTourPaused
        {
            get => _isTourPaused;
            private set => SetProperty(ref _isTourPaused, value);
        }

        /// <summary>
        /// The parameter says whether the tour runs: "False" pauses it, "True" resumes it with the next item.
        /// </summary>
        public ICommand PauseTourCommand => _pauseTourCommand ??= new DelegateCommand<string>(ExecutePauseTour);

        public void Accept(TabContentLayoutVm host, TourResourceVm tourVm)
        {
            _host = host;
            _tourVm = tourVm;
            _tourVm.OnDeleted += TourVm_OnDeleted;
            _tourItems = tourVm.GetNextTour();
            ShowNext();
        }

        public TourVmState GetState() => new() { Id = _tourVm?.ResourceModel?.Id };

        private void ExecutePauseTour(string isRunning)
        {
            if (!bool.TryParse(isRunning, out var run) || run != IsTourPaused)
                return;
            IsTourPaused = !run;
            _timer?.Dispose();
            if (run)
                ShowNext();
        }

        /// <summary>
        /// Shows the next item whose view exists and waits its dwell time before the following one.
        /// </summary>
        private void ShowNext()
        {
            if (_tourItems == null || IsTourPaused || !_tourItems.MoveNext())
                return;
            var tourItem = _tourItems.Current;
            var viewModel = _resourceService.ResourceStreamModels.FirstOrDefault(v => v.Id == tourItem.ViewId);
            if (viewModel != null)
            {
                var parameter = new ViewCommandParameter<GridVm, DraggableResource>
                {
                    Item2 = new DraggableResource { MonitoringResource = viewModel.GetResourceVm(null, false) }
                };
                if (System.Windows.Application.Current?.Dispatcher is { } dispatcher)
                    dispatcher.Invoke(() => _host?.Visit(parameter));
                else
                    _host?.Visit(parameter);
            }
            _timer = DefaultScheduler.Instance.Schedule(TimeSpan.FromSeconds(Math.Max(1, tourItem.DwellTime)), ShowNext);
        }

        private void TourVm_OnDeleted(TourResourceVm tourVm)
        {
            DeletionRequested?.Invoke(tourVm);
        }

        public void Dispose()
        {
            _timer?.Dispose();
            if (_tourVm != null)
                _tourVm.OnDeleted -= TourVm_OnDeleted;
            _tourItems?.Dispose();
            _tourItems = null;
            _host = null;
        }
    }
}
