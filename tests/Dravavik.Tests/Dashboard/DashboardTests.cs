/*
 * Runs the dashboard services against a local TestServer that answers by request path. Runs the
 * export widgets with a faked IFileService whose SaveWorkbookAs captures the ClosedXML workbook
 * instead of writing a file. The health test calls LoadResources and then reads the first value of
 * each health stream through Next. The export tests flatten each worksheet into strings prefixed
 * with its sheet name, so sheet names and rows are compared together.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ClosedXML.Excel;
using Dravavik.Common.Contracts;
using IDashboardNotificationService = Dravavik.Dashboard.Contracts.IDashboardNotificationService;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Dashboard.Models;
using Dravavik.Dashboard.Services;
using Dravavik.Dashboard.ViewModels.ApplicationServer.Statistics;
using Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;
using Dravavik.Tests.Bootstrapper;
using Dravavik.Tests.Common;
using Prism.Ioc;
using Xunit;

namespace Dravavik.Tests.Dashboard;

/// <summary>
/// The dashboard's server calls through Common's WebApiClient to a server on 127.0.0.1: the
/// health counts of the home tiles, the activity calendar, and the disk report export.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class DashboardTests
{
    /// <summary>
    /// Takes the stream's first value as a task, failing after ten seconds rather than waiting
    /// forever if nothing is published.
    /// </summary>
    private static Task<HealthInfo> Next(IObservable<HealthInfo> stream) => stream.FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

    [Fact]
    public async Task HealthStreamsCountServersSessionsAndDefaultPasswords()
    {
        using var server = new TestServer((request, _) => request.Url.AbsolutePath switch
        {
            "/AppServer/api/v1/application-servers" => (200, $$"""[{"Id":"{{Guid.NewGuid()}}"},{"Id":"{{Guid.NewGuid()}}"}]"""),
            "/AppServer/api/v1/cyber-security/default-device-password" => (200, $$"""{"Data":[{"Id":"{{Guid.NewGuid()}}"}]}"""),
            "/AppServer/api/v1/cyber-security/default-user-password" => (200, """{"Data":[{"Id":"1"},{"Id":"2"}]}"""),
            "/AppServer/api/v1/cyber-security/get-current-logged-in-users" => (200, """[{"UserID":"u1"},{"UserID":"U1"},{"UserID":"u2"}]"""),
            "/AppServer/api/v1/internet-gateways" => (200, "[]"),
            _ => (404, "")
        });
        var service = new DashboardService(TestServer.Join(server.Address).Client, Fake<IResourceService>.Create().Service);

        service.LoadResources();

        var security = await Next(service.SecurityHealthStream);
        // Two users (ids compared ignoring case), one of them signed in twice; two users and one
        // device keep the default password.
        Assert.Equal((2, 1, 3), (security.TotalCount, security.OkCount, security.WarningCount));
        Assert.Equal(2, (await Next(service.AppServerHealthStream)).TotalCount);
        Assert.Equal(2, service.AppServerInfo.Count);
        Assert.Equal(0, (await Next(service.GatewayHealthStream)).TotalCount);

        // ClearResources is expected to publish a fresh empty count on the application server
        // stream, which then reads as zero.
        service.ClearResources();
        Assert.Equal(0, (await Next(service.AppServerHealthStream)).TotalCount);
    }

    [Fact]
    public async Task ActivitiesAreListedPerDay()
    {
        // One reply covers the three shapes the parser must handle: a comma-separated string with
        // an empty entry, a JSON array, and a number.
        using var server = new TestServer((_, _) => (200, """{"2024-05-01":"Monitoring, Search,,Alarm","2024-05-02":["Dashboard"],"2024-05-03":7}"""));
        var service = new ActivityMappingService(TestServer.Join(server.Address).Client);

        var activities = await service.GetActivitiesAsync(new ActivityMappingRequestData { AuditlogEntryType = "Monitoring,Search", FromDate = "2024-04-28 00:00:00", ToDate = "2024-06-09 00:00:00" });

        Assert.Equal(new[] { "Monitoring", "Search", "Alarm" }, activities.Data["2024-05-01"]);
        Assert.Equal(new[] { "Dashboard" }, activities.Data["2024-05-02"]);
        // The empty entry between the commas is dropped, the array is read as it is, and the
        // numeric day comes back as null rather than throwing.
        Assert.Null(activities.Data["2024-05-03"]);
        var request = server.Requests.Single();
        Assert.Equal("/AppServer/api/v1/audit-logs/audit-log-by-category", request.Path);
        Assert.Contains("\"FromDate\":\"2024-04-28 00:00:00\"", request.Body);
    }

    [Fact]
    public void DiskReportExportsAllDisksThenOneSheetPerModel()
    {
        var nvrId = Guid.NewGuid();
        var (notifications, notificationFake) = Fake<IDashboardNotificationService>.Create();
        // Only the widget's own recorder id gets disk data. The three disks use the models wd, ST
        // and WD, two of which differ only in letter case.
        notificationFake.On(nameof(IDashboardNotificationService.GetRecordingHdd), args => (Guid)args[0] == nvrId
            ? new RecordingHDD
            {
                Name = "RecordingHDMIsUnavailable",
                Data =
                [
                    new HddDatum { Model = "wd", Serial = "1", InterfaceType = "SATA", Status = "OK" },
                    new HddDatum { Model = "ST", Serial = "2", InterfaceType = "SAS", Status = "Failed" },
                    new HddDatum { Model = "WD", Serial = "3", InterfaceType = "SATA", Status = "OK" },
                ]
            }
            : null);
        var sheets = new List<List<string>>();
        var (files, fileFake) = Fake<IFileService>.Create();
        fileFake.On(nameof(IFileService.SaveWorkbookAs), args =>
        {
            foreach (var sheet in ((XLWorkbook)args[1]).Worksheets)
            {
                // Each row from the first to the last used one becomes its used cells joined by a
                // bar. A blank row would therefore show up as an entry with nothing after the
                // sheet name.
                sheets.Add(sheet.Rows(1, sheet.LastRowUsed().RowNumber()).Select(r => $"{sheet.Name}: {string.Join("|", r.CellsUsed().Select(c => c.GetString()))}").ToList());
            }
            return null;
        });
        var widget = new HddStatus(notifications, new StatisticsItemVm { NvrId = nvrId }, files);

        widget.Load();
        widget.ExecuteExportCommand("XLS");

        Assert.Equal(3, sheets.Count);
        // The All sheet has an extra first column that holds each disk's model, and it keeps the
        // disks in their original order.
        Assert.Equal(new[] { "All: All|Model|Serial|Type|Status", "All: wd|wd|1|SATA|OK", "All: ST|ST|2|SAS|Failed", "All: WD|WD|3|SATA|OK" }, sheets[0]);
        Assert.Equal(new[] { "ST: Model|Serial|Type|Status", "ST: ST|2|SAS|Failed" }, sheets[1]);
        // Models that differ only in letter case share one sheet, named by the upper-cased model.
        Assert.Equal("WD: Model|Serial|Type|Status", sheets[2][0]);
        // The two rows of the merged WD sheet are sorted ordinally before comparing, so their
        // order within the sheet is not pinned.
        Assert.Equal(new[] { "WD: WD|3|SATA|OK", "WD: wd|1|SATA|OK" }, sheets[2].Skip(1).Order(StringComparer.Ordinal));

        // A second export writes the All sheet from row 2 again, with no blank rows.
        var first = sheets.ToList();
        sheets.Clear();
        // Exporting twice with the same widget must give the same sheets, so nothing left over
        // from the first export may shift rows or add any.
        widget.ExecuteExportCommand("XLS");
        Assert.Equal(first, sheets);
    }

    [Fact]
    public void RecorderCameraCountsExportASheetPerRecorderWhoseLabelIsLong()
    {
        var nvr = new Nvr { Id = Guid.NewGuid(), Name = "Recording Server East Wing", ServerSubType = ServerSubType.NVR, EndPoint = new() { Host = "192.168.10.20" } };
        // The single device's ParentId ties it to the one recorder in the stream.
        var resources = Fake<IResourceService>.With(new()
        {
            ["get_" + nameof(IResourceService.NvrStream)] = _ => Observable.Return(new List<Nvr> { nvr }),
            ["get_" + nameof(IResourceService.DevicesStream)] = _ => Observable.Return(new List<Device> { new() { ParentId = nvr.Id, Model = "P1" } })
        });
        var sheets = new List<string>();
        var (files, fileFake) = Fake<IFileService>.Create();
        fileFake.On(nameof(IFileService.SaveWorkbookAs), args =>
        {
            sheets.AddRange(((XLWorkbook)args[1]).Worksheets.Select(sheet => $"{sheet.Name}: {sheet.Cell("A2").GetString()}"));
            return null;
        });
        var widget = new NvrAndCamera(resources, files);

        // The recorder's sheet name is also upper-cased, while cell A2 on both sheets keeps the
        // full label in its own case.
        widget.ExecuteExportCommand("XLS");

        // A sheet name holds at most 31 characters: the recorder's sheet takes the label's start.
        Assert.Equal(["All: 192.168.10.20 - Recording Server East Wing", "192.168.10.20 - RECORDING SERVE: 192.168.10.20 - Recording Server East Wing"], sheets);
    }
}
