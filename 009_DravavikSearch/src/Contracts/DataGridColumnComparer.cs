/*
 * Base for the comparers DataGridBehavior installs as CustomSort; subclasses pick the columns they
 * claim and compare using _direction.
 */
using System.Collections;

namespace Dravavik.Search.Contracts
{
    public abstract class DataGridColumnComparer : IComparer
    {
        /// <summary>
        /// Set by DataGridBehavior before each sort, with true meaning ascending; it starts as
        /// false.
        /// </summary>
        protected bool _direction;

        public abstract int Compare(object x, object y);

        public abstract bool CanApplyCustomLogic(string columnName);

        public void SetDirection(bool direction)
        {
            _direction = direction;
        }
    }
}
