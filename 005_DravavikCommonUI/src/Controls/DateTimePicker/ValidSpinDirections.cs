/*
 * Flags for allowed spin directions; Increase | Decrease (1 | 2 = 3) allows both, and None (0)
 * allows neither.
 */
using System;

namespace Dravavik.Common.UI.Controls.DateTimePicker
{
    [Flags]
    public enum ValidSpinDirections
    {
        None = 0,
        Increase = 1,
        Decrease = 2
    }
}
