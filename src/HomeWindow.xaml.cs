/*
 * Sets up the main navigation window: it makes the app's Window style the default, removes
 * Backspace from the back-navigation gestures, opens the home page, and lets the user drag the
 * window with the left mouse button.
 */
using GrapeCity.Installers.VelteNorCleaner.Operations;
using GrapeCity.Installers.VelteNorCleaner.Pages;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Installers.VelteNorCleaner
{
    /// <summary>
    /// Interaction logic for HomeWindow.xaml
    /// </summary>
    public partial class HomeWindow 
    {
        public HomeWindow()
        {
            InitializeComponent();
            // Registers the resource keyed by the Window type as the default Style for Window, so
            // windows created later get it without setting Style themselves.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata { DefaultValue = FindResource(typeof(Window)) });
            // The loop breaks right after the removal because changing the collection during the
            // foreach would invalidate its enumerator.
            foreach (InputGesture gesture in NavigationCommands.BrowseBack.InputGestures)
            {
                if (gesture is KeyGesture && (gesture as KeyGesture).DisplayString.Equals("Backspace"))
                {
                    NavigationCommands.BrowseBack.InputGestures.Remove(gesture);
                    break;
                }
            }
            NavigationService.Navigate(new HomePage());
        }

        private void NavigationWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }
    }
}
