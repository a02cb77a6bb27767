using System.Windows;

namespace the_matrix
{
    public partial class App : Application
    {
    }
}
