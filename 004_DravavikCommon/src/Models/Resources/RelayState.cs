/*
 * Relay output state; Active is 0, so default(RelayState) reads as Active.
 */
namespace Dravavik.Common.Models.Resources;

public enum RelayState
{
    Active,
    Inactive
}
