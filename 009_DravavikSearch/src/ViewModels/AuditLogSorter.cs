/*
 * Holds a tree node type and a grid comparer for audit log rows. Tree wraps one AuditLogContent
 * with a list of child nodes. AuditLogComparer takes over sorting only for the "ActionDateTime"
 * column, where it orders rows by time and then by Hierarchy, with the inherited _direction flag
 * flipping the sign.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.Models.Search;
using Dravavik.Search.Contracts;

namespace Dravavik.Search.ViewModels
{
    internal class Tree
    {
        public List<Tree> Children;

        public Tree(AuditLogContent m)
        {
            Self = m;
            Children = new List<Tree>();
        }

        public AuditLogContent Self { get; set; }
    }

    public class AuditLogComparer : DataGridColumnComparer
    {
        public override bool CanApplyCustomLogic(string columnName)
        {
            return columnName == "ActionDateTime";
        }

        public override int Compare(object x, object y)
        {
            AuditLogContent xItem = x as AuditLogContent;
            AuditLogContent yItem = y as AuditLogContent;
            if (xItem.ActionDateTime != yItem.ActionDateTime)
                return (_direction ? 1 : -1) * xItem.ActionDateTime.CompareTo(yItem.ActionDateTime);
            // Rows with equal times fall back to Hierarchy, so grouped entries keep a stable
            // order, and the same direction sign is applied to both keys.
            return (_direction ? 1 : -1) * xItem.Hierarchy.CompareTo(yItem.Hierarchy);
        }
    }
}
