/*
 * A generic keyed state store. Each call takes a key and a userSpecific flag that defaults to
 * false.
 */
using System.Text.Json;
using Newtonsoft.Json;

namespace Dravavik.Common.Contracts;

public interface ICacheService
{
    void SaveState<T>(string key, T value, bool userSpecific = false);
    void DeleteState<T>(string key, bool userSpecific = false);
    T GetState<T>(string key, bool userSpecific = false);
}
