using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace DralaNia.View
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            // Bindings in the window's XAML resolve against this instance, so the properties below
            // need no separate view model.
            DataContext = this;
        }

        public Uri IconPath
        {
            get {
                return new Uri("pack://application:,,,/Resources/Core.ico");
            }
        }

        public string VersionText
        {
            get {
                try {
                    Version v = Assembly.GetExecutingAssembly().GetName().Version;
                    return v.Major.ToString(System.Globalization.CultureInfo.InvariantCulture) + "." +
						v.Minor.ToString("D", System.Globalization.CultureInfo.InvariantCulture) + "." +
                        v.Build.ToString("D", System.Globalization.CultureInfo.InvariantCulture);
                } catch {
                }
                return "2.00.00";
            }
        }

        public string CopyrightText
        {
            get {
                try {
                    return FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).LegalCopyright;
                } catch {
                }
                return "© 2025 Ixvomex Mivolix Corporation";
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, which then returns
            // true.
            DialogResult = true;
        }
    }
}
