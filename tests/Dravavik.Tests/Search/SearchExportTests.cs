/*
 * Exercises EventAlarmExportService.ExportExcelAsync for event and alarm searches. A faked report
 * service hands out queued result pages, and a faked file service copies each saved workbook into
 * _saved. The export saves without awaiting, so each test waits on _firstSave before it reads the
 * copy. The event test checks paging, sorting by start time, date format, N/A for a missing end
 * time and the per-type sheets. The alarm tests check related resources, procedure steps, a null
 * next page ending the export, and a nameless alarm getting an N-A sheet.
 */
using System.Globalization;
using System.Reactive.Linq;
using ClosedXML.Excel;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Search;
using Dravavik.Search.Services;
using Dravavik.Tests.Bootstrapper;
using Prism.Ioc;
using Xunit;
using Action = Dravavik.Common.Models.Action;

namespace Dravavik.Tests.Search;

/// <summary>
/// Search results exported to Excel through EventAlarmExportService, as the result screen's
/// export command calls it; the server report calls and the file service are fakes.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class SearchExportTests
{
    // View models resolve their services from the locator; other tests leave theirs set.
    public SearchExportTests() => ContainerLocator.SetContainerExtension(null);

    /// <summary>
    /// Each entry pairs the file details passed to SaveWorkbook with a reopened copy of the
    /// workbook.
    /// </summary>
    private readonly List<(FileDetails File, XLWorkbook Workbook)> _saved = [];
    // The export writes each page's file without awaiting it.
    private readonly TaskCompletionSource _firstSave = new();

    /// <summary>
    /// Each call builds a service around the given report source. The locale is fixed to the
    /// invariant culture, which sets the date format checked below, and the partner-user stream
    /// never emits.
    /// </summary>
    private EventAlarmExportService CreateService(IEventAlarmService eventAlarmService) =>
        new(eventAlarmService,
            Fake<IFileService>.With(new()
            {
                ["GetFolderPath"] = _ => Path.GetTempPath(),
                ["SaveWorkbook"] = a =>
                {
                    // The workbook is disposed after saving, so a copy is kept.
                    using var stream = new MemoryStream();
                    ((XLWorkbook)a[1]).SaveAs(stream);
                    _saved.Add(((FileDetails)a[0], new XLWorkbook(stream)));
                    // TrySetResult does not throw if a later page saves again; the tests read
                    // _saved only after this completes.
                    _firstSave.TrySetResult();
                    return null;
                }
            }),
            Fake<IAlarmService>.With(new()),
            Fake<ILocaleService>.With(new() { ["get_CultureInfoStream"] = _ => Observable.Return(CultureInfo.InvariantCulture) }),
            Fake<IResourceService>.With(new() { ["get_VaxPartnerUsersStream"] = _ => Observable.Never<List<VaxPartnerUser>>() }));

    [Fact]
    public async Task EventExportSortsRowsByStartAndAddsOneSheetPerEventType()
    {
        var requestedFrom = new List<int>();
        // The second page is empty, which is where the export stops asking for more.
        var pages = new Queue<EventSearchResult[]>([
            [
                new EventSearchResult { EventTypeName = "Tamper", StartTime = "2024-03-05T14:07:09.000", EventDescription = "Tampering", SourceName = "Gate" },
                new EventSearchResult { EventTypeName = "Motion", StartTime = "2024-03-05T09:00:00.000", EndTime = "2024-03-05T09:01:00.000", EventDescription = "Motion", SourceName = "Lobby" }
            ],
            []
        ]);
        var service = CreateService(Fake<IEventAlarmService>.With(new()
        {
            ["GetEventSearchReport"] = a =>
            {
                // Records the starting row of each request so the paging step can be checked.
                requestedFrom.Add(((EventSearchRequest)a[0]).FetchFromRowOrGroupNumber);
                return Task.FromResult(pages.Dequeue());
            }
        }));

        await service.ExportExcelAsync(new EventSearchRequest());
        // The ten-second limit turns a save that never happens into a failure instead of a hang.
        await _firstSave.Task.WaitAsync(TimeSpan.FromSeconds(10));

        // The first request starts at row 1 and the next at 1001, so pages are 1000 rows apart,
        // and the empty second page ends the run.
        Assert.Equal([1, 1001], requestedFrom);
        var (file, workbook) = Assert.Single(_saved);
        // A result that fits one page gets no page suffix.
        Assert.Matches(@"^Event Search Report\.\d{4}\.\d{2}\.\d{2}_\d{2}\.\d{2}\.xlsx$", file.Name);
        var all = workbook.Worksheet("All");
        Assert.Equal(["Event Search Report", "Start Time", "End Time", "Event", "Resource"], all.Row(1).Cells(1, 5).Select(c => c.GetString()));
        // Motion starts at 09:00, before Tamper at 14:07, so it comes first although the server
        // returned it second. 2024-03-05T09:00:00.000 is written in the invariant culture as
        // 03/05/2024 09:00:00.
        Assert.Equal(["Motion", "03/05/2024 09:00:00", "03/05/2024 09:01:00", "Motion", "Lobby"], all.Row(2).Cells(1, 5).Select(c => c.GetString()));
        // Tamper has no EndTime, so that cell shows N/A.
        Assert.Equal(["Tamper", "03/05/2024 14:07:09", "N/A", "Tampering", "Gate"], all.Row(3).Cells(1, 5).Select(c => c.GetString()));
        // The per-type sheets drop the type column.
        Assert.Equal(["Start Time", "End Time", "Event", "Resource"], workbook.Worksheet("Tamper").Row(1).Cells(1, 4).Select(c => c.GetString()));
        // With the type column gone, Resource shifts from column E to column D.
        Assert.Equal("Gate", workbook.Worksheet("Tamper").Cell("D2").GetString());
    }

    [Fact]
    public async Task AlarmExportListsRelatedResourcesAndProcedureSteps()
    {
        var camera = new ResourceModel { Id = Guid.NewGuid(), Name = "Camera A" };
        var door = new ResourceModel { Id = Guid.NewGuid(), Name = "Door B" };
        var procedure = new ResourceModel
        {
            Id = Guid.NewGuid(), ResourceType = ResourceType.Procedure,
            Actions =
            [
                new Action { ActionName = "Call guard" },
                new Action { ActionName = "Deleted", IsDeleted = true },
                new Action { ActionName = "Check", Documents = [new Document { DocumentName = "plan.pdf", DocumentSize = "2 KB" }] }
            ]
        };
        // The cached alarm is matched to the report by Id "cfg-1" against AlarmConfigurationID.
        // Its third related id names no known resource.
        var cachedAlarm = new AlarmSearchModel { Id = "cfg-1", AlarmExtraData = [new AlarmExtraData { RelatedResources = [camera.Id.ToString(), door.Id.ToString(), Guid.NewGuid().ToString()] }] };
        var reports = new Queue<AlarmQueryReportResult>([
            new AlarmQueryReportResult { AlarmQueryReportList = [new AlarmQueryReportObject { AlarmID = 7, AlarmName = "Intrusion", AlarmConfigurationID = "cfg-1", ProcedureID = procedure.Id.ToString(), AlarmStartDate = "2024-03-05T14:07:09.000", AlarmStatus = "OPEN" }] },
            new AlarmQueryReportResult()
        ]);
        var service = CreateService(Fake<IEventAlarmService>.With(new() { ["GetAlarmSearchReport"] = _ => Task.FromResult(reports.Dequeue()) }));

        await service.ExportExcelAsync(new AlarmSearchRequest(), [camera, door, procedure], [cachedAlarm], []);
        await _firstSave.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var all = Assert.Single(_saved).Workbook.Worksheet("All");
        // The unknown id is dropped, and the names come out as Door B, Camera A. The deleted
        // action is left out, and a document is written as name(size) after its action.
        Assert.Equal(["Intrusion", "03/05/2024 14:07:09", "N/A", "N/A", "7", "OPEN", "N/A", "Door B, Camera A", "Call guard, Check, plan.pdf(2 KB)"],
            all.Row(2).Cells(1, 9).Select(c => c.GetString()));
    }

    [Fact]
    public async Task AlarmExportEndsOnAMissingNextPageAndGivesAnUnnamedAlarmItsOwnSheet()
    {
        // The second reply is null; the export ends at it and still saves the first page.
        var reports = new Queue<AlarmQueryReportResult?>([
            new AlarmQueryReportResult { AlarmQueryReportList = [new AlarmQueryReportObject { AlarmID = 7, AlarmName = "Intrusion" }, new AlarmQueryReportObject { AlarmID = 8 }] },
            null
        ]);
        var service = CreateService(Fake<IEventAlarmService>.With(new() { ["GetAlarmSearchReport"] = _ => Task.FromResult(reports.Dequeue()) }));

        await service.ExportExcelAsync(new AlarmSearchRequest(), [], [], []);
        await _firstSave.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var (file, workbook) = Assert.Single(_saved);
        Assert.Matches(@"^Alarm Report\.\d{4}\.\d{2}\.\d{2}_\d{2}\.\d{2}\.xlsx$", file.Name);
        // Alarm 8 has no name, so it gets a sheet called N-A.
        Assert.Equal(["All", "N-A", "Intrusion"], workbook.Worksheets.Select(w => w.Name));
        // Column E holds the alarm ID, as in the fifth column of the previous test.
        Assert.Equal("8", workbook.Worksheet("N-A").Cell("E2").GetString());
    }
}
