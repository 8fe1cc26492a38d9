/*
 * Holds how a PDF is written, and saves and loads it as XML alongside the base compression
 * settings. Because the type setter discards the type settings, the constructor and LoadFromXml
 * both set the type first. LoadFromXml then fills in the compliance format and, for the OCR-engine
 * type, the resolution, so an OCR profile or other option set earlier is lost on load. SaveToXml
 * appends three child elements that hold enum values as integers.
 */
using CEActRecognition.Settings;
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Xml;

namespace PelvaDex.Settings
{
    /// <summary>
    /// Saved and loaded as its integer value, so member order is the stored format: Pdf is 0 and
    /// ABBYY is 1.
    /// </summary>
    public enum PdfExportTypes
    {
        Pdf,
        ABBYY
    }

    /// <summary>
    /// Also stored as integers: NONE is 0, PDF_A_1a is 1 and PDF_A_1b is 2.
    /// </summary>
    public enum PdfComplianceFormats
    {
        NONE,
        PDF_A_1a,
        PDF_A_1b
    }

    /// <summary>
    /// How a PDF is written: standard (optionally PDF/A) or exported through the OCR engine.
    /// Setting PdfExportType replaces PdfExportTypeSettings with a fresh instance of that type.
    /// </summary>
    [Serializable]
    public class PdfExportSettings : BaseCompressionSettings
    {
        private PdfExportTypes pdfExportType;

        public PdfExportSettings()
        {
            // Going through the setter means PdfExportTypeSettings is never null after
            // construction, which SaveToXml and LoadFromXml rely on.
            PdfExportType = PdfExportTypes.Pdf;
        }

        public PdfExportTypes PdfExportType
        {
            get { return pdfExportType; }
            set
            {
                pdfExportType = value;
                // Every value other than ABBYY gets standard settings, including an unknown
                // integer cast from XML such as 7.
                PdfExportTypeSettings = value == PdfExportTypes.ABBYY ? (PdfExportTypeSettings)new PdfExportTypeAbbyySettings() : new PdfExportTypeStandardSettings();
            }
        }

        public PdfExportTypeSettings PdfExportTypeSettings { get; set; }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = base.SaveToXml(xml);
            // Resolution exists only on the OCR-engine settings. For standard settings the
            // null-conditional gives null, which is written as an empty element, so all three
            // elements are always present.
            foreach (var value in new[] { ("PdfExportType", ((int)PdfExportType).ToString()), ("PdfComplianceFormat", ((int)PdfExportTypeSettings.PdfComplianceFormat).ToString()), ("Resolution", (PdfExportTypeSettings as PdfExportTypeAbbyySettings)?.Resolution.ToString()) })
            {
                XmlElement e = xml.CreateElement(value.Item1);
                e.InnerText = value.Item2 ?? "";
                xn.AppendChild(e);
            }
            return xn;
        }

        public override ISettingsObject LoadFromXml(XmlNode xn, bool optional)
        {
            base.LoadFromXml(xn, optional);
            PdfExportType = (PdfExportTypes)SettingsLoader.LoadInteger(xn, "PdfExportType", optional);
            PdfExportTypeSettings.PdfComplianceFormat = (PdfComplianceFormats)SettingsLoader.LoadInteger(xn, "PdfComplianceFormat", optional);
            if (PdfExportTypeSettings is PdfExportTypeAbbyySettings abbyy)
            {
                // Read with optional set to true whatever the caller passed.
                abbyy.Resolution = SettingsLoader.LoadInteger(xn, "Resolution", true);
            }
            return this;
        }
    }

    [Serializable]
    public abstract class PdfExportTypeSettings
    {
        public PdfComplianceFormats PdfComplianceFormat { get; set; }
        public SettingsProfile OcrSettings { get; set; } = new OcrSettings();
    }

    [Serializable]
    public class PdfExportTypeStandardSettings : PdfExportTypeSettings
    {
        /// <summary>
        /// The Aspose.Pdf format of the compliance; read only when a PDF/A compliance is set.
        /// </summary>
        public Aspose.Pdf.PdfFormat PdfComplianceFormatAspose
        {
            // NONE, like any value other than PDF_A_1a, gives PDF_A_1B.
            get { return PdfComplianceFormat == PdfComplianceFormats.PDF_A_1a ? Aspose.Pdf.PdfFormat.PDF_A_1A : Aspose.Pdf.PdfFormat.PDF_A_1B; }
        }
    }

    /// <summary>
    /// The OCR engine's PDF export options, copied one to one into AbbyyPdfExportSettings.
    /// </summary>
    [Serializable]
    public class PdfExportTypeAbbyySettings : PdfExportTypeSettings
    {
        public int ColorModeAbbyy { get; set; }
        public int MrcModeAbbyy { get; set; }
        public int ExportModeAbbyy { get; set; }
        public int ScenarioAbbyy { get; set; }
        public int ScenarioAbbyyLargeImage { get; set; }
        public int PdfComplianceFormatAbbyy { get; set; }
        public int JpegQuality { get; set; }
        public int JpegQualityLargeImage { get; set; }
        /// <summary>
        /// This is the only member of this class that the XML methods carry. After LoadFromXml
        /// every other property here holds its default of 0 or false, because the settings object
        /// is new.
        /// </summary>
        public int Resolution { get; set; }
        public int ResolutionLargeImage { get; set; }
        public int ColorPictureFormatAbbyy { get; set; }
        public int ColorPictureFormatAbbyyLargeImage { get; set; }
        public int BwPictureFormatAbbyy { get; set; }
        public int BwPictureFormatAbbyyLargeImage { get; set; }
        public bool PreventTextPdfRegeneration { get; set; }
        public bool IsForcePdfRegenerationOnGenerated { get; set; }
        public bool IsAlternativeExport { get; set; }
        public bool IsAlternativeLargeImage { get; set; }
        public bool IsPdfUACompliance { get; set; }
    }
}
