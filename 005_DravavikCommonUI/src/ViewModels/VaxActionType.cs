/*
 * Action choices under the Vax name; View is the default value 0.
 */
namespace Dravavik.Common.UI.ViewModels
{
    public enum VaxActionType { View, PulseUnlock, Resume, Override, Execute }
}
