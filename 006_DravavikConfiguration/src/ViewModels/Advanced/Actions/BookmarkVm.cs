/*
 * Keeps the state of a bookmark editor: title, details and a checkable list of audit users, with
 * an extra first entry that ticks or clears everyone at once. Rvm_PropertyChanged is subscribed to
 * every entry, so any tick keeps that first entry and the summary text in step. LoadQueryModel
 * fills the fields and ticks from a BookmarkData, GetState builds a new BookmarkData back from
 * them, and Clone and Restore snapshot and reapply the summary text. FilterText swaps the view for
 * a filtered list and leaves the underlying list as it is.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions;

public class BookmarkVm : LocaleVm
{
    public List<SelectableVm<AuditUser>> AuditUserCollection { get; set; }

    public BookmarkVm()
    {
        SubscribeLocaleChange();
    }

    #region ------------Properties------------

    /// <summary>
    /// Set while the handler changes other entries, so the IsSelected events those changes raise
    /// return at once instead of re-entering the handler.
    /// </summary>
    private bool _ignorePropChange;
    private BookmarkData _bookmarkData;

    /// <summary>
    /// Extra entry placed first in the list with ResourceKeys.Name as its user name. Ticking it
    /// ticks every user, and the handler keeps it ticked only while every real user is ticked.
    /// </summary>
    private SelectableVm<AuditUser> _dummyResource;
    private string _title;

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    private string _details;

    public string Details
    {
        get => _details;
        set => SetProperty(ref _details, value);
    }

    private bool _isResourceSelected;

    public bool IsResourceSelected
    {
        get => _isResourceSelected;
        set => SetProperty(ref _isResourceSelected, value);
    }

    private string _selectedText;

    public string SelectedText
    {
        // While no text has been set, the localized select-a-user prompt is shown. The setter
        // treats that prompt like null, so IsResourceSelected is true only for a real user name or
        // count.
        get => _selectedText ?? _localeService.GetLocaleString(ResourceKeys.SelectAnUser);
        set
        {
            SetProperty(ref _selectedText, value);
            IsResourceSelected = _selectedText != null && _selectedText != _localeService.GetLocaleString(ResourceKeys.SelectAnUser);
        }
    }

    private string _filterText;

    public string FilterText
    {
        get => _filterText;
        set
        {
            SetProperty(ref _filterText, value);
            // Matching trims the text and ignores case, and the first entry is always kept. For
            // example, "an" matches "Anna" and "Dan". Empty or whitespace text shows the whole
            // list again.
            var filterCol = string.IsNullOrWhiteSpace(FilterText)
                ? AuditUserCollection
                : AuditUserCollection.Where(v => v == _dummyResource || v.Item.UserName.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();

            AuditUserCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(filterCol);
        }
    }

    private ICollectionView _auditUserCollectionView;

    public ICollectionView AuditUserCollectionView
    {
        get => _auditUserCollectionView;
        set => SetProperty(ref _auditUserCollectionView, value);
    }

    private DelegateCommand _clearCommand;

    public DelegateCommand ClearFilterTextCommand
    {
        get
        {
            return _clearCommand ?? (_clearCommand = new DelegateCommand(() =>
            {
                FilterText = string.Empty;
            }));
        }
    }

    #endregion

    public BookmarkVm(List<SelectableVm<AuditUser>> resources, ILocaleService localeService)
    {
        _localeService = localeService;
        _dummyResource = new SelectableVm<AuditUser>(new AuditUser { UserName = ResourceKeys.Name });
        _dummyResource.PropertyChanged += Rvm_PropertyChanged;
        var resourcesVms = new List<SelectableVm<AuditUser>> { _dummyResource };
        resources.ForEach(v => v.PropertyChanged += Rvm_PropertyChanged);
        resourcesVms.AddRange(resources);
        AuditUserCollection = resourcesVms;
        // The list is built with the first entry at index 0, followed by the given view models in
        // their given order, and each of them is subscribed to the handler.
        AuditUserCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(resourcesVms);
    }

    public void LoadQueryModel(BookmarkData bookmarkData)
    {
        _bookmarkData = bookmarkData;
        Title = bookmarkData?.Title;
        Details = bookmarkData?.Description;
        // Ticks are reapplied only when OwnerId has entries. A null or empty OwnerId leaves the
        // current ticks as they are. Each assignment goes through the handler, which updates the
        // first entry and SelectedText.
        if (bookmarkData?.OwnerId is { Length: > 0 })
            AuditUserCollection.ForEach(v => v.IsSelected = bookmarkData.OwnerId.Contains(v.Item.UserId));
    }

    private void Rvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_ignorePropChange)
            return;

        var rvm = sender as SelectableVm<AuditUser>;
        if (e.PropertyName == nameof(SelectableVm<AuditUser>.IsSelected))
        {
            _ignorePropChange = true;
            if (rvm == _dummyResource)
                AuditUserCollection.ForEach(v => v.IsSelected = rvm.IsSelected);
            else
                _dummyResource.IsSelected = !AuditUserCollection.Any(v => v != _dummyResource && !v.IsSelected);

            var selected = AuditUserCollection.Where(v => v != _dummyResource && v.IsSelected).ToList();
            // With 0 users ticked, the summary is the prompt. With 1 user ticked, it is that
            // user's name. With 3 users ticked, it is "3 " followed by the localized "selected"
            // word.
            SelectedText = selected.Count == 0 ? _localeService.GetLocaleString(ResourceKeys.SelectAnUser) : selected.Count == 1 ? selected[0].Item.UserName : $"{selected.Count} {_localeService.GetLocaleString(ResourceKeys.Selected)}";
            _ignorePropChange = false;
        }
    }

    public BookmarkData GetState()
    {
        var qModel = new BookmarkData()
        {
            Title = Title,
            Description = Details
        };

        // The first entry is left out, so only real users' UserIds are written. A null list gives
        // an empty array.
        qModel.OwnerId = AuditUserCollection?.Where(v => v != _dummyResource && v.IsSelected).Select(v => v.Item.UserId).ToArray() ?? [];

        return qModel;
    }

    internal void Restore(BookmarkVm bookmark)
    {
        // Only the summary text is copied from the other instance. The ticks are then rebuilt from
        // the BookmarkData last passed to LoadQueryModel.
        _selectedText = bookmark?.SelectedText;
        RaisePropertyChanged(nameof(SelectedText));

        if (_bookmarkData?.OwnerId is { Length: > 0 })
            AuditUserCollection.ForEach(v => v.IsSelected = _bookmarkData.OwnerId.Contains(v.Item.UserId));
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the clone shares the same list and entry objects. Only scalar
    /// fields such as the title and the summary text are snapshotted independently.
    /// </summary>
    public BookmarkVm Clone() => (BookmarkVm)MemberwiseClone();
}
