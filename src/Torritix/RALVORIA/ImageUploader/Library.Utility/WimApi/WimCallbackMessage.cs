namespace Torritix.RALVORIA.ImageUploader.Library.Utility.WimApi
{
    /// <summary>
    /// Message ids wimgapi.dll passes to a message callback (WIM_MSG_* of wimgapi.h).
    /// </summary>
    public enum WimCallbackMessage
    {
        WIM_MSG = 0x9476,
        WIM_MSG_TEXT = WIM_MSG + 1,
        WIM_MSG_PROGRESS = WIM_MSG + 2,
        WIM_MSG_PROCESS = WIM_MSG + 3,
        WIM_MSG_SCANNING = WIM_MSG + 4,
        WIM_MSG_ERROR = WIM_MSG + 9,
        WIM_MSG_ALIGNMENT = WIM_MSG + 10,
        WIM_MSG_RETRY = WIM_MSG + 11,
        WIM_MSG_FILEINFO = WIM_MSG + 13,
        WIM_MSG_WARNING = WIM_MSG + 15,
        WIM_MSG_CHK_PROCESS = WIM_MSG + 16
    }
}
