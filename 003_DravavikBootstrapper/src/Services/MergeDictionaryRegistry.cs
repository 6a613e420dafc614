/*
 * Adds a resource dictionary loaded from the given pack URI to the application's merged resources.
 */
using System;
using System.Windows;
using Dravavik.Common.Contracts;


namespace Dravavik.Bootstrapper.Services;

public class MergeDictionaryRegistry : IMergeDictionaryRegistry
{
	public void AddDictionaryResource(Uri packUri)
	{
		Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = packUri });
	}
}
