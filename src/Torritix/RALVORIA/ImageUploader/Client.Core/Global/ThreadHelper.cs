using System.Threading;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Global
{
    public static class ThreadHelper
    {
        /// <summary>
        /// A background thread (it does not keep the process alive) in the given apartment and
        /// with the UI culture of the caller; the caller starts it.
        /// </summary>
        public static Thread CreateThread(ThreadStart start, ApartmentState apartment = ApartmentState.MTA)
        {
            var thread = new Thread(start)
            {
                IsBackground = true,
                CurrentCulture = Thread.CurrentThread.CurrentCulture,
                CurrentUICulture = Thread.CurrentThread.CurrentUICulture
            };
            if (System.OperatingSystem.IsWindows())
                thread.SetApartmentState(apartment);
            return thread;
        }
    }
}
