using System.Configuration;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Configuration
{
    /// <summary>
    /// Page where users reset their password; {0} is the country code, {1} the two-letter language.
    /// Set by appSettings "ForgotPasswordUrl", else the page of the upload service.
    /// </summary>
    public static class ForgotPasswordUrl
    {
        public static string Url
        {
            get
            {
                return ConfigurationManager.AppSettings["ForgotPasswordUrl"]
                    ?? ServiceAddress.Url + "account/forgotpassword?country={0}&lang={1}";
            }
        }
    }
}
