namespace PelvaDex
{
    /// <summary>
    /// File types a conversion profile applies to. Values are written to XML as integers, so add
    /// new members only at the end. The extension members are the folded extensions ConvertFile
    /// parses (TIFF as TIF, JPEG as JPG, HTM as HTML).
    /// </summary>
    public enum SupportedFileFormats
    {
        PDF,
        PDFNONE,
        PDFSIGNED,
        PDFENCRY,
        UNKNOWN,
        OTHER,
        JPEG,
        JPG,
        TIF,
        PNG,
        BMP,
        GIF,
        HEIC,
        DOC,
        DOCX,
        RTF,
        ODT,
        TXT,
        XML,
        HTML,
        XLS,
        XLSX,
        ODS,
        CSV,
        PPT,
        PPTX,
        ODP,
        DWG,
        DXF
    }

    // The member names of each family are the extensions its conversion branch handles.
    public enum SupportedFileFormatsWord { DOC, DOCX, RTF, ODT, TXT, XML, HTML }
    public enum SupportedFileFormatsExcel { XLS, XLSX, ODS, CSV }
    public enum SupportedFileFormatsPowerPoint { PPT, PPTX, ODP }
    public enum SupportedFileFormatsCad { DWG, DXF }
    public enum SupportedFileFormatsImages { JPG, TIF, PNG, BMP, GIF, HEIC }
}
