/*
 * Pushes recording and bookmark updates taken from a UIModel.
 */
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.Contracts;

public interface IControlApi
{
    void UpdateRecording(UIModel model);
    void UpdateBookmarks(UIModel model);
}
