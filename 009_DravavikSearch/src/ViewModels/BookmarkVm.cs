/*
 * Holds the editable state of a bookmark: a title, details and a multi-select list of audit users
 * whose selection becomes the bookmark's owner ids. The user list always starts with an extra
 * entry that acts as a group toggle, and one change handler keeps that entry, the other entries
 * and the summary text in step. Typing in FilterText rebuilds the view shown to the UI, while
 * AuditUserCollection keeps every entry. LoadQueryModel pushes saved data in, GetState reads it
 * back out, and Clone with Restore lets a caller snapshot the selection text and later put it
 * back.
 */
using Prism.Commands;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Data;
using System.ComponentModel;
using Dravavik.Search.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Search;

namespace Dravavik.Search.ViewModels
{
    public class BookmarkVm : LocaleVm
    {
        /// <summary>
        /// Set while the change handler is updating other entries, so the IsSelected changes it
        /// causes are ignored instead of re-entering the handler.
        /// </summary>
        private bool _ignorePropChange = false;

        private BookmarkData _bookmarkData = null;

        public List<SelectableVm<AuditUser>> AuditUserCollection { get; set; }

        private SelectableVm<AuditUser> _dummyResource;

        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private string _details;
        public string Details
        {
            get { return _details; }
            set { SetProperty(ref _details, value); }
        }

        private bool _isResourceSelected = false;
        public bool IsResourceSelected
        {
            get { return _isResourceSelected; }
            set { SetProperty(ref _isResourceSelected, value); }
        }

        /// <summary>
        /// Null means nothing has been chosen yet, and the getter then shows the localized prompt
        /// in its place.
        /// </summary>
        private string _selectedText = null;
        public string SelectedText
        {
            get => _selectedText ?? _localeService.GetLocaleString(ResourceKeys.SelectAnUser);
            set
            {
                SetProperty(ref _selectedText, value);
                // The prompt text itself counts as no selection, so setting SelectedText back to
                // the prompt clears IsResourceSelected.
                IsResourceSelected = _selectedText != null && _selectedText != _localeService.GetLocaleString(ResourceKeys.SelectAnUser);
            }
        }

        private string _filterText = null;
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                SetProperty(ref _filterText, value);
                // Whitespace-only filter text shows the full list; otherwise the text is trimmed
                // and matched case-insensitively anywhere in UserName, so " ann " matches
                // "Joanna". The extra first entry is kept whatever the filter.
                var filterCollection = string.IsNullOrWhiteSpace(FilterText)
                    ? AuditUserCollection
                    : AuditUserCollection.Where(v => v == _dummyResource || v.Item.UserName.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                // A new default view is taken for each filtered list, so the bound view is
                // replaced rather than refiltered.
                AuditUserCollectionView = CollectionViewSource.GetDefaultView(filterCollection);
            }
        }

        private ICollectionView _auditUserCollectionView;
        public ICollectionView AuditUserCollectionView
        {
            get { return _auditUserCollectionView; }
            set { SetProperty(ref _auditUserCollectionView, value); }
        }

        private DelegateCommand _clearCommand;
        public DelegateCommand ClearFilterTextCommand => _clearCommand ?? (_clearCommand = new DelegateCommand(() => FilterText = string.Empty));

        /// <summary>
        /// Leaves AuditUserCollection null; GetState copes with that, while the filter and load
        /// methods expect the list from the other constructor.
        /// </summary>
        public BookmarkVm()
        {
            SubscribeLocaleChange();
        }

        public BookmarkVm(List<SelectableVm<AuditUser>> resources, ILocaleService localeService)
        {
            _localeService = localeService;

            // Extra entry placed first in the list; it is not a real user and is left out of every
            // selection count and of GetState.
            _dummyResource = new SelectableVm<AuditUser>(new AuditUser { UserName = ResourceKeys.Name});
            _dummyResource.PropertyChanged += Rvm_PropertyChanged;

            var list = new List<SelectableVm<AuditUser>> { _dummyResource };
            resources.ForEach(v => v.PropertyChanged += Rvm_PropertyChanged);
            list.AddRange(resources);

            AuditUserCollection = list;
            AuditUserCollectionView = CollectionViewSource.GetDefaultView(list);
        }

        public void LoadQueryModel(BookmarkData bookmarkData)
        {
            _bookmarkData = bookmarkData;
            Title = bookmarkData?.Title;
            Details = bookmarkData?.Description;
            // With no owner ids, the current selection is left unchanged; only Title and Details
            // are overwritten, cleared to null when bookmarkData is null.
            if (bookmarkData?.OwnerId != null && bookmarkData.OwnerId.Length > 0)
            {
                AuditUserCollection.ForEach(v => v.IsSelected = bookmarkData.OwnerId.Contains(v.Item.UserId));
            }
        }


        private void Rvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_ignorePropChange || e.PropertyName != "IsSelected")
                return;

            var rvm = sender as SelectableVm<AuditUser>;
            _ignorePropChange = true;
            // Toggling the extra entry sets every entry to its state; toggling a user marks the
            // extra entry selected only when every real user is selected.
            if (rvm == _dummyResource)
            {
                AuditUserCollection.ForEach(v => v.IsSelected = rvm.IsSelected);
            }
            else
            {
                _dummyResource.IsSelected = !AuditUserCollection.Any(v => v != _dummyResource && !v.IsSelected);
            }

            var selectedList = AuditUserCollection.Where(v => v != _dummyResource && v.IsSelected).ToList();
            // Summary text: none selected gives the prompt, one gives its UserName, and three
            // selected gives "3 " followed by the localized selected word.
            SelectedText = selectedList.Count == 0 ? _localeService.GetLocaleString(ResourceKeys.SelectAnUser)
                : selectedList.Count == 1 ? selectedList[0].Item.UserName
                : $"{selectedList.Count} {_localeService.GetLocaleString(ResourceKeys.Selected)}";
            _ignorePropChange = false;
        }

        public BookmarkData GetState()
        {
            var query = new BookmarkData
            {
                Title = Title,
                Description = Details,
                OwnerId = AuditUserCollection?.Where(v => v != _dummyResource && v.IsSelected).Select(v => v.Item.UserId).ToArray() ?? [],
            };
            return query;
        }

        internal void Restore(BookmarkVm bookmark)
        {
            // Writes the field directly, skipping the setter, so IsResourceSelected keeps its
            // current value.
            _selectedText = bookmark?.SelectedText;
            RaisePropertyChanged("SelectedText");

            // Reapplies the owner selection from the data last given to LoadQueryModel on this
            // instance.
            if (_bookmarkData?.OwnerId != null && _bookmarkData.OwnerId.Length > 0)
            {
                AuditUserCollection.ForEach(v => v.IsSelected = _bookmarkData.OwnerId.Contains(v.Item.UserId));
            }
        }

        /// <summary>
        /// Shallow copy: the clone shares the same user list and entry objects, so only plain
        /// values such as the texts stay independent.
        /// </summary>
        public BookmarkVm Clone() => (BookmarkVm)MemberwiseClone();
    }
}
