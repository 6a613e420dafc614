using System.Reactive.Linq;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Services;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.Common;

/// <summary>
/// The alarm list AlarmService keeps (loaded from the server, and an alarm deleted on the server
/// taken out of it), the details query it sends, and the procedure files it downloads.
/// </summary>
public class AlarmServiceTests
{
    /// <summary>
    /// The faked GetAsync returns a plain list, which Fake wraps in a completed task. The faked
    /// Subscribe gives the Subject only for EventType.Configuration, so a deletion pushed into it
    /// reaches the service on that channel alone.
    /// </summary>
    [Fact]
    public async Task ADeletedAlarmLeavesTheCachedList()
    {
        var kept = Guid.NewGuid();
        var deleted = Guid.NewGuid();
        var configuration = new Subject<SystemEvent>();
        var service = new AlarmService(
            Fake<IWebApiClient>.With(new() { [nameof(IWebApiClient.GetAsync)] = _ => new List<AlarmSearchModel> { new() { Id = kept.ToString() }, new() { Id = deleted.ToString() } } }),
            Fake<INotificationService>.With(new() { [nameof(INotificationService.Subscribe)] = args => (EventType)args[0] == EventType.Configuration ? configuration : Observable.Never<SystemEvent>() }));
        // The list has to be loaded before the deletion event is pushed, so there is a cached
        // entry for the event to remove.
        await service.LoadResources();

        configuration.OnNext(new SystemEvent { SourceType = SourceType.Alarm, Operation = EventOperation.Deleted, SourceId = deleted });

        // FirstAsync takes the current list, which should hold only the kept alarm's id.
        var alarms = await service.CachedAlarms.FirstAsync();
        Assert.Equal([kept.ToString()], alarms.Select(a => a.Id));
    }

    [Fact]
    public async Task AlarmDetailsSendTheQueryId()
    {
        // The faked PostAsync stores the argument array it receives and returns null. Fake turns
        // that null into a completed task when the return type is a Task<>.
        object[] sent = null;
        var service = new AlarmService(
            Fake<IWebApiClient>.With(new() { [nameof(IWebApiClient.PostAsync)] = args => { sent = args; return null; } }),
            Fake<INotificationService>.Create().Service);

        await service.GetAlarmDetails("query-7");

        // The query id has to appear among PostAsync's arguments, wherever it sits.
        Assert.Contains("query-7", sent);
    }

    [Fact]
    public async Task AProcedureDownloadWritesTheFileAndAFailedOneReachesTheCaller()
    {
        // Paths ending in "/kept" get 200 with the body "procedure". Every other path gets 404,
        // which the caller should see as an HttpRequestException.
        using var server = new TestServer((request, _) => request.Url.AbsolutePath.EndsWith("/kept") ? (200, "procedure") : (404, ""));
        var service = new AlarmService(TestServer.Join(server.Address).Client, Fake<INotificationService>.Create().Service);
        var folder = Directory.CreateTempSubdirectory().FullName;

        await service.DownloadProcedure("kept", "kept.txt", folder);
        await Assert.ThrowsAsync<HttpRequestException>(() => service.DownloadProcedure("missing", "missing.txt", folder));

        Assert.Equal("procedure", File.ReadAllText(Path.Combine(folder, "kept.txt")));
        // A failed download must leave no file behind in the folder.
        Assert.False(File.Exists(Path.Combine(folder, "missing.txt")));
    }
}
