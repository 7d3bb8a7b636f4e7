using System.Windows.Controls;

namespace DorleVo
{
    /// <summary>
    /// Interaction logic for Keyword.xaml
    /// </summary>
    public partial class Keyword : Page
    {
        public Keyword()
        {
            InitializeComponent();
        }
    }
}
