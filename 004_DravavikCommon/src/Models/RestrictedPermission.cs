/*
 * Same names as ResourcePermission without None, so Playback is 2 here but 3 there.
 */
namespace Dravavik.Common.Models;

public enum RestrictedPermission
{
    AUX,
    Live,
    Playback,
    PTZ,
    ViewResource
}
