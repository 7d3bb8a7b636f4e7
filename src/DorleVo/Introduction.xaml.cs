using System.Windows.Controls;

namespace DorleVo
{
    /// <summary>
    /// Interaction logic for Introduction.xaml
    /// </summary>
    public partial class Introduction : Page
    {
        public Introduction()
        {
            InitializeComponent();
        }
    }
}
