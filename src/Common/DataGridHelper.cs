using System.Windows;
using System.Windows.Media;

namespace AccompanyPC
{
    /// <summary>
    /// 화면 요소 트리에서 원하는 형식의 상위 요소(예: 클릭한 곳의 DataGridCell, DataGridRow)를 찾는다.
    /// </summary>
    public static class DataGridHelper
    {
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null && !(child is T))
                child = VisualTreeHelper.GetParent(child);
            return child as T;
        }
    }
}
