/*
 * Wraps the toast handler and swallows every exception, so toast failures never reach callers.
 * ShowToast closes any current toast before creating one. Initialize returns 0 when shortcut
 * registration reports true and returns 1 when it reports false or throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using QuickControlToast;

namespace QuickControlCs
{
    public class ToastNotifier
    {
        public static void ShowToast()
        {
            CloseToast();
            try
            {
                ToastHandler.CreateToast();
            }
            catch (Exception)
            {}
        }

        public static void CloseToast()
        {
            try
            {
                ToastHandler.CloseToast();
            }
            catch (Exception )
            {}
        }

        public static int Initialize()
        {
            try
            {
                if(ToastHandler.AddAppIDToShorcut())
                    return 0;
            }
            catch (Exception )
            {}
            return 1;
        }
    }
}
