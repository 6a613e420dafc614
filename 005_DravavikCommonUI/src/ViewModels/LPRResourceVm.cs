using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.UI.Enums;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A licence plate reader tile: the plate events of the sensor beside the video of its camera.
/// </summary>
public class LPRResourceVm : ResourceVm
{
    private VideoResourceVm _videoResourceVm;
    public VideoResourceVm VideoResourceVm { get => _videoResourceVm; set => SetProperty(ref _videoResourceVm, value); }

    /// <summary>Set when the tile shows one search result, not the live events.</summary>
    public bool IsSearchResult { get; set; }

    private AlarmAdditionalInfo _additionalInfo;
    public AlarmAdditionalInfo AdditionalInfo { get => _additionalInfo; set => SetProperty(ref _additionalInfo, value); }

    /// <summary>
    /// Loads the extra data (plate, image) of the event <paramref name="eventId"/>.
    /// </summary>
    public async void GetAdditionalInfo(string eventId)
    {
        var alarmService = Resolve<IAlarmService>();
        if (alarmService == null || string.IsNullOrWhiteSpace(eventId)) return;
        var result = await alarmService.GetAdditionInformation(new AlarmAdditionalInfoQuery { Ids = eventId, InputType = AlarmAdditionalInfoInputType.Event });
        if (result is { Length: > 0 })
        {
            AdditionalInfo = result[0];
        }
    }

    /// <summary>
    /// The camera the sensor reads plates from; the sensor itself when it names none.
    /// </summary>
    public override ResourceModel GetAssociatedResource()
    {
        var videoId = ResourceModel?.VideoSensor?.LPRVideoResourceDeviceId;
        if (videoId == null)
        {
            return ResourceModel;
        }

        return Resolve<IResourceService>()?.ResourceStreamModels?
                   .FirstOrDefault(v => v.ResourceType == ResourceType.VideoSource && (v.Id == videoId || v.DeviceId == videoId))
               ?? ResourceModel;
    }

    public override void Dispose()
    {
        if (IsDisposed) return;
        VideoResourceVm?.Dispose();
        base.Dispose();
    }
}
