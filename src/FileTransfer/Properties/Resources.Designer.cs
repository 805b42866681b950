namespace FileTransfer.Properties
{
    /// <summary>
    /// 强类型资源类（Properties/Resources.resx）
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("FileTransfer.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }
    }
}
