using System.Windows.Controls;

namespace DorleVo
{
    /// <summary>
    /// Interaction logic for Team.xaml
    /// </summary>
    public partial class Team : Page
    {
        public Team()
        {
            InitializeComponent();
        }
    }
}
