using System.Windows;
using System.Windows.Controls;

namespace DorleVo
{
    /// <summary>
    /// Interaction logic for help.xaml
    /// </summary>
    public partial class Help : Page
    {
        public Help()
        {
            // Loads help.xaml; the content grid stays null until this runs.
            InitializeComponent();
        }
    }
}
