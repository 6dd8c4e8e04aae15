// Stand-in for Prism.Regions (not served): named regions (a ContentControl or a Selector such as a
// TabControl) and navigation to the views registered for navigation under their class name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using DryIoc;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions
{
    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string target, NavigationParameters parameters = null);

        void RequestNavigate(string regionName, Uri target, NavigationParameters parameters = null);
    }

    /// <summary>A view, or the DataContext of a view, that takes part in navigation.</summary>
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>True when this existing view is to be shown again instead of a new one.</summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>The value under the key, null when there is none.</summary>
        public object this[string key] => _values.TryGetValue(key, out var value) ? value : null;

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NavigationContext
    {
        internal NavigationContext(Uri uri, NavigationParameters parameters)
        {
            Uri = uri;
            Parameters = parameters;
        }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }

    /// <summary>
    /// Navigates the regions that views name with the RegionName attached property. The regions are
    /// those of the application, so every instance sees the same ones; a region registers when its
    /// control is loaded (shown), and a navigation asked for before is done then.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, RegionNameChanged));

        private static readonly Dictionary<string, Region> Regions = new Dictionary<string, Region>();
        private static readonly Dictionary<string, List<Action<Region>>> Waiting = new Dictionary<string, List<Action<Region>>>();

        private readonly IContainer _container;

        public RegionManager(IContainer container)
        {
            _container = container;
        }

        public static string GetRegionName(DependencyObject obj)
        {
            return (string)obj.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject obj, string value)
        {
            obj.SetValue(RegionNameProperty, value);
        }

        public void RequestNavigate(string regionName, string target, NavigationParameters parameters = null)
        {
            RequestNavigate(regionName, new Uri(target, UriKind.RelativeOrAbsolute), parameters);
        }

        public void RequestNavigate(string regionName, Uri target, NavigationParameters parameters = null)
        {
            var context = new NavigationContext(target, parameters ?? new NavigationParameters());
            if (Regions.TryGetValue(regionName, out var region))
            {
                Navigate(region, context);
                return;
            }

            if (!Waiting.TryGetValue(regionName, out var waiting))
            {
                Waiting[regionName] = waiting = new List<Action<Region>>();
            }

            waiting.Add(r => Navigate(r, context));
        }

        private static void RegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is string name) || !(d is ContentControl || d is Selector))
            {
                return;
            }

            if (d is FrameworkElement element && !element.IsLoaded)
            {
                RoutedEventHandler loaded = null;
                loaded = (sender, args) =>
                {
                    element.Loaded -= loaded;
                    RegionNameChanged(d, e);
                };
                element.Loaded += loaded;
                return;
            }

            var region = new Region(d);
            Regions[name] = region;
            if (Waiting.TryGetValue(name, out var waiting))
            {
                Waiting.Remove(name);
                waiting.ForEach(navigate => navigate(region));
            }
        }

        /// <summary>
        /// Shows the view registered under the target's name: an existing one of that name that is a
        /// navigation target (or does not take part in navigation), else a new one from the container.
        /// </summary>
        private void Navigate(Region region, NavigationContext context)
        {
            var name = context.Uri.OriginalString;
            var view = region.Views.FirstOrDefault(v => v.GetType().Name == name &&
                                                        (NavigationAware(v)?.IsNavigationTarget(context) ?? true))
                       ?? _container.Resolve(typeof(object), name);

            if (region.Active != null)
            {
                NavigationAware(region.Active)?.OnNavigatedFrom(context);
            }

            region.Show(view);
            NavigationAware(view)?.OnNavigatedTo(context);
        }

        private static INavigationAware NavigationAware(object view)
        {
            return view as INavigationAware ?? (view as FrameworkElement)?.DataContext as INavigationAware;
        }

        private class Region
        {
            private readonly DependencyObject _host;

            public Region(DependencyObject host)
            {
                _host = host;
            }

            public List<object> Views { get; } = new List<object>();

            public object Active { get; private set; }

            public void Show(object view)
            {
                if (!Views.Contains(view))
                {
                    Views.Add(view);
                }

                if (_host is Selector selector)
                {
                    if (!selector.Items.Contains(view))
                    {
                        selector.Items.Add(view);
                    }

                    selector.SelectedItem = view;
                }
                else
                {
                    ((ContentControl)_host).Content = view;
                }

                Active = view;
            }
        }
    }
}
