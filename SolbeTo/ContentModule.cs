/*
 * Prism module that registers the content views for region navigation and several dialog types in
 * the DryIoc container, then navigates the content region to the cloud dataset view as the
 * starting page. The container and region manager arrive through the constructor and are used only
 * by Initialize.
 */
using System;
using DryIoc;
using SolbeTo.Statistics;
using SolbeTo.ViewModels;
using SolbeTo.Views;
using Prism.Modularity;
using Prism.Regions;
using DryIocExtensions = Prism.DryIoc.DryIocExtensions;

namespace SolbeTo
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

        /// <summary>
        /// Registration must come before RequestNavigate because navigation resolves the view by
        /// its registered name; RegisterTypeForNavigation uses the type name, so the string
        /// CloudDataset below matches Views.CloudDataset.
        /// </summary>
        public void Initialize()
        {
            // Register views (Dry style for views)
            DryIocExtensions.RegisterTypeForNavigation<Views.CloudDataset>(_container);
            DryIocExtensions.RegisterTypeForNavigation<PendingChanges>(_container);
            DryIocExtensions.RegisterTypeForNavigation<OfflineMaps>(_container);
            DryIocExtensions.RegisterTypeForNavigation<Licenses>(_container);
            DryIocExtensions.RegisterTypeForNavigation<Views.Statistics>(_container);
            DryIocExtensions.RegisterTypeForNavigation<PublicDatasets>(_container);
            DryIocExtensions.RegisterTypeForNavigation<PendingChangesCompare>(_container);

            // Dialogs
            _container.Register<LogonDialogViewModel>();
            _container.Register<UploadDatasetDialog>();
            _container.Register<EditStringDialog>();
            _container.Register<DataChangesStatisticsControl>();

            // Make default view when navigation performed
            _regionManager.RequestNavigate("ContentRegion", new Uri("CloudDataset", UriKind.Relative));
        }
    }
}
