/*
 * Serves as the base view model for one action item. Subclasses override the virtual hooks to load
 * from an Action model, react to property changes, build an ActionModel and respond to selection.
 * The base versions do nothing, return false, or return the type's default value. The constructor
 * turns on error tracking for every item.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems
{
    public class ActionItemBase : ChangeNotifier
    {

        public string Type { get; protected set; }
        public string Text { get; protected set; }

        public ActionItemBase()
        {
            TrackErrors = true;
        }

        public virtual void LoadModel(Configuration.Models.Action action)
        {
        }

        public virtual bool ActionItemPropChanged(PropertyChangedEventArgs e)
        {
            return false;
        }

        public virtual ActionModel GetModel()
        {
            return default;
        }

        public virtual void Reset()
        {
            ResetChangeStatus();
            SetDirty(false);
            SetError(false, false);
        }

        public virtual void InitModel()
        {
        }

        public virtual void OnItemSelected()
        {
        }

        /// <summary>
        /// Unlike Reset, this clears the registries and the dirty flag but leaves the change status
        /// and the error state as they are.
        /// </summary>
        public virtual void ResetChange()
        {
            ClearRegistries();
            SetDirty(value: false);
        }
        public virtual string SelectedData => string.Empty;
    }
}
