using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Library.Gateway;
using System;

namespace Torritix.RALVORIA.ImageUploader.Client.Helpers
{
    ///<summary>
    ///Simple class to make encapsulate a "Callee" pattern that wraps
    ///ProjectGateway methods and ensures InvalidClientAccessException
    ///and InvalidSessionException don't get silenced.
    ///</summary>
    public class ProjectGatewayMethod
    {
        /// <summary>
        /// Encapsulate ProjectGateway method invocation and always
        /// pass InvalidClientAccessException and InvalidSessionException
        /// if they occur.
        /// </summary>
        public static void Execute(Func<ProjectData, bool> action,
            Type expectedExceptionType, int attempt = 0)
        {
            // attempt counts calls made; starting from 0, the action runs at most three times
            // before the last exception reaches the caller.
            try
            {
                attempt++;

                // action returns a boolean status. If false,
                // something unexpected occurred.
                if (!action(null))
                {
                    // A false status becomes a plain Exception, so it is retried unless
                    // expectedExceptionType is Exception itself.
                    throw new Exception("Project update call returned a failed status.");
                }
            }
            catch (Exception ex)
            {
                // Exact type comparison: subclasses of these two exceptions are not matched here
                // and take the retry path.
                if (ex.GetType() == typeof(InvalidClientAccessException))
                {
                    InternalLogger.LogError("SendUpdate", 5001,
                    "Updated not successful due to an invalid session.", ex);

                    throw;
                }

                if (ex.GetType() == typeof(InvalidSessionException))
                {
                    InternalLogger.LogError("SendUpdate", 5002,
                        "Updated not successful due to an expired session.", ex);

                    throw;
                }

                // The expected exception type is never retried; it goes straight back to the
                // caller.
                if (attempt > 2 || ex.GetType() == expectedExceptionType)
                    throw;

                InternalLogger.LogError("ProjectGatewayMethod.Execute", 4005,
                    "Error invoking execute action.", ex);

                // Recursion carries the updated count, so the next call's own catch decides
                // whether to stop.
                Execute(action, expectedExceptionType, attempt);
            }

        }
    }
}
