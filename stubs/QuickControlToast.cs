// Stand-in for QuickControlToast (Windows toast notifications and the Start-menu shortcut's AppUserModelID): it
// remembers whether the QuickControl toast is shown.
namespace QuickControlToast
{
    public static class ToastHandler
    {
        public static bool IsShown { get; private set; }

        public static bool AddAppIDToShorcut() => true;

        public static void CreateToast() => IsShown = true;

        public static void CloseToast() => IsShown = false;
    }
}
