/*
 * Adds thumbnail service and associated session updates, taken from UIModel values, to
 * IControlApi.
 */
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.Contracts;

public interface IVideoControlApi: IControlApi
{
    void UpdateThumbnailService(UIModel model);
    void UpdateAssociatedSessions(params UIModel[] models);
}
