namespace Dravavik.Common.Services;

/// <summary>
/// The Windows locale information constants LocaleService asks GetLocaleInfoEx for.
/// </summary>
public enum LCTYPE : uint
{
    LOCALE_SSHORTDATE = 0x1F,
    LOCALE_STIMEFORMAT = 0x1003,
    LOCALE_SSHORTTIME = 0x79
}
