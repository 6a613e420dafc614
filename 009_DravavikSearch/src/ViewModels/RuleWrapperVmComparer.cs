using System.Collections.Generic;

namespace Dravavik.Search.ViewModels
{
	public class RuleWrapperVmComparer : IEqualityComparer<RuleWrapperVm>
	{
		public bool Equals(RuleWrapperVm x, RuleWrapperVm y)
		{
			// Two wrappers are equal only if both selections are of the same type and the first
			// validates the second; with no selection on the first they are never equal.
			return x.SelectedRule?.GetType().Equals(y.SelectedRule?.GetType()) == true && x.SelectedRule.Validate(y.SelectedRule);
		}

		public int GetHashCode(RuleWrapperVm ruleWrapperVm)
		{
			// Hashes the selection's type, which equal wrappers share, so they land in one bucket.
			return ruleWrapperVm.SelectedRule?.GetType().GetHashCode() ?? 0;
		}
	}
}
