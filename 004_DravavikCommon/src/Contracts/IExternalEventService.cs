/*
 * Adds, updates and deletes external event listeners. Add and update return a nullable ErrorModel,
 * while delete returns a bool.
 */
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Partners;

namespace Dravavik.Common.Contracts;

public interface IExternalEventService
{
    Task<ErrorModel?> AddExternalEvent(AddExternalEventListener model);
    Task<ErrorModel?> UpdateExternalEvent(UpdateExternalEventListener model);
    Task<bool> DeleteExternalEvent(Guid id);
}
