using System.Windows.Controls;
using System.Windows.Input;

namespace QuickControlUI
{
    public class MyScrollViewer : ScrollViewer
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Base handler marks the event handled, so parent elements wouldn't receive it.
            base.OnMouseLeftButtonDown(e);
            //event handled flag set 'false' to keep scroll change
            e.Handled = false;
        }
    }
}
