/*
 * Holds the cells of one layout template as ResourceContainerVm objects and fills them with
 * resources. The indexer is the main entry point: asking for a cell past the end grows the list.
 * It first takes containers kept from a previous template, and otherwise creates new ones when
 * auto-add is on. ProcessResource sends a view resource, a tree container or a single resource to
 * its loader. A tree container that arrives while the grid has no cells is parked in _mrvm and
 * replayed through a throttled Rx stream once the indexer creates cells; MrvmLoaded then reports
 * the cell count. Cells are registered with the base ChangeNotifier through RegisterObject.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.ViewModels.Resources.AudioChannels;
using Dravavik.Configuration.ViewModels.Resources.VideoChannels;

using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System;
using System.Threading.Tasks;

namespace Dravavik.Configuration.ViewModels.Resources.Views
{
    public class GridVm : ChangeNotifier
    {
        #region fields

        protected readonly IResourceService _resourceService;
        readonly ISystemLogger _logger;

        /// <summary>
        /// Each pulse on this subject asks for the parked _mrvm to be loaded; because of the 250 ms
        /// throttle, a burst of pulses causes one load.
        /// </summary>
        readonly Subject<object> _deleteMrvmRequestStream = new Subject<object>();
        IDisposable _disposable;
        /// <summary>
        /// Non-null while a release of PreviousResourceContainerVmCollection is pending; it stops a
        /// second cleanup subscription from being created.
        /// </summary>
        IDisposable _deletePrevRequestSubscription;

        Subject<object> _deletePrevRequestStream;
        /// <summary>
        /// When false, the indexer returns null for cells past the end instead of creating them,
        /// unless previous containers can cover the index.
        /// </summary>
        protected bool _autoAddPlayers = true;

        /// <summary>
        /// Raised with the current cell count after a parked tree container has been loaded.
        /// </summary>
        public event Action<int> MrvmLoaded;

        /// <summary>
        /// The tree container parked by ProcessResourceContainerVm when it arrived before any cell
        /// existed.
        /// </summary>
        ConfigTreeResourceContainerVm _mrvm;
        #endregion

        #region properties
        public List<ResourceContainerVm> ResourceContainerVmCollection { get; } = new List<ResourceContainerVm>();
        #endregion

        #region constructors
        public GridVm()
        {
            _errorsAreCollective = false;
            TrackErrors = true;
        }
        public GridVm(IResourceService resourceService, ISystemLogger logger)
        {
            _resourceService = resourceService;
            _logger = logger;
            _errorsAreCollective = false;
            TrackErrors = true;
        }
        #endregion

        #region public properties
        public string TemplateKey { get; set; }

        /// <summary>
        /// During the change of a monitoring template, the content may be retained.
        /// This allows prev content to be ported to new tempate.
        /// </summary>
        public List<ResourceContainerVm> PreviousResourceContainerVmCollection { get; set; }
        #endregion

        #region public methods
        public ResourceContainerVm this[int i]
        {
            get
            {
                // Growth happens only when i lies past the end. For example, with 2 cells, this[3]
                // enters this branch because 2 < 4.
                if (ResourceContainerVmCollection.Count < i + 1)
                {
                    // Previous containers are reused only if the old list reaches index i.
                    if (PreviousResourceContainerVmCollection != null && PreviousResourceContainerVmCollection.Count >= i + 1)
                    {
                        // Walks 0 to i and appends each previous container whose slot is missing.
                        // For example, with 2 current cells and i = 3, old slots 2 and 3 are
                        // moved. A moved slot in the old list is set to null so the later cleanup
                        // does not dispose a container that is now in use.
                        for (int _i = 0; _i <= i; _i++)
                        {
                            if (ResourceContainerVmCollection.ElementAtOrDefault(_i) is null)
                            {
                                ResourceContainerVmCollection.Add(PreviousResourceContainerVmCollection[_i]);
                                PreviousResourceContainerVmCollection[_i] = null;
                            }
                        }

                        // after the usage, the reference to PreviousResourceContainerVmCollection must be removed
                        //
                        if (_deletePrevRequestSubscription == null)
                        {

                            // The cleanup runs on the default scheduler one second after the last
                            // such request, so repeated indexer calls keep resetting the timer. It
                            // disposes the remaining previous containers, removes its own subject
                            // and subscription so a later request can build new ones, then
                            // re-registers the current cells.
                            _deletePrevRequestStream = new Subject<object>();
                            _deletePrevRequestSubscription = _deletePrevRequestStream
                                .ObserveOn(System.Reactive.Concurrency.Scheduler.Default)
                                .Throttle(TimeSpan.FromSeconds(1))
                                .Subscribe(_ =>
                                 {
                                     PreviousResourceContainerVmCollection.ForEach(k => k?.Dispose());
                                     PreviousResourceContainerVmCollection.Clear();
                                     _deletePrevRequestStream.Dispose();
                                     _deletePrevRequestStream = null;

                                     _deletePrevRequestSubscription?.Dispose();
                                     _deletePrevRequestSubscription = null;

                                     RegisterProp();
                                 });

                        }
                        // Every qualifying indexer call sends a pulse, which restarts the
                        // one-second throttle.
                        _deletePrevRequestStream.OnNext(null);

                    }
                    else if (_autoAddPlayers)
                    {
                        //fill with requested containers
                        Enumerable.Range(1, i - ResourceContainerVmCollection.Count + 1).ToList()
                            .ForEach(_ =>
                              {
                                  // Creates i - Count + 1 containers and sets each LayoutCellNum
                                  // to its 1-based position. For example, with 1 cell and i = 2,
                                  // two containers are added with numbers 2 and 3.
                                  var c = GetResourceContainerVm();
                                  c.LayoutCellNum = ResourceContainerVmCollection.Count + 1;
                                  ResourceContainerVmCollection.Add(c);
                              });

                        // The first growth after a tree container was parked triggers its load,
                        // which then fills the cells just created.
                        if (_mrvm != null)
                        {
                            ProcessMrvm();
                        }
                    }
                    else
                    {
                        // With auto-add off and no previous containers reaching i, an out-of-range
                        // request yields null; ProcessViewResource checks for this.
                        return null;
                    }
                }

                // The loop starts at Count, so it only appends; a null element at an index inside
                // the list is not replaced, and that null is returned.
                if (ResourceContainerVmCollection.ElementAtOrDefault(i) == null)
                {
                    //fill with empty containers
                    //
                    for (int _i = ResourceContainerVmCollection.Count; _i <= i; _i++)
                    {
                        var c = GetResourceContainerVm();
                        c.LayoutCellNum = ResourceContainerVmCollection.Count + 1;
                        ResourceContainerVmCollection.Add(c);
                    }
                }
                return ResourceContainerVmCollection[i];
            }
            set
            {
                // The setter only replaces an existing slot; an index past the end throws from
                // List.
                ResourceContainerVmCollection[i] = value;
            }
        }

        void ProcessMrvm()
        {
            // The subscription is created once and removed by its own handler after a successful
            // load, so a later ProcessMrvm builds a fresh one.
            if (_disposable == null)
            {
                _disposable = _deleteMrvmRequestStream
                    .ObserveOn(System.Reactive.Concurrency.Scheduler.Default)
                    .Throttle(TimeSpan.FromMilliseconds(250))
                    .Subscribe(async _ =>
                    {
                        // The async lambda runs as a fire-and-forget handler. If the load throws,
                        // the exception is swallowed, and _mrvm and the subscription stay in
                        // place.
                        try
                        {
                            await ProcessResourceContainerVm(_mrvm);
                            _mrvm = null;
                            _disposable?.Dispose();
                            _disposable = null;
                            // Count is read after the load, so it reports the number of cells the
                            // grid has at that moment.
                            MrvmLoaded?.Invoke(ResourceContainerVmCollection.Count);
                        }
                        catch (Exception)
                        {
                            //leave silently
                        }
                    });
            }

            _deleteMrvmRequestStream.OnNext(null);
        }
        public void ValidateError()
        {
            // The grid is in error when it has no cells, or when no cell holds a resource.
            SetError(!ResourceContainerVmCollection.Any() || ResourceContainerVmCollection.All(v => v.ResourceVm == null));
        }

        /// <summary>
        /// Processes a monitoring resource, either assigning a new collection or delegating the legacy view.
        /// </summary>
        /// <param name="resource"></param>
        public void ProcessResource(IMonitoringResource resource, object meta = null)
        {
            if (resource is null) return;

            // Cases are tested from top to bottom; a resource that matches none of these types is
            // ignored.
            switch (resource)
            {
                case ConfigViewResourceVm vrm:
                    ProcessViewResource(vrm);
                    RegisterProp();
                    break;

                case ConfigTreeResourceContainerVm trm:
                    // The tree load runs on a thread-pool task and is not awaited, so
                    // ProcessResource returns before the cells are filled. RegisterProp runs only
                    // after the load finishes or the container is parked.
                    _ = Task.Run(async () =>
                    {
                        await ProcessResourceContainerVm(trm, meta);
                        RegisterProp();
                    });
                    break;

                case ResourceVm rvm:
                    // Unlike the other two cases, a single resource is not followed by
                    // RegisterProp.
                    ProcessResourceVm(rvm, meta);
                    break;
            }

        }

        /// <summary>
        /// Loads a model to this grid (not overriding it)
        /// </summary>
        /// <param name="mrvm"></param>
        async Task ProcessResourceContainerVm(ConfigTreeResourceContainerVm mrvm, object meta = null)
        {
            var resources = mrvm.Resources;
            if (resources == null || resources.Count == 0) return;

            // With no cells yet, the container is parked, and the indexer's first auto-growth
            // starts ProcessMrvm to load it later.
            if (ResourceContainerVmCollection.Count == 0)
            {
                //store layout for later use
                _mrvm = mrvm;
                return;
            }
            else
            {

                // When meta is a container, it sets the first cell to fill: its index in this
                // grid, or LayoutCellNum - 1 if it is not in this grid. For example, LayoutCellNum
                // 3 starts at index 2; otherwise filling starts at 0.
                var start = 0;
                if (meta is ResourceContainerVm rcvm)
                {
                    var i = ResourceContainerVmCollection.IndexOf(rcvm);
                    if (i > -1) start = i;
                    else if (rcvm.LayoutCellNum > 0) start = rcvm.LayoutCellNum - 1;
                }

                // Resources go one per cell from start onward, and the loop stops when either runs
                // out. For example, 4 cells, start 2 and 5 resources fill only cells 2 and 3.
                for (int i = start, j = 0; i < ResourceContainerVmCollection.Count && j < mrvm.Resources.Count; i++, j++)
                {
                    // i stays below Count, so the indexer does not grow the list here.
                    var c = this[i];

                    // The cell's old resource is disposed. A new view model is then built from the
                    // source's ResourceModel rather than reusing the source view model.
                    c.DisposeResource();

                    var resourceVm = ResourceFactory.GetResourceVm(mrvm.Resources[j].ResourceModel, _logger);
                    resourceVm?.Activate();
                    if (resourceVm is IConfigResource configResource)
                    {
                        configResource.ShowCustomHeader = true;
                    }
                    ResourceContainerVmCollection[i].ResourceVm = resourceVm;
                    // Both sides are read after resourceVm was set, and a null result from the
                    // factory is skipped here.
                    if (c.ResourceVm != null) c.ResourceVm.IsHidden = IsHidden;
                    // Waits 300 ms after each cell, so filling n cells takes about n × 300 ms.
                    await Task.Delay(300);
                }
            }
        }

        protected void RegisterProp()
        {
            // Every current cell is registered; cells appended later are registered by
            // GetResourceContainerVm instead.
            ResourceContainerVmCollection.ForEach(
                                            v => RegisterObject(v));
        }

        public void DelinkRegisteredProps()
        {
            ClearRegistries();
        }

        /// <summary>
        /// Processes layout stream
        /// </summary>
        /// <param name="vrm"></param>
        protected virtual void ProcessViewResource(ConfigViewResourceVm vrm)
        {
            // The layout is found among the service's stream models by the view's LayoutId; a view
            // with no matching layout loads nothing.
            var layout = _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id == vrm.ResourceModel.LayoutId);
            if (layout == null) return;

            vrm.ResourceModel.ViewItems?.ToList().ForEach(v =>
            {
                var res = _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id == v.ResourceId);
                if (res != null)
                {
                    // Audio resources and removed channels are skipped.
                    if (ResourceHelper.GetResourceVmType(res)
                        != typeof(AudioResourceVm) //audio not supported here
                        && !ResourceHelper.IsRemovedChannel(res))
                    {
                        // Each view item goes to the cell at the position of its LayoutItemId in
                        // the layout's item list. A layout with no item list gives 0, which means
                        // the first cell. An unmatched id gives -1, and the item is skipped.
                        var i = layout.LayoutItems?.ToList().FindIndex(l => l.Id == v.LayoutItemId) ?? 0;

                        if (i >= 0)
                        {
                            // This may grow the grid, or return null when auto-add is off.
                            var c = this[i];

                            if (c != null)
                            {
                                var rvm = ResourceFactory.GetResourceVm(res, _logger);
                                rvm?.Activate();

                                if (rvm is ConfigVideoResourceVm vvm)
                                {
                                    // A video resource gets the view item's preset before it is
                                    // loaded into the cell.
                                    vvm.LoadPreset(v);
                                }

                                c.LoadModel(rvm);
                                // Only a video resource takes the grid's IsHidden value; any other
                                // resource gets false.
                                if (c.ResourceVm != null) c.ResourceVm.IsHidden = IsHidden && rvm is ConfigVideoResourceVm;

                                if (rvm is not null) rvm.RunningInContainer = true;

                                if (rvm is IConfigResource configResource)
                                {
                                    configResource.ShowCustomHeader = true;
                                }
                            }
                        }
                    }
                }
            });
        }

        private void ProcessResourceVm(ResourceVm rvm, object meta = null)
        { 
            // Resources marked SkipRendering, or with no model, are ignored.
            if (rvm.SkipRendering || rvm.ResourceModel == null) return;

            // A fresh view model is built from the model without a logger; a result that is not
            // IConfigResource is dropped.
            var rv = ResourceFactory.GetResourceVm(rvm.ResourceModel, null) as IConfigResource;

            if (rv==null) return;
            rv.ShowCustomHeader = true;

            // If meta's string form parses as an integer, it names the target cell index; for
            // example, meta "2" targets index 2. Anything else picks the next available cell.
            var container = GetNextAvailableContainer(meta is not null && int.TryParse(meta.ToString(), out int i) ? i : null);
            container.ResourceVm = rv;
        }

        /// <summary>
        /// Returns a next cell suitable for displaying a lookup item. If possible the first field without resource, if not the first one.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        protected ResourceContainerVm GetNextAvailableContainer(int? i = null)
        {
            if (i.HasValue)
            {
                // An explicit index always wins: the cell is fetched or created through the
                // indexer, then emptied.
                var c = this[i.Value];//ongrid contrainer if i is defined
                c.DisposeResource();
                return c;
            }

            // Without an index, the first empty cell is used. If there is none, the first cell is
            // used after its resource is disposed. Only when there are no cells at all is a new
            // one appended, with LayoutCellNum = Count + 1.
            var container = ResourceContainerVmCollection.FirstOrDefault(v => v.ResourceVm is null);

            if (container is null)
            {
                container = ResourceContainerVmCollection.FirstOrDefault();
                container?.DisposeResource();
            }

            if (container is null) //no resource containers at all, create a new one
            {
                container = GetResourceContainerVm();
                container.LayoutCellNum = ResourceContainerVmCollection.Count + 1;
                ResourceContainerVmCollection.Add(container);
            }
            return container;
        }
        #endregion

        #region protected methods

        public bool BlockResourceMove { get; set; }

        protected virtual ResourceContainerVm GetResourceContainerVm()
        {
            // New cells copy the grid's BlockResourceMove value at creation; changing the grid
            // flag later does not reach existing cells.
            var resourceContainerVm = new ResourceContainerVm()
            {
                BlockResourceMove = BlockResourceMove,
                ResourceVm = null,
            };
            resourceContainerVm.CanSwap = CanNotSwapWithAudio;
            // Registering at creation tracks a new cell even before RegisterProp runs.
            RegisterObject(resourceContainerVm);
            return resourceContainerVm;
        }
       
        /// <summary>
        /// A swap is refused when either cell's Tag is the audio resource type.
        /// </summary>
        static bool CanNotSwapWithAudio(ResourceContainerVm container1, ResourceContainerVm container2)
           => container1.Tag != typeof(ConfigAudioResourceVm) && container2.Tag != typeof(ConfigAudioResourceVm);

        #endregion

        #region private methods
        public void ClearResources()
        {
            if (ResourceContainerVmCollection != null && ResourceContainerVmCollection.Any())
            {
                // Empties every cell but keeps the cells; RemoveAllResources, by contrast,
                // disposes the cells and removes them.
                ResourceContainerVmCollection.ToList().ForEach(v => { v.DisposeResource(); });
            }
        }

        void RemoveAllResources()
        {
            if (ResourceContainerVmCollection != null && ResourceContainerVmCollection.Any())
            {
                ResourceContainerVmCollection.ToList().ForEach(v => v?.Dispose());
                ResourceContainerVmCollection.Clear();
            }
        }
        public override void Dispose()
        {
            // Registries are cleared first, then the cells are disposed and removed, and the base
            // class cleans up last.
            base.ClearRegistries();
            RemoveAllResources();
            base.Dispose();
        }
        #endregion

        #region helpers

        /// <summary>
        /// Builds the saved model from the cells in order. Cells with no model are dropped but
        /// still count for Order; for example, three cells with an empty middle one give Order 1
        /// and 3.
        /// </summary>
        public ViewItem[] GetModel() => ResourceContainerVmCollection.Select((v, i) =>
        {
            var res = v.GetModel();
            if (res == null) return null;
            res.Order = i + 1;
            return res;
        }).Where(v => v != null).ToArray();

        #endregion
    }
}
