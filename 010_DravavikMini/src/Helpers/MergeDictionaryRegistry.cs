/*
 * Satisfies the dictionary registry contract; AddDictionaryResource ignores its pack URI entirely.
 */
using System;
using System.Windows;
using Dravavik.Common.Contracts;

namespace Dravavik.Mini.Helpers
{
    public class MergeDictionaryRegistry : IMergeDictionaryRegistry
    {
        public void AddDictionaryResource(Uri packUri)
        {
            
        }
    }
}
