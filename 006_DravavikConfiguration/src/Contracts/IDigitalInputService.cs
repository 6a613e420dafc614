/*
 * Declares one operation, patching a resource by Guid with a ResourcePayloadModel and reporting a
 * bool.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IDigitalInputService
    {
        Task<bool> PatchResource(Guid id, ResourcePayloadModel resource);
    }
}
