namespace Torritix.RALVORIA.ImageUploader.Client.Core.Gateway.Settings
{
    /// <summary>
    /// Settings kept on the server, read by key.
    /// </summary>
    public interface ISettingsGateway
    {
        T GetSettings<T>(string key);

        T GetSettings<T>(string key, T defaultValue);
    }
}
