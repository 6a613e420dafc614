using System;

namespace Dravavik.Common.UI.Controls.DateTimePicker;

/// <summary>
/// Raised by an IValidateInput control whose typed text could not be committed.
/// </summary>
public class InputValidationErrorEventArgs : EventArgs
{
    public InputValidationErrorEventArgs(Exception exception)
    {
        Exception = exception;
    }

    public Exception Exception { get; }
}
