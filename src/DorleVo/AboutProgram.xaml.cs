using System.Windows.Controls;

namespace DorleVo
{
    /// <summary>
    /// Interaction logic for AboutProgram.xaml
    /// </summary>
    public partial class AboutProgram : Page
    {
        public AboutProgram()
        {
            InitializeComponent();
        }
    }
}
