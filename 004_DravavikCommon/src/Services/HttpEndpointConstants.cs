/*
 * Holds the recorders API path as a constant relative to the server.
 */
namespace Dravavik.Common.Services;

public static class HttpEndpointConstants
{
    public const string NVRS = "/AppServer/api/v1/nvrs";
}
