// Stand-in for Aspose.Imaging: only the TIFF compression enum that the settings map names to.
namespace Aspose.Imaging.FileFormats.Tiff.Enums
{
    public enum TiffCompressions
    {
        None,
        CcittRle,
        CcittFax3,
        CcittFax4,
        Lzw
    }
}
