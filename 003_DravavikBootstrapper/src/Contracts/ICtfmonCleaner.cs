/*
 * Contract for a cleaner service that callers can start and stop.
 */
namespace Dravavik.Bootstrapper.Contracts;

public interface ICtfmonCleaner
{
	void Start();
	void Stop();
}
