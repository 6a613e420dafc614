namespace Dravavik.Common.UI.ViewModels
{
    /// <summary>
    /// Тип действия отображения
    /// </summary>
    public enum DisplayActionType
    {
        DisplayView,
        DisplayPreset
    }
}
