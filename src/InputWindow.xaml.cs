using System.Windows;
using System.Windows.Input;

namespace DigitalSignage
{
    /// <summary>
    /// Interaction logic for InputWindow.xaml
    /// </summary>
    public partial class InputWindow : Window
    {
        public InputWindow()
        {
            InitializeComponent();
            txtInputWindow.Focus();
        }

        private void txtInputWindow_KeyDown(object sender, KeyEventArgs e)
        {
            //Hand the typed text to the inputText items of display mode
            if (e.Key == Key.Return)
            {
                if (txtInputWindow.Text != "")
                    MainWindow.incomingInput = txtInputWindow.Text;
                txtInputWindow.Clear();
            }
        }
    }
}
