/*
 * Treats two wrappers as equal when their selected rules have the same runtime type and the first
 * rule's Validate accepts the second. The hash uses only that type, and is 0 when nothing is
 * selected.
 */
using System.Collections.Generic;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions
{
    public class RuleWrapperVmComparer : IEqualityComparer<RuleWrapperVm>
    {
        public bool Equals(RuleWrapperVm x, RuleWrapperVm y)
        {
            return (x.SelectedRule?.GetType().Equals(y.SelectedRule?.GetType()) ?? false) && x.SelectedRule.Validate(y.SelectedRule);
        }

        public int GetHashCode(RuleWrapperVm ruleWrapperVm)
        {
            return ruleWrapperVm.SelectedRule?.GetType().GetHashCode() ?? 0;
        }
    }
}
