/*
 * Manages one cell of a view layout and the monitoring resource placed in it, including drops,
 * swaps with other cells, removal and saving. Each assignment through ResourceVm stamps the
 * container's cell number, remove command and DataFabric onto the resource and sets or clears the
 * error state. Change tracking is keyed on the resource id captured by RegisterProp, so LoadModel
 * clears the registries before replacing the resource and registers again afterwards. GetModel
 * turns the current resource back into a ViewItem.
 */
using System;
using System.Threading;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.ViewModels.Resources.AudioChannels;
using Dravavik.Configuration.ViewModels.Resources.Common;
using Dravavik.Configuration.ViewModels.Resources.Maps;
using Dravavik.Configuration.ViewModels.Resources.VideoChannels;
using Dravavik.Configuration.ViewModels.Resources.WebPages;

namespace Dravavik.Configuration.ViewModels.Resources.Views;

public class ResourceContainerVm : ChangeNotifier, IControlUserAction
   {
       public StateHelper _toggleLayout = StateHelper.None;

       public ResourceContainerVm()
       {
           EmptyPlaceholderText = "Drag and drop your camera here";
           RemoveCommand = new DelegateCommand<ResourceVm>(ExecuteRemoveCommand, CanExecuteRemoveVideoControlCommand);
           RegisterProp();
       }


       public event EventHandler<ResourceContainerVm> ResourceSwappedEvent;

       public bool BlockResourceMove
       {
           get => _blockResourceMove;
           set => SetProperty(ref _blockResourceMove, value);
       }

       private CancellationTokenSource _cts;
       private IMonitoringResource _resourceVm;
       private bool _blockResourceMove;
       private DelegateCommand<DraggableResource> _changeResourceCommand;
       private string _emptyPlaceholderText;
       private bool _isMaximized;
       private bool _isSelected;
       private DelegateCommand<ResourceContainerVm> _swapResourceCommand;

       /// <summary>
       /// The owner supplies this to decide whether this container may swap with another; while it
       /// is null, SwapResourceCommand cannot execute.
       /// </summary>
       public Func<ResourceContainerVm, ResourceContainerVm, bool> CanSwap { get; set; }

       public DelegateCommand<DraggableResource> ChangeResourceCommand =>
           _changeResourceCommand ??= new DelegateCommand<DraggableResource>(ExecuteChangeResource, CanExecuteChangeResource);

       public DataFabric DataFabric { get; set; }

       public string EmptyPlaceholderText
       {
           get => _emptyPlaceholderText;
           set => SetProperty(ref _emptyPlaceholderText, value);
       }

       public bool IsMaximized
       {
           get => _isMaximized;
           set => SetProperty(ref _isMaximized, value);
       }

       public bool IsSelected
       {
           get => _isSelected;
           set => SetProperty(ref _isSelected, value);
       }

       public bool IsVmdcResource { get; set; }

       public int LayoutCellNum { get; set; }

       public ICommand RemoveCommand { get; set; }

       /// <summary>
       /// Setting a resource pushes this container's LayoutCellNum, RemoveCommand and DataFabric
       /// into it, so those should be set on the container first; a null value marks the cell as in
       /// error.
       /// </summary>
       public IMonitoringResource ResourceVm
       {
           get => _resourceVm;
           set
           {
               SetProperty(ref _resourceVm, value);
               if (_resourceVm != null)
               {
                   _resourceVm.LayoutCellNum = LayoutCellNum;
                   _resourceVm.RemoveCommand = RemoveCommand;
                   _resourceVm.DataFabric = DataFabric;
                   SetError(false);
               }
               else
               {
                   SetError(true);
               }
           }
       }

       public void LoadModel(ResourceVm resourceVm)
       {
           // Reloading the same non-null instance is skipped, but null always passes, so even an
           // empty cell is cleared and registered again.
           if (ResourceVm != resourceVm || resourceVm == null)
           {
               ClearRegistries();

               ResourceVm = resourceVm;
               RegisterProp();
           }
       }

       private void RegisterProp()
       {
           // Captures the current id as text; the check reports a change whenever the live id
           // differs, so a null snapshot followed by a resource with an id gives true.
           var snap = (_resourceVm as ResourceVm)?.ResourceModel?.Id.ToString();
           RegisterProp(nameof(ResourceVm), () =>
           {
               return !string.Equals(snap, (_resourceVm as ResourceVm)?.ResourceModel?.Id.ToString());
           });

           // A configuration resource's own change notifier is also registered with this
           // container's tracking.
           if (_resourceVm is IConfigResource configResourceVm && configResourceVm.ChangeNotifier != null)
           {
               RegisterObject(configResourceVm.ChangeNotifier);
           }
       }

       

       public DelegateCommand<ResourceContainerVm> SwapResourceCommand =>
           _swapResourceCommand ??= new DelegateCommand<ResourceContainerVm>(ExecuteSwapResource, CanExecuteSwapResource);

       public object Tag { get; set; }

       public StateHelper ToggleLayout
       {
           get => _toggleLayout;
           set => SetProperty(ref _toggleLayout, value);
       }

       /// <summary>
       /// Registries are cleared before the resource is released, so nulling ResourceVm in
       /// DisposeResource happens after tracking has been removed.
       /// </summary>
       public override void Dispose()
       {
           ClearRegistries();
           base.Dispose();
           DisposeResource();
       }

       public void DisposeResource()
       {
           _cts?.Cancel();
           _cts = null;
           ResourceVm?.Dispose();
           ResourceVm = null;
       }

       public void SetMinMaxLayout()
       {
           ToggleLayout = StateHelper.ToggleState(ToggleLayout);
       }

       /// <summary>
       /// Besides checking, this builds a fresh configuration view model from the dragged item's
       /// model, preferring the model of its existing ResourceVm, turns on its custom header and
       /// stores it back on the parameter, where ExecuteChangeResource picks it up.
       /// </summary>
       private bool CanExecuteChangeResource(DraggableResource parameter)
       {
           if (ResourceFactory.GetResourceVm((parameter.MonitoringResource as ResourceVm)?.ResourceModel ?? parameter.ResourceModel) is not
               IConfigResource config)
           {
               return false;
           }

           config.ShowCustomHeader = true;
           parameter.MonitoringResource = config;
           // A drop is accepted only when moves are not blocked, the built resource is one of the
           // six listed configuration types, and the cell's audio restriction allows it.
           return !BlockResourceMove
                  && parameter.MonitoringResource is
                      ConfigBrowserResourceVm or
                      ConfigVideoResourceVm or
                      ConfigAudioResourceVm or
                      ConfigMapResourceVm or
                      ConfigLPRResourceVm or
                      ConfigVAXDoorResourceVm
                  && ValidateAudio(parameter.MonitoringResource);
       }

       private bool CanExecuteRemoveVideoControlCommand(ResourceVm arg)
       {
           return !BlockResourceMove;
       }

       private bool CanExecuteSwapResource(ResourceContainerVm parameter)
       {
           return !BlockResourceMove && CanSwap != null && CanSwap.Invoke(this, parameter);
       }

       /// <summary>
       /// Uses the resource stored on the parameter; if it is not a ResourceVm, the old resource is
       /// still disposed and the cell becomes empty and in error.
       /// </summary>
       private void ExecuteChangeResource(DraggableResource parameter)
       {
           var newResourceVm = parameter.MonitoringResource as ResourceVm;
           ResourceVm?.Dispose();

           ResourceVm = newResourceVm;
       }

       private void ExecuteRemoveCommand(ResourceVm arg)
       {
           if (BlockResourceMove)
           {
               return;
           }

           DisposeResource();
       }

       /// <summary>
       /// Both assignments go through the setter, so each moved resource takes the cell number,
       /// remove command and DataFabric of the container it lands in.
       /// </summary>
       private void ExecuteSwapResource(ResourceContainerVm parameter)
       {
           (ResourceVm, parameter.ResourceVm) = (parameter.ResourceVm, ResourceVm);
       }

       /// <summary>
       /// A cell whose Tag is the ConfigAudioResourceVm type accepts only audio resources; any
       /// other resource is flagged to skip rendering and rejected, while other Tag values accept
       /// everything.
       /// </summary>
       private bool ValidateAudio(IMonitoringResource newResourceVm)
       {
           if (Tag == typeof(ConfigAudioResourceVm) && newResourceVm is not ConfigAudioResourceVm)
           {
               ((ResourceVm)newResourceVm).SkipRendering = true;
               return false;
           }

           return true;
       }
       /// <summary>
       /// Returns null for an empty cell; otherwise the resource id, plus the preset settings for
       /// video resources only.
       /// </summary>
       public ViewItem GetModel()
       {
           if (ResourceVm is null)
               return null;

           object otherSettings = null;

           if (_resourceVm is ConfigVideoResourceVm configVideo)
           {
               otherSettings = configVideo.PresetNotifier?.GetModel();
           }

           return new ViewItem
           {
               ResourceId = ((ResourceVm)ResourceVm).ResourceModel.Id,
               Settings = otherSettings
           };
       }
   }
