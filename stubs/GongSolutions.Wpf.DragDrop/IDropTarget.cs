// Stand-in for GongSolutions.Wpf.DragDrop's drop-target contract (package not served here), written from the
// project's callers: 006's DropHandler, ProcedureDetailsVm and TourContainerVm implement IDropTarget, and in
// DragOver / Drop read IDropInfo.Data, InsertIndex and InsertPosition and set Effects and DropTargetAdorner
// (DropTargetAdorners.Insert).
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        /// <summary>The dragged item, or the raw IDataObject when the drag did not come from a DragDrop source.</summary>
        object Data { get; }

        /// <summary>Position in the target ItemsControl before which the data would be inserted.</summary>
        int InsertIndex { get; }

        /// <summary>Where on the drop target's own row the mouse is.</summary>
        RelativeInsertPosition InsertPosition { get; }

        /// <summary>What the target allows; None refuses the drop.</summary>
        DragDropEffects Effects { get; set; }

        /// <summary>Kind of drop marker asked for; this stand-in draws none.</summary>
        Type DropTargetAdorner { get; set; }
    }

    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,

        /// <summary>The middle half of the row.</summary>
        TargetItemCenter = 1
    }

    public static class DropTargetAdorners
    {
        /// <summary>Marks an insert position between items.</summary>
        public static Type Insert { get; } = typeof(InsertAdorner);

        private sealed class InsertAdorner
        {
        }
    }

    internal sealed class DropInfo : IDropInfo
    {
        public DropInfo(object data, int insertIndex, RelativeInsertPosition insertPosition)
        {
            Data = data;
            InsertIndex = insertIndex;
            InsertPosition = insertPosition;
        }

        public object Data { get; }

        public int InsertIndex { get; }

        public RelativeInsertPosition InsertPosition { get; }

        public DragDropEffects Effects { get; set; } = DragDropEffects.None;

        public Type DropTargetAdorner { get; set; }
    }
}
