/*
 * View model for one configurable event and the resources it can apply to. The constructor fixes
 * which UI controls apply from the event type. Selecting the event through MarkSelection builds
 * one applied entry that covers every resource, while LoadModel restores state from saved entries.
 * It either adopts a saved all-resources entry or hands the saved entries down to each resource
 * item in ResCol. ResetState empties ResCol, so ResCol must be filled again before the next
 * selection.
 */
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Configuration.ViewModels.Resources;

namespace Dravavik.Configuration.ViewModels.Common
{
    public class ConfigEventVm : CommonEventGroupVm<EventVm>, IConfigEventItem
    {
        #region Public Fields

        /// <summary>
        /// Resource items under this event; the first one supplies the event and source type for
        /// the all-resources entry, and LoadModel passes saved entries down to them.
        /// </summary>
        public List<ResourceItem> ResCol;

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// The single applied entry covering all resources, created by MarkSelection, adopted in
        /// LoadModel or replaced in UpdateAppliedEventState; deselecting or resetting does not
        /// clear it.
        /// </summary>
        private AppliedEventVm _appliedEventVm;

        private bool _isSelectAllDisable;

        private bool _isActiveAllVisible;

        #endregion Private Fields

        #region Public Constructors

        public ConfigEventVm(EventModel? model) : base(model)
        {
            // Only notification and avalanche-suppression events show the "active for all" toggle.
            switch (EventType)
            {
                case EventType.Notification:
                case EventType.AvalancheSuppression:
                    IsActiveAllVisible = true;
                    break;
                default:
                    IsActiveAllVisible = false;
                    break;
            }

            // Recording groups disable select-all.
            IsSelectAllDisable = EventType == EventType.RecordingGroup;
        }

        #endregion Public Constructors

        #region Public Properties

        public bool IsSelectAllDisable
        {
            get => _isSelectAllDisable;
            set => SetProperty(ref _isSelectAllDisable, value);
        }

        public bool IsActiveAllVisible
        {
            get => _isActiveAllVisible;
            set => SetProperty(ref _isActiveAllVisible, value);
        }

        private bool _isActiveAll;

        /// <summary>
        /// The state of the "active for all" toggle that IsActiveAllVisible shows.
        /// </summary>
        public bool IsActiveAll
        {
            get => _isActiveAll;
            set => SetProperty(ref _isActiveAll, value);
        }

        #endregion Public Properties

        #region Public Methods

        public AppliedEventVm? GetModel()
        {
            return _appliedEventVm;
        }

        /// <summary>
        /// Expects ResCol to hold at least one item when selecting without an entry, otherwise the
        /// forced dereference throws. Example: with the toggle hidden the entry is active; with it
        /// shown it follows IsActiveAll.
        /// </summary>
        public void MarkSelection(bool val = false)
        {
            IsSelected = val;
            // The entry is built once, so re-selecting keeps the earlier entry and its IsActive
            // value.
            if (IsSelected && _appliedEventVm == null)
            {
                var parentSourceVm = new ResourceItem
                {
                    EventType = ResCol.FirstOrDefault()!.EventType,
                    SourceType = ResCol.FirstOrDefault()!.SourceType,
                    IsActive = IsActiveAllVisible == false || IsActiveAll
                };

                _appliedEventVm = new AppliedEventVm
                {
                    ParentVm = parentSourceVm,
                    DisplayText = GetResourceLevel() ?? ""
                };
            }
        }

        public override EventModel? GetItem()
        {
            return Item;
        }

        #endregion Public Methods

        #region Internal Methods

        internal void LoadModel(List<AppliedEventVm>? model)
        {
            // Only saved entries of this event's type count; a null list or no match leaves the
            // state unchanged.
            var models = model?.Where(x => x.ParentVm.EventType == EventType).ToList();
            if (models?.Any() == true)
            {
                // A null or all-zero GUID ResourceId marks an entry that applies to all resources
                // rather than one.
                var item = models?.FirstOrDefault(v => v.ParentVm.ResourceId is null || v.ParentVm.ResourceId == Guid.Empty.ToString());
                if (item != null)
                {
                    IsSelected = true;
                    IsActiveAll = item.ParentVm.IsActive;
                    _appliedEventVm = item;
                    // Links the adopted entry's parent back to this view model.
                    _appliedEventVm.ParentVm.ParentVm = this;
                }
                else
                {
                    IsSelected = false;
                    IsActiveAll = false;
                    // Without an all-resources entry, each resource item picks its own matches
                    // from the filtered list.
                    ResCol?.ForEach(x => x.LoadModel(models));
                }
            }
        }

        /// <summary>
        /// Text of the entry that applies this event to every resource, in the form of the event
        /// service's condition names ("Any ...- event").
        /// </summary>
        private string GetResourceLevel() => Item == null ? null : $"Any {Item.RelatedResources?.Trim()}- {EventDisplayText}";

        /// <summary>
        /// Matches by the ID of the underlying event model; a null item never matches.
        /// </summary>
        public override bool Contains(IEventItem item) => item is not null && item.Item.ID == Item.ID;

        internal void UpdateAppliedEventState(AppliedEventVm model)
        {
            // Unselected events ignore the model, keeping the current entry.
            if (IsSelected)
            {
                model.DisplayText = GetResourceLevel() ?? "";
                _appliedEventVm = model;
            }
        }

        #endregion Internal Methods

        #region Public Methods
        /// <summary>
        /// Resets each resource, then drops the list, so MarkSelection cannot select until ResCol
        /// is assigned again.
        /// </summary>
        public override void ResetState()
        {
            ResCol?.ForEach(v => v.ResetState());
            ResCol?.Clear();
            ResCol = null;
            IsSelected = false;
        }
        #endregion Public Methods
    }
}
