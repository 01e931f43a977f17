/*
 * Shows a window whose DataContext is the Warning passed to the constructor. Each Warning setter
 * raises PropertyChanged, so bindings to its texts update when a text is changed after the window
 * opens. The button closes the window, and a hyperlink click passes its URI to Process.Start.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace DralaNia.ViewModel
{
    public partial class ClassificaionInvalidErrorWindow : Window
    {
        public class Warning : INotifyPropertyChanged
        {
            /// <summary>
            /// All four texts start empty rather than null.
            /// </summary>
            private string warningReason = string.Empty;
            private string invalidClassificationList = string.Empty;
            private string makerUrl = string.Empty;
            private string linkMessage = string.Empty;
            public event PropertyChangedEventHandler PropertyChanged;

            public string WarningReason
            {
                get
                {
                    return this.warningReason;
                }

                set
                {
                    this.warningReason = value;
                    // Raised on every set, even when the value is unchanged.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WarningReason)));
                }
            }

            public string InvalidClassificationList
            {
                get
                {
                    return this.invalidClassificationList;
                }

                set
                {
                    this.invalidClassificationList = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InvalidClassificationList)));
                }
            }

            public string MakerUrl
            {
                get
                {
                    return this.makerUrl;
                }

                set
                {
                    this.makerUrl = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MakerUrl)));
                }
            }

            public string LinkMessage
            {
                get
                {
                    return this.linkMessage;
                }

                set
                {
                    this.linkMessage = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LinkMessage)));
                }
            }
        }

        public ClassificaionInvalidErrorWindow(Warning warning)
        {
            InitializeComponent();
            // The caller's Warning object itself becomes the context, so later changes the caller
            // makes to it reach the open window.
            this.DataContext = warning;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to Process.Start, then marks the event handled so it
            // is not routed further.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
