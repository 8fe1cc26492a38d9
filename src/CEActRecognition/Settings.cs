/*
 * Settings types for recognition. The OCR profile round-trips through XML but keeps only the
 * searchable page range, held in its region object. AbbyyPdfExportSettings is a plain options bag
 * for searchable-PDF export; it is not a profile and has no XML form.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Xml;

namespace CEActRecognition.Settings
{
    /// <summary>
    /// The recognition profile; the conversion reads only the region of pages made searchable.
    /// </summary>
    [Serializable]
    public class OcrSettings : SettingsProfile
    {
        /// <summary>
        /// This is initialised so Region is never null after construction; LoadFromXml writes into
        /// this object and does not replace it.
        /// </summary>
        public OcrRegion Region { get; set; } = new OcrRegion();

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = SaveBaseToXml(xml, xml.CreateElement(GetType().FullName));
            XmlElement e = xml.CreateElement("SearchablePages");
            e.InnerText = Region.SearchablePages;
            xn.AppendChild(e);
            return xn;
        }

        public override ISettingsObject LoadFromXml(XmlNode xn, bool optional)
        {
            LoadBaseToXml(xn);
            // When the element is missing and optional is set, LoadString returns "", so the range
            // becomes empty rather than keeping "1-N".
            Region.SearchablePages = SettingsLoader.LoadString(xn, "SearchablePages", optional);
            return this;
        }
    }

    /// <summary>
    /// It is marked Serializable because OcrSettings holds one, and the binary serialisation in
    /// ObjectCopier needs every object in the graph to be serializable.
    /// </summary>
    [Serializable]
    public class OcrRegion
    {
        /// <summary>
        /// Pages to recognise, as "first-last"; "1-N" is every page.
        /// </summary>
        public string SearchablePages { get; set; } = "1-N";
    }

    /// <summary>
    /// The options of one searchable-PDF export by the OCR engine.
    /// </summary>
    public class AbbyyPdfExportSettings
    {
        /// <summary>
        /// This class is not a SettingsProfile and not Serializable, so it has no Id to be linked
        /// by, no XML round trip and cannot go through ObjectCopier.
        /// </summary>
        public int ColorMode { get; set; }
        public int MRCMode { get; set; }
        public int ExportMode { get; set; }
        public int Scenario { get; set; }
        public int ScenarioLargeImage { get; set; }
        public int PdfCompliance { get; set; }
        public int JpegQuality { get; set; }
        public int JpegQualityLargeImage { get; set; }
        /// <summary>
        /// OcrEngineAbbyy.ExportPdfDocument renders at this resolution, and a value of 0 or less
        /// makes it use 300 dpi.
        /// </summary>
        public int Resolution { get; set; }
        public int ResolutionLargeImage { get; set; }
        public int ColorPictureFormat { get; set; }
        public int ColorPictureFormatLargeImage { get; set; }
        public int BwPictureFormat { get; set; }
        public int BwPictureFormatLargeImage { get; set; }
        public bool PreventTextPdfRegeneration { get; set; }
        public bool IsForcePdfRegenerationOnGenerated { get; set; }
        public bool IsAlternativeExport { get; set; }
        public bool IsAlternativeLargeImage { get; set; }
        public bool IsPdfUACompliance { get; set; }
    }
}
