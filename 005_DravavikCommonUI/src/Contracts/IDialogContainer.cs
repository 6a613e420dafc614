namespace Dravavik.Common.UI.Contracts;

/// <summary>
/// Marks a view that draws the dialogs of its own view models.
/// </summary>
public interface IDialogContainer
{
}
