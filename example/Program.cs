using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using FluxDataLoader;
using FluxUI.Common;

namespace FluxUI.Example
{
    /// <summary>
    /// Hosts the four views of one project folder, the first argument or else the sample beside
    /// the program.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleProject");
            FluxProject project = new FluxProject(folder);

            TabControl tabs = new TabControl();
            AddView(tabs, "气溶胶", new AerosolDataView(), project);
            AddView(tabs, "颗粒物与通量", new GeneralDataView(), project);
            AddView(tabs, "通量分析", new FluxBasicDataView(), project);
            AddView(tabs, "通量玫瑰图", new FluxGisDataView(), project);

            new Application().Run(new Window() { Title = "FluxUI.Common", Width = 1280, Height = 800, Content = tabs });
        }

        private static void AddView(TabControl tabs, string header, DataView view, FluxProject project)
        {
            view.Project = project;
            // The view's parts exist once it is loaded, when its tab is first shown; the data is
            // loaded then, once.
            RoutedEventHandler loaded = null;
            loaded = (sender, e) =>
            {
                view.Loaded -= loaded;
                view.LoadData();
            };
            view.Loaded += loaded;
            tabs.Items.Add(new TabItem() { Header = header, Content = view });
        }
    }
}
