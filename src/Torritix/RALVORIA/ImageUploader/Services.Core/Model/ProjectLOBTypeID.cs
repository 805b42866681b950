namespace Torritix.RALVORIA.ImageUploader.Services.Core.Model
{
    /// <summary>
    /// Product line of a project. The client parses its LOBType names into this enum.
    /// </summary>
    public enum ProjectLOBTypeID
    {
        None,
        Desktop,
        Notebook,
        AllinOne,
        ESSD
    }
}
