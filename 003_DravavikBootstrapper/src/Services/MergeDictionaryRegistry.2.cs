/*
 * Loads a resource dictionary from a pack URI and merges it into the running WPF application's
 * resources.
 */
using System;
using System.Windows;
using Dravavik.Common.Contracts;

namespace Dravavik.Bootstrapper.Services
{
    public class MergeDictionaryRegistry : IMergeDictionaryRegistry
    {
        public void AddDictionaryResource(Uri packUri)
        {
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = packUri });
        }
    }
}
