/*
 * Shows a dialog with a title and a message, optionally coloured as an error. When OK buttons are
 * asked for, it adds one centred button that closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GrapeCity.Installers.VelteNorCleaner.Controls
{
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            InitializeComponent();
        }

        public MessageWindow(string msgTitle, string msgString, MessageBoxButton button, bool error = false)
        {
            InitializeComponent();

            // Error mode gives the title normal weight and red text; otherwise the title keeps the
            // look set in the XAML.
            if (error)
            {
                MessageBoxTitle.FontWeight = FontWeights.Normal;
                MessageBoxTitle.Foreground = new SolidColorBrush(Colors.Red);
            }
            MessageBoxTitle.Text = msgTitle;
            MessageBoxMessage.Text = msgString;

            // Only MessageBoxButton.OK adds a button, so any other value leaves ButtonGrid with no
            // way to confirm.
            if (button == MessageBoxButton.OK)
            {
                Button b = new Button();
                ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                b.HorizontalAlignment = HorizontalAlignment.Center;
                b.Click += OkButton_Click;
                b.Style = (Style)(Application.Current.Resources["ExitPageButtonStyle"]);
                Grid.SetColumn(b, 0);
                ButtonGrid.Children.Add(b);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, which then returns true.
            this.DialogResult = true;
        }
    }
}
