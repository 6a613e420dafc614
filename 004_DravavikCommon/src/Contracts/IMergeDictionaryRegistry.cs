/*
 * Registers a resource dictionary by its pack URI so it can be merged.
 */
using System;

namespace Dravavik.Common.Contracts
{
    public interface IMergeDictionaryRegistry
    {
        void AddDictionaryResource(Uri packUri);
    }
}
