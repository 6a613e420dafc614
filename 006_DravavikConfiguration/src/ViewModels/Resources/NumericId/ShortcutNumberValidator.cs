using System.Collections.Generic;
using System.Linq;

namespace Dravavik.Configuration.ViewModels.Resources.NumericId
{
    /// <summary>
    /// Shared by all rows of the numeric ID page, so that a numeric ID is checked against every other
    /// row: an empty one (no numeric ID) is valid, any other must be digits and used by no other row.
    /// </summary>
    public class ShortcutNumberValidator(List<ResourceNumericIdVm> resources)
    {
        public bool IsValid(ResourceNumericIdVm resource, string shortcutNumber)
        {
            if (string.IsNullOrEmpty(shortcutNumber))
            {
                return true;
            }

            return shortcutNumber.All(char.IsDigit)
                   && !resources.Any(v => v != resource && v.ShortcutNumber == shortcutNumber);
        }
    }
}
