using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Search.ViewModels;
using Dravavik.Tests.Bootstrapper;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using System.Globalization;
using System.Reactive.Subjects;
using Unity;
using Xunit;

namespace Dravavik.Tests.Search;

/// <summary>
/// A search tab the user picks is navigated to (so its view model loads), and the sources that
/// Search plays get a video or audio tile.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class SearchTabsAndPlayersTests
{
    public SearchTabsAndPlayersTests()
    {
        var container = new UnityContainerExtension();
        container.Instance.RegisterInstance<IEventAggregator>(new EventAggregator());
        container.Instance.RegisterInstance<ILoggerFactory>(new LoggerFactory());
        container.Instance.RegisterInstance(LoggerCategory.SearchLogger, Fake<IAuditLogger>.Create().Service);
        container.Instance.RegisterInstance(Fake<IPlayerService>.Create().Service);
        container.Instance.RegisterInstance(Fake<IAppSettingsProvider>.With(new() { ["get_AppSettings"] = _ => new AppSettings() }));
        ContainerLocator.SetContainerExtension(container);
    }

    [Fact]
    public void PickingATabNavigatesTheTabRegionOnceToItsSearchType()
    {
        var eventAlarm = new EventsFrameworkVm { SearchType = SearchTypes.EventAlarm };
        var auditLog = new EventsFrameworkVm { SearchType = SearchTypes.AuditLog };
        var navigations = new List<(string View, string Region)>();
        TabVm tabs = null!;
        var navigation = Fake<INavigationService>.With(new()
        {
            ["Navigate"] = a =>
            {
                navigations.Add(((string)a[0], (string)a[2]));
                // As the tab region's adapter does: the navigated view's tab becomes the selected one.
                tabs.SelectedSearchVm = (string)a[0] == SearchTypes.AuditLog ? auditLog : eventAlarm;
                return null;
            }
        });
        tabs = new TabVm([], navigation, new EventAggregator());

        tabs.SelectedSearchVm = eventAlarm;
        Assert.Equal([(SearchTypes.EventAlarm, RegionNames.SearchTabView)], navigations);

        // A navigation from elsewhere (the Dashboard's, to the audit log) selects the tab without
        // navigating a second time.
        var parameters = new Prism.Navigation.NavigationParameters { { "searchType", SearchTypes.AuditLog } };
        tabs.LoadView(new Prism.Navigation.Regions.NavigationContext(new Uri(Modules.SearchModule, UriKind.Relative), parameters));
        Assert.Equal([(SearchTypes.EventAlarm, RegionNames.SearchTabView), (SearchTypes.AuditLog, RegionNames.SearchTabView)], navigations);
        Assert.Same(auditLog, tabs.SelectedSearchVm);
    }

    [Theory]
    // the result player: recorder cameras and recorder audio of an event
    [InlineData(ResourceType.CameraRecorder, typeof(VideoResourceVm))]
    [InlineData(ResourceType.AudioRecorder, typeof(AudioResourceVm))]
    // the thumbnail search's camera picker
    [InlineData(ResourceType.Camera, typeof(VideoResourceVm))]
    public void EachPlayedSourceTypeGetsAPlayableTile(ResourceType type, Type tile)
    {
        var model = new ResourceModel { Id = Guid.NewGuid(), Name = "Gate", ResourceType = type };

        var vm = model.GetResourceVm(null, false);

        Assert.IsType(tile, vm);
    }

    [Fact]
    public void ADisposedResultTileStopsFollowingTheCulture()
    {
        // Each search builds its tiles anew; the results view disposes the ones it drops.
        var culture = new Subject<CultureInfo>();
        ((UnityContainerExtension)ContainerLocator.Container).Instance.RegisterInstance(Fake<ILocaleService>.With(new() { ["get_CultureInfoStream"] = _ => culture }));
        var tile = new ThumbnailDetailsModel();
        Assert.True(culture.HasObservers);

        tile.Dispose();

        Assert.False(culture.HasObservers);
    }

    [Fact]
    public void ANewMuseumCanvasStartsFromTheBrushSavedAsDefault()
    {
        var canvas = new MuseumSearchCanvasVm(null);
        canvas.MuseumSearchSettingsVm.SelectedBrushColor = BrushColor.Blue;
        canvas.MuseumSearchSettingsVm.SelectedBrushSize = BrushSize.Large;
        canvas.MakeDefault = true;
        canvas.SaveSettingCommand.Execute();

        // The search view builds a new canvas after a reset or a logout.
        var settings = new MuseumSearchCanvasVm(null).MuseumSearchSettingsVm;
        Assert.Equal((BrushColor.Blue, BrushSize.Large), (settings.SelectedBrushColor, settings.SelectedBrushSize));
    }
}
