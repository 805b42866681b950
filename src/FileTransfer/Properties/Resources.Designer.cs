namespace FileTransfer.Properties
{
    /// <summary>
    /// 项目资源类（ScheduledForm引用此命名空间）
    /// </summary>
    internal class Resources
    {
    }
}
