/*
 * A resource model whose type is set to NVR when it is constructed.
 */
using Newtonsoft.Json;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Models
{
    public class NvrResourceModel : ResourceModel
    {
        public NvrResourceModel()
        {
            ResourceType = ResourceType.NVR;
        }
    }
}
