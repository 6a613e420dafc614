/*
 * Server kinds numbered from 0 in declaration order; inserting a member renumbers every later one.
 */
namespace Dravavik.Configuration.Models;

public enum AppliedServerType
{
    AccessControl,
    ApplicationServer,
    ArchiveAgent,
    Device,
    EventServer,
    InternetGateway,
    NeuralLPR,
    NVR,
    RasAgent,
    RNVRCluster,
    VASServer,
    VaxAccessControlServer,
    VideoAnalyticsServer,
}
