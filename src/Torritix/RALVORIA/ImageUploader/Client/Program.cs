/*
 * Process entry point that starts ApplicationLoader. Any exception escaping the application
 * becomes a logged error with a code and a resource-based message box, and then Main returns.
 */
using System;
using Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using System.Windows;
using Torritix.RALVORIA.ImageUploader.Client.Properties;

namespace Torritix.RALVORIA.ImageUploader.Client
{
    class Program
    {
        /// <summary>
        /// Launches application.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        [STAThread]
		public static void Main(string[] args)
		{
			// Catch clauses are tried top to bottom, so the WCF and Hybir clauses must stay above
			// the general Exception clause. Each one logs its own code (4000, 2000 or 1000) before
			// showing its message.
			try
			{
				var loader = new ApplicationLoader();
                // Run blocks for the application's whole life, so these handlers see exceptions
                // from startup and anything else that propagates out of it.
                loader.Run(args);
			}
        	catch (WCFServiceException generalException)
            {
            	InternalLogger.LogError("Application", 4000, "Unknown WCF Error", generalException);
            	MessageBox.Show(Resources.c_Program_WcfGenericError, Resources.c_Program_WcfGenericErrorCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
			catch (HybirException hybirException)
			{
				InternalLogger.LogError("Application", 2000, "Unknown Hybir Error", hybirException);
				MessageBox.Show(Resources.c_Program_HybirGenericError, Resources.c_Program_HybirGenericErrorCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			catch (Exception ex)
			{
				InternalLogger.LogError("Application", 1000, "Unknown Error", ex);
				MessageBox.Show(Resources.c_Program_GenericError, Resources.c_Program_GenericErrorCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}
	}
}
