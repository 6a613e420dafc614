/*
 * Configuration sections, numbered 0 to 6 in declaration order.
 */
namespace Dravavik.Configuration.ViewModels;

public enum SectionCategory
{
    NetworkDevices,
    Resources,
    PartnerResources,
    Advanced,
    UserManagement,
    System,
    Maintenance
}
