namespace Dravavik.Common.Models.Search;

public class AlarmQueryReportResult
{
}
