/*
 * Overrides the base factory's hook so each resource view model comes from
 * ResourceFactory.GetResourceVm with its third argument set to true.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.Helper;

class ConfigResourceVmFactory:ResourceVmFactory
{
	protected override ResourceVm FactoryMethod(ResourceModel resourceModel, ISystemLogger systemLogger)
	{
		return ResourceFactory.GetResourceVm(resourceModel, systemLogger, true);
	}
}
