using System;
using System.Threading;
using Xamarin.Forms;

namespace Care_Logger.Views
{
    /// <summary>
    /// Inactivity time-out. While a user is logged in and the time-out setting is above zero, a
    /// user idle for longer than App.mp.m_nTimeOut seconds gets main.ip.m_bLogOut set; the next
    /// activity (main.ActivityOccurred) then returns to the start page.
    /// </summary>
    public class Waiter
    {
        static int m_nRunning = 0;

        /// <summary>
        /// Called at login: the idle time counts from now.
        /// </summary>
        public static void start()
        {
            if (main.ip != null)
                main.ip.m_dtLastAction = DateTime.Now;
        }

        /// <summary>
        /// The checking loop. Every main page starts it; only the first call loops.
        /// </summary>
        public static void run()
        {
            if (Interlocked.Exchange(ref m_nRunning, 1) == 1)
                return;
            while (true)
            {
                Thread.Sleep(1000);
                main ip = main.ip;
                if (ip == null || App.mp == null || App.mp.m_nLoginID == 0 || App.mp.m_nTimeOut <= 0 || ip.m_bLogOut)
                    continue;
                if ((DateTime.Now - ip.m_dtLastAction).TotalSeconds > App.mp.m_nTimeOut)
                    Device.BeginInvokeOnMainThread(() => ip.m_bLogOut = true);
            }
        }
    }
}
