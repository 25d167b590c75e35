#pragma warning disable CA1416
namespace Garrivex
{
    public partial class App : System.Windows.Application
    {
    }
}
