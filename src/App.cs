namespace Garrivex
{
    public partial class App : System.Windows.Application
    {
    }
}
