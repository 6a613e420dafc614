/*
 * A resource model whose type is set to ExternalEvent when it is constructed.
 */
namespace Dravavik.Common.Models
{
    public class ExternalEventResourceModel : ResourceModel
    {
        public ExternalEventResourceModel()
        {
            ResourceType = ResourceType.ExternalEvent;
        }
    }

}
