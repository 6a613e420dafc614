/*
 * Drives the detail pane for selected web page resources: Load with item view models shows or
 * hides the pane and, for a single item, copies its resource's fields into editable properties.
 * Those values are snapshotted as the baseline for change detection, and a browser preview view
 * model is built. A subscription to the resource service's shortcut stream keeps the shown numeric
 * id current for the single item. GetWebPageModel turns the edited properties back into a
 * WebPageModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Resources.WebPages;

public class WebdetailsVm : ChangeNotifier
{
    private bool _areMultipleSelected;
    private bool _showDetailSection;
    private WebPageItemVm _webPageItemVm;
    private ResourceModel _resourceModel;
    private string _remarks;
    private string _name;
    private string _numericId;
    private string _urlLink;
    private bool _isVisible;
    private bool _enableScript;
    private bool _enableRefreshInterval;

    /// <summary>
    /// Shortcut-stream subscription for the current single item; Activate disposes it before
    /// resubscribing, so at most one is live.
    /// </summary>
    private IDisposable _disposable;
    private readonly IResourceService _resourceService;


    public bool AreMultipleSelected
    {
        get { return _areMultipleSelected; }
        set { SetProperty(ref _areMultipleSelected, value); }
    }

    public bool ShowDetailSection
    {
        get { return _showDetailSection; }
        set { SetProperty(ref _showDetailSection, value); }
    }

    internal WebPageItemVm WebPageItemVm
    {
        get { return _webPageItemVm; }
        set { SetProperty(ref _webPageItemVm, value); }
    }

    public ConfigResourceContainerVm ConfigResourceContainerVm
    {
        get => _configResourceContainerVm;
        set => SetProperty(ref _configResourceContainerVm, value);
    }

    internal List<WebPageItemVm> SelectedItems { get; private set; } = [];

    private ConfigResourceContainerVm _configResourceContainerVm = new ConfigResourceContainerVm(null);

    public WebdetailsVm(IWebPagesService webPagesService,
        IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    public ICommand CancelCommand { get; set; }
    public ICommand SaveCommand { get; set; }

    internal void Load(params WebPageItemVm[] webPageItemVms)
    {
        // An empty array only hides the pane, leaving the previous selection, subscription and
        // baseline as they were.
        if (webPageItemVms != null && !webPageItemVms.Any())
        {
            ShowDetailSection = false;
            return;
        }

        ShowDetailSection = true;
        SelectedItems = webPageItemVms.ToList();
        AreMultipleSelected = webPageItemVms.Length > 1;
        if (AreMultipleSelected)
        {
            WebPageItemVm = null;
            // With several items selected, editing stays enabled only when every selected resource
            // is visible; one hidden item disables it.
            IsEnabled = !webPageItemVms.Any(item => !item.ResourceModel.Visible);

        }
        else
        {
            WebPageItemVm = webPageItemVms[0];
            // Load(ResourceModel) already registers the baseline, and the call below registers it
            // again from the same values.
            Load(WebPageItemVm.ResourceModel);
        }

        RegisterProps();
        // Activate reads WebPageItemVm, so it has to run after the assignment above; a multiple
        // selection leaves it null, which drops the subscription.
        Activate();
    }

    private void Activate()
    {
        if (WebPageItemVm == null || WebPageItemVm.Id == Guid.Empty)
        {
            _disposable?.Dispose();
            return;
        }
        _disposable?.Dispose();
        _disposable = _resourceService.ResourceShortcutStream.Subscribe(v =>
        {
            var res = v.FirstOrDefault(re => re.ResourceId == WebPageItemVm.Id);
            if (res != null)
            {
                // Stream values may arrive off the UI thread, so the update goes through the
                // dispatcher; with no current Application it is skipped.
                Application.Current?.Dispatcher.BeginInvoke(() =>
                {
                    _resourceModel.ShortcutNumber = res.ShortcutNumber;
                    // A null shortcut number shows as "-", which GetWebPageModel cannot parse and
                    // saves as a null shortcut.
                    NumericId = _resourceModel?.ShortcutNumber?.ToString() ?? "-";
                });
            }
        });

    }


    private void LoadWebResource(ResourceModel resourceModel)
    {
        if (resourceModel != null)
        {
            ConfigResourceContainerVm.Reset();
            ConfigResourceContainerVm.ResourceVm = ResourceFactory.GetResourceVm(resourceModel, null, false);
        }
    }

    public void Load(ResourceModel resourceModel)
    {
        _resourceModel = resourceModel;
        if (_resourceModel == null)
        {
            return;
        }

        Name = resourceModel.Name;
        Remarks = resourceModel.Description;
        IsVisible = resourceModel.Visible;
        NumericId = resourceModel.ShortcutNumberString;
        // Minutes are truncated: an interval of 90 seconds gives 1, and one of 30 seconds gives 0,
        // which leaves EnableRefreshInterval off.
        RefreshIntervalMinutes = (int)(resourceModel?.RefreshInterval.TotalMinutes);
        UrlLink = resourceModel.UrlLink;
        EnableRefreshInterval = RefreshIntervalMinutes > 0;
        EnableScript = resourceModel.AllowedContent?.Contains(Dravavik.Common.Models.AllowedContent.Scripts) == true;
        LoadWebResource(_resourceModel);
        RegisterProps();
    }

    private int _refreshIntervalMinutes;
    public string Remarks

    {
        get { return _remarks ?? string.Empty; }

        set { SetProperty(ref _remarks, value); }
    }

    public string Name
    {
        get { return _name ?? string.Empty; }
        set { SetProperty(ref _name, value); }
    }
    public int RefreshIntervalMinutes
    {
        get { return _refreshIntervalMinutes; }
        set { SetProperty(ref _refreshIntervalMinutes, value); }
    }
    public string NumericId
    {
        get { return _numericId ?? string.Empty; }
        set { SetProperty(ref _numericId, value); }
    }
    public string UrlLink
    {
        get => _urlLink ?? string.Empty;
        set
        {
            SetProperty(ref _urlLink, value);
            // A blank or whitespace URL sets the error state; any other value clears it.
            SetError(string.IsNullOrWhiteSpace(value));
        }
    }
    public bool IsVisible
    {
        get { return _isVisible; }
        set { SetProperty(ref _isVisible, value); }
    }
    public bool EnableScript
    {
        get { return _enableScript; }
        set { SetProperty(ref _enableScript, value); }
    }
    public bool EnableRefreshInterval
    {
        get { return _enableRefreshInterval; }
        set
        {
            SetProperty(ref _enableRefreshInterval, value);
            // Also raised for RefreshIntervalMinutes so bindings that depend on both values
            // re-evaluate when the toggle flips.
            RaisePropertyChanged(nameof(RefreshIntervalMinutes));

        }
    }

    /// <summary>
    /// Each local captures the current value and the registered predicate compares it with the live
    /// property, so a property counts as changed only while it differs from its value at the last
    /// registration.
    /// </summary>
    private void RegisterProps()
    {
        var name = Name;

        RegisterProp(nameof(Name), () => Name != name);

        var remarks = Remarks;
        RegisterProp(nameof(Remarks), () => remarks != Remarks);

        var urlLink = UrlLink;
        // Clearing the URL field is not reported as a change; only a different non-empty value is.
        RegisterProp(nameof(UrlLink), () => urlLink != UrlLink && !string.IsNullOrEmpty(UrlLink));

        var isVisible = IsVisible;
        RegisterProp(nameof(IsVisible), () => isVisible != IsVisible);

        var enableScript = EnableScript;
        RegisterProp(nameof(EnableScript), () => enableScript != EnableScript);

        var refreshInterval = RefreshIntervalMinutes;
        RegisterProp(nameof(RefreshIntervalMinutes), () => refreshInterval != RefreshIntervalMinutes);

        var enableRefreshInterval = EnableRefreshInterval;
        RegisterProp(nameof(EnableRefreshInterval), () => enableRefreshInterval != EnableRefreshInterval);
    }

    /// <summary>
    /// Expects a single selection, since it reads WebPageItemVm.Id.
    /// </summary>
    internal WebPageModel GetWebPageModel()
    {

        // An enabled interval of 0 is raised to 1 before saving, and the property keeps the new
        // value.
        if (EnableRefreshInterval && RefreshIntervalMinutes == 0)
        {
            RefreshIntervalMinutes = 1;
        }
        return new WebPageModel
        {
            Id = WebPageItemVm.Id,
            Name = Name,
            Description = Remarks,
            ShortcutNumber = int.TryParse(NumericId, out var num) ? num.ToString() : null,
            RefreshInterval = EnableRefreshInterval
                  ? TimeSpan.FromMinutes(RefreshIntervalMinutes).ToXmlString()
                  : "PT0M",
            Visible = IsVisible,
            UrlLink = Uri.IsWellFormedUriString(UrlLink, UriKind.Absolute) ? UrlLink : "http://" + UrlLink,
            AllowedContent=EnableScript==false?
            ["Forms", "SameOrigin"] : ["Forms", "SameOrigin","Scripts"]
        };
    }

    internal void Reload()
    {
        // Discards edits by reapplying the last loaded model and taking a fresh baseline.
        Load(_resourceModel);
    }

    /// <summary>
    /// Unload keeps the container for reuse after resetting it, whereas Dispose disposes it.
    /// </summary>
    public void Unload()
    {
        SelectedItems.Clear();
        ConfigResourceContainerVm.Reset();
    }

    public override void Dispose()
    {
        SelectedItems.Clear();
        this.ConfigResourceContainerVm.Dispose();
        base.Dispose();

    }
    private ICommand _reloadCommand;
    public ICommand ReloadCommand => _reloadCommand ?? (_reloadCommand = new DelegateCommand(ExecuteReloadCommand));

    private void ExecuteReloadCommand()
    {
        // Only a browser preview can be reloaded; the edited, possibly unsaved URL is pushed in
        // first so the preview shows it.
        if (ConfigResourceContainerVm.ResourceVm is ConfigBrowserResourceVm browserResourceVm)
        {
            browserResourceVm.Url = UrlLink;
            browserResourceVm.ReloadCommand.Execute(null);
        }
    }
}
