namespace Dravavik.Common
{
    /// <summary>
    /// The module names as constants, for attribute arguments such as [Module(ModuleName = ...)];
    /// each equals the same-named field of Modules.
    /// </summary>
    public static class ModuleNames
    {
        public const string SearchModule = nameof(SearchModule);
        public const string DashboardModule = nameof(DashboardModule);
    }
}
