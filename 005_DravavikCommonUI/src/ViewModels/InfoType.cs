/*
 * Outcome kind for a message: plain info, success or failure.
 */
namespace Dravavik.Common.UI.ViewModels;

public enum InfoType
{
    Info,
    Success,
    Failed
}
