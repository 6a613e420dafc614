/*
 * Wraps two caller-supplied delegates as a GongSolutions IDropTarget, so a view model can define
 * drag-over and drop handling as lambdas; each interface call is forwarded unchanged.
 */
using System;
using GongSolutions.Wpf.DragDrop;

namespace Dravavik.Configuration.ViewModels.Advanced.Rules
{
    public class DropHandler : IDropTarget
    {
        private readonly Action<IDropInfo> _dragOverAction;
        private readonly Action<IDropInfo> _dropAction;

        /// <summary>
        /// The first delegate runs on every DragOver and the second on Drop, each receiving the
        /// library's IDropInfo as is.
        /// </summary>
        public DropHandler(Action<IDropInfo> dragOverAction, Action<IDropInfo> dropAction)
        {
            _dragOverAction = dragOverAction;
            _dropAction = dropAction;
        }

        public void DragOver(IDropInfo dropInfo)
        {
            _dragOverAction.Invoke(dropInfo);
        }

        public void Drop(IDropInfo dropInfo)
        {
            _dropAction.Invoke(dropInfo);
        }
    }
}
