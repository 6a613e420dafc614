/*
 * Prism module that plugs search into the shell. Prism calls RegisterTypes first, which adds
 * container registrations. The tab views are keyed by search-type names. The search view models
 * sit under the shared SearchVm base, keyed by class name. Singletons cover the view manager, the
 * event and alarm services and an audit logger. OnInitialized then maps views to view models,
 * places the module view and the four tab views into their regions, and merges a resource
 * dictionary from this assembly.
 */
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Navigation.Regions;
using Dravavik.Common.Contracts;
using Dravavik.Common;
using Dravavik.Monitoring.Services;
using Dravavik.Search.Services;
using Dravavik.Search.ViewModels;
using Dravavik.Search.Views;

namespace Dravavik.Search; 

[Module(ModuleName = ModuleNames.SearchModule)]
public class SearchModule : IModule {
   private readonly IMergeDictionaryRegistry _merger;

   public SearchModule(IMergeDictionaryRegistry merger) {
      _merger = merger;

   }

   public void RegisterTypes(IContainerRegistry containerRegistry) {
      // Keyed by the module name so the main-view region registration in OnInitialized can ask for
      // this view by that string.
      containerRegistry.Register<ModuleView>(ModuleNames.SearchModule);
      containerRegistry.Register<ThumbnailSearch>(SearchTypes.Thumbnail);
      containerRegistry.Register<MuseumSearch>(SearchTypes.Museum);
      containerRegistry.Register<EventAlarmSearch>(SearchTypes.EventAlarm);
      containerRegistry.Register<AuditLogs>(SearchTypes.AuditLog);

      containerRegistry.Register<SearchControlVm>();
      containerRegistry.Register<TabVm>();
      // Registering several implementations under the one SearchVm base with distinct names lets
      // them coexist. Resolving one means asking for SearchVm with the class name as key.
      containerRegistry.Register<SearchVm, ThumbnailSearchVm>(nameof(ThumbnailSearchVm));
      containerRegistry.Register<SearchVm, MuseumSearchVm>(nameof(MuseumSearchVm));
      containerRegistry.Register<SearchVm, EventAlarmVm>(nameof(EventAlarmVm));
      containerRegistry.Register<SearchVm, AuditLogsVm>(nameof(AuditLogsVm));

      // Named singleton: resolving IViewManager with this key returns one shared
      // SearchViewManager.
      containerRegistry.RegisterSingleton<IViewManager, SearchViewManager>(nameof(SearchViewManager));
      containerRegistry.RegisterSingleton<EventAlarmModelService, EventAlarmModelService>();
      containerRegistry.RegisterSingleton<IEventAlarmExportService, EventAlarmExportService>();

      containerRegistry.RegisterSingleton<IAuditLogger, SearchAuditLogger>(LoggerCategory.SearchLogger);
   }

   public void OnInitialized(IContainerProvider containerProvider) {
      // Runs before the region registrations, so the view-to-view-model mappings already exist
      // when regions create the views.
      RegisterViewModels();
      var regionManager = containerProvider.Resolve<IRegionManager>();

      // ModuleView goes into the search view region by type. The four tab views share the tab
      // region and are requested by the names they were registered under.
      regionManager.RegisterViewWithRegion(RegionNames.MainView, ModuleNames.SearchModule)
                   .RegisterViewWithRegion<ModuleView>(RegionNames.SearchView)
                   .RegisterViewWithRegion(RegionNames.SearchTabView, SearchTypes.Thumbnail)
                   .RegisterViewWithRegion(RegionNames.SearchTabView, SearchTypes.Museum)
                   .RegisterViewWithRegion(RegionNames.SearchTabView, SearchTypes.EventAlarm)
                   .RegisterViewWithRegion(RegionNames.SearchTabView, SearchTypes.AuditLog);
      // The pack URI is built from the executing assembly's name, so it resolves to the resource
      // file inside this module's own assembly.
      _merger.AddDictionaryResource(new Uri($"pack://application:,,,/{System.Reflection.Assembly.GetExecutingAssembly().GetName().Name};component/Resources/SearchTabContentResources.xaml"));
   }

   private void RegisterViewModels() {
      ViewModelLocationProvider.Register<ModuleView, ModuleVm>();
      ViewModelLocationProvider.Register<ThumbnailSearch, ThumbnailSearchVm>();
      ViewModelLocationProvider.Register<MuseumSearch, MuseumSearchVm>();
      ViewModelLocationProvider.Register<EventAlarmSearch, EventAlarmVm>();
      ViewModelLocationProvider.Register<AuditLogs, AuditLogsVm>();
   }
}
