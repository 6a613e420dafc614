namespace Dravavik.Configuration.Constants
{
    /// <summary>
    /// Locale keys of the view editor's layout catalogue (CatalogueVm, ViewContainerVm).
    /// </summary>
    public static class ResourceKey
    {
        public const string SelectLayout = "SelectLayout";
        public const string ConfigSelectLayout = "ConfigSelectLayout";
    }
}
