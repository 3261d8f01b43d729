/*
 * Hides this window on any mouse release, or on any key release except F1, and re-enables the
 * owner that the opener disabled; closing the window also re-enables the owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace Risovalka
{
    public partial class AboutForm : Window
    {
        public AboutForm()
        {
            InitializeComponent();
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Owner.IsEnabled = true;
            Hide();
        }

        void Window_Closed(object sender, EventArgs e)
        {
            Owner.IsEnabled = true;
        }

        void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Skipping F1 keeps the window open on the same key that opens it from the main
            // window.
            if (e.Key==Key.F1)
                return;
            Owner.IsEnabled = true;
            Hide();
        }
    }
}
