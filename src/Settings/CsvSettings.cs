/*
 * Settings for CSV output. They extend the common type settings with an Excel conversion format
 * and a text separator, which are saved and loaded after the base values.
 */
using System;
using System.Xml;

namespace PelvaDex.Settings
{
    [Serializable()]
    public class CsvSettings : TypeSettings
    {
        /// <summary>
        /// Defaults are CSV format, a semicolon separator, no sub-documents and no merged sheets.
        /// </summary>
        public CsvSettings() : base()
        {
            ExcelConversionFormat = ExcelConversionFormats.Csv;
            ExcelTxtSeparator = ";";
            ExcelCreateSubDocuments = false;
            ExcelMergeSheets = false;
        }

        public ExcelConversionFormats ExcelConversionFormat { get; set; }
        public string ExcelTxtSeparator { get; set; }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            var nSettings = base.SaveToXml(xml);

            var xmlSaver = xml.CreateElement("ExcelConversionFormat");
            // The format is stored as its integer value, which LoadFromXml casts back to the enum.
            xmlSaver.InnerText = ((int)ExcelConversionFormat).ToString();
            nSettings.AppendChild(xmlSaver);

            xmlSaver = xml.CreateElement("ExcelTxtSeparator");
            xmlSaver.InnerText = ExcelTxtSeparator;
            nSettings.AppendChild(xmlSaver);

            return nSettings;

        }


        public override TypeSettings LoadFromXml(XmlNode xn, bool optional)
        {
            // Base values are loaded first, in the same order SaveToXml writes them.
            base.LoadFromXml(xn, optional);
            ExcelConversionFormat = (PelvaDex.Settings.ExcelConversionFormats)CECommon.SettingsLoader.LoadInteger(xn, "ExcelConversionFormat", optional);
            ExcelTxtSeparator = CECommon.SettingsLoader.LoadString(xn, "ExcelTxtSeparator", optional);
            return this;
        }
    }
}
