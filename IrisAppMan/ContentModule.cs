/*
 * Registers the content views as region-navigation targets and several view models and dialogs
 * with the DryIoc container, then shows CloudDataset in ContentRegion. Registration comes first
 * because navigation resolves the view by its registered name.
 */
using DryIoc;
using IrisAppMan.Statistics;
using IrisAppMan.ViewModels;
using IrisAppMan.Views;
using Prism.DryIoc;
using Prism.Modularity;
using Prism.Regions;
using System;

namespace IrisAppMan
{
	public class ContentModule : IModule
	{
		private readonly IContainer _container;
		private readonly IRegionManager _regionManager;

		public ContentModule(IContainer container, IRegionManager regionManager)
		{
			_container = container;
			_regionManager = regionManager;
		}

		public void Initialize()
		{
			_container.RegisterTypeForNavigation<CloudDataset>();
			_container.RegisterTypeForNavigation<ReadyForInbox>();
			_container.RegisterTypeForNavigation<OfflineMaps>();
			_container.RegisterTypeForNavigation<Licenses>();
			_container.RegisterTypeForNavigation<Views.Statistics>();
			_container.RegisterTypeForNavigation<PublicDatasets>();

			// These are plain registrations, not navigation targets, so they are resolved by type
			// rather than by name.
			_container.Register<LogonViewModel>();
			_container.Register<UploadDatasetDialog>();
			_container.Register<EditStringDialog>();
			_container.Register<DataChangesStatisticsControl>();

			// The URI must match the name that RegisterTypeForNavigation gave CloudDataset.
			_regionManager.RequestNavigate("ContentRegion", new Uri("CloudDataset", UriKind.Relative));
		}
	}
}
