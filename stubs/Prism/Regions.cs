// STAND-IN for the Prism library (not served by any registry here): the members the WPF parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Prism.Ioc;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions
{
    public class NavigationContext
    {
        public NavigationContext(string source)
        {
            Source = source;
        }

        /// <summary>
        /// The name of the view navigated to.
        /// </summary>
        public string Source { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(bool? result, Exception error = null)
        {
            Result = result;
            Error = error;
        }

        public bool? Result { get; }
        public Exception Error { get; }
    }

    /// <summary>
    /// Implemented by a view or its view model to take part in navigation.
    /// </summary>
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary>
    /// Implemented by a view or its view model that stays in its region after it is left.
    /// </summary>
    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    public interface IRegionManager
    {
        /// <summary>
        /// Shows the view registered under the source name in the region; the callback gets the
        /// result, also when the region or view does not exist.
        /// </summary>
        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
    }

    /// <summary>
    /// Regions are content controls named with the RegionName attached property. A region shows
    /// one view at a time; views it keeps alive are reused when navigated to again.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private static readonly Dictionary<string, ContentControl> s_Regions = new Dictionary<string, ContentControl>();
        private readonly Dictionary<string, List<(string Source, FrameworkElement View)>> m_Views = new Dictionary<string, List<(string Source, FrameworkElement View)>>();
        private readonly IContainerProvider m_Container;

        public RegionManager(IContainerProvider container)
        {
            m_Container = container;
        }

        public static string GetRegionName(DependencyObject element)
        {
            return (string)element.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject element, string value)
        {
            element.SetValue(RegionNameProperty, value);
        }

        private static void OnRegionNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (element is ContentControl host && e.NewValue is string name)
                s_Regions[name] = host;
        }

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
        {
            NavigationContext context = new NavigationContext(source);
            try
            {
                if (!s_Regions.TryGetValue(regionName, out ContentControl host))
                    throw new InvalidOperationException("There is no region " + regionName + ".");

                if (!m_Views.TryGetValue(regionName, out var views))
                    m_Views[regionName] = views = new List<(string Source, FrameworkElement View)>();

                FrameworkElement view = views.FirstOrDefault(v => v.Source == source && (Aware<INavigationAware>(v.View)?.IsNavigationTarget(context) ?? true)).View;
                if (view == null)
                {
                    view = (FrameworkElement)m_Container.Resolve(typeof(object), source);
                    ViewModelLocator.AutoWireViewModel(view, m_Container);
                    views.Add((source, view));
                }

                if (host.Content is FrameworkElement current && current != view)
                {
                    Aware<INavigationAware>(current)?.OnNavigatedFrom(context);
                    if (!(Aware<IRegionMemberLifetime>(current)?.KeepAlive ?? true))
                        views.RemoveAll(v => v.View == current);
                }

                host.Content = view;
                Aware<INavigationAware>(view)?.OnNavigatedTo(context);
                navigationCallback(new NavigationResult(true));
            }
            catch (Exception ex)
            {
                navigationCallback(new NavigationResult(false, ex));
            }
        }

        private static T Aware<T>(FrameworkElement view) where T : class
        {
            return view.DataContext as T ?? view as T;
        }
    }

    /// <summary>
    /// Gives a view without a data context the view model that its name points to:
    /// Views.LaunchWindow gets ViewModels.LaunchWindowViewModel, Views.ConnectionSetupView gets
    /// ViewModels.ConnectionSetupViewModel, resolved from the container.
    /// </summary>
    public static class ViewModelLocator
    {
        public static void AutoWireViewModel(FrameworkElement view, IContainerProvider container)
        {
            if (view.DataContext != null)
                return;

            Type viewType = view.GetType();
            string name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            Type viewModelType = viewType.Assembly.GetType(name);
            if (viewModelType != null)
                view.DataContext = container.Resolve(viewModelType);
        }
    }
}
