/*
 * Commits pending input, returning a bool, and reports problems through InputValidationError.
 */
namespace Dravavik.Common.UI.Controls.DateTimePicker;

public interface IValidateInput
{
    event InputValidationErrorEventHandler InputValidationError;

    bool CommitInput();
}
