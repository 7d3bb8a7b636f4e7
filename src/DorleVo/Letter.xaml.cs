using System.Windows.Controls;

namespace DorleVo
{
    /// <summary>
    /// Interaction logic for Letter.xaml
    /// </summary>
    public partial class Letter : Page
    {
        public Letter()
        {
            InitializeComponent();
        }
    }
}
