using System.Windows;

namespace PelraDor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// InitializeComponent applies the markup declared in App.xaml.
        /// </summary>
        public App()
        {
            InitializeComponent();
        }
    }
}
