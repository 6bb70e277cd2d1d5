using System.Windows;

namespace AccompanyPC
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리: Login.xaml에서 시작한다.
    /// </summary>
    public partial class App : Application
    {
    }
}
