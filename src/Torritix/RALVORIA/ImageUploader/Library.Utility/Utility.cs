namespace Torritix.RALVORIA.ImageUploader.Library.Utility
{
    public interface IUtility
    {
        DiskPart DiskPart { get; }
    }

    /// <summary>
    /// The Windows tools one image file needs: its WIM accessor and the diskpart scripting of the
    /// VHD it is applied to.
    /// </summary>
    public class Utility : IUtility
    {
        private readonly string _wimFile;
        private readonly string _tempPath;
        private IWimAccessor _wimAccessor;

        /// <param name="wimFile">The WIM (or first .swm); null when only the VHD is used.</param>
        /// <param name="tempPath">Temp folder of the imaging API and of the diskpart scripts.</param>
        /// <param name="vhdFile">The VHD to create or attach; empty when only the WIM is used.</param>
        /// <param name="diskInformation">The partitions to lay out on the VHD.</param>
        public Utility(string wimFile, string tempPath, string vhdFile, DiskInformation diskInformation)
        {
            _wimFile = wimFile;
            _tempPath = tempPath;
            DiskPart = new DiskPart(vhdFile, diskInformation) { ScriptFilePath = tempPath };
        }

        /// <summary>
        /// Opens the WIM on first use.
        /// </summary>
        public IWimAccessor WimAccessor
        {
            get { return _wimAccessor ?? (_wimAccessor = new WimAccessor(_wimFile, _tempPath)); }
        }

        public DiskPart DiskPart { get; private set; }
    }
}
