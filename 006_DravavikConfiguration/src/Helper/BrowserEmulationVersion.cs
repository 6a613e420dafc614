/*
 * Browser emulation levels with explicit integer values; Default is 0, so an unset field reads as
 * Default.
 */
namespace Dravavik.Configuration.Helper
{
    public enum BrowserEmulationVersion
    {
        Default = 0,
        Version7 = 7000,
        Version8 = 8000,
        Version8Standards = 8888,
        Version9 = 9000,
        Version9Standards = 9999,
        Version10 = 10000,
        Version10Standards = 10001,
        Version11 = 11000,
        Version11Edge = 11001
    }
}
