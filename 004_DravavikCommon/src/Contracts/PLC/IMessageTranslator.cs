/*
 * Converts a PLCCommand into a BaseCommand-derived type when CanTranslate accepts it.
 */
using Dravavik.Common.Models.PLC.Commands;

namespace Dravavik.Common.Contracts.PLC;

/// <summary>
/// out makes the interface covariant, so an IMessageTranslator of a derived command can be used
/// where IMessageTranslator&lt;BaseCommand&gt; is expected.
/// </summary>
public interface IMessageTranslator<out T> where T : BaseCommand
{
    bool CanTranslate(PLCCommand message);
    T Translate(PLCCommand message);
}
