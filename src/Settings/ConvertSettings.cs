/*
 * Holds a conversion profile made of a general ConvertTypeSettings block, optional per-file-format
 * overrides and the list of selected file formats. Lookups by file format return the matching
 * override or fall back to the general block. SaveToXml writes the selected formats as a
 * semicolon-joined list of enum integers, then the general block, then each override, and
 * LoadFromXml reads them back into the existing lists. Each ConvertTypeSettings holds one
 * TypeSettings object that its ConversionFormat setter rebuilds. The profile's store, restore and
 * id-replacement methods forward to each of those objects and skip the null ones.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using Interop.FREngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace PelvaDex.Settings
{
    [Serializable]
    public class ConvertSettings : SettingsProfile
    {
        #region Properties

        /// <summary>
        /// Both lists start empty, so until an override is added every file format resolves to
        /// GeneralSettings.
        /// </summary>
        public ConvertSettings()
        {
            SelectedFileFormats = new List<SupportedFileFormats>();
            
            SpecificSettings = new List<ConvertTypeSettings>();
            GeneralSettings = new ConvertTypeSettings();
        }

        public ConvertTypeSettings GeneralSettings { get; set; }
        public List<ConvertTypeSettings> SpecificSettings { get; set; }
        public List<SupportedFileFormats> SelectedFileFormats { get; set; }
        public SupportedFileFormats ActiveFileFormat { get; set; }
        /// <summary>
        /// Computed on every read from ActiveFileFormat, so it follows later changes to the
        /// overrides without being reset.
        /// </summary>
        public ConvertTypeSettings ActiveSettings { get { return GetConvertTypeSettings(ActiveFileFormat); } }

        #endregion

        #region Functions and subroutines

        /// <summary>
        /// The first override whose FileFormat matches wins. With an override only for format X, X
        /// gets that override and every other format gets GeneralSettings.
        /// </summary>
        public ConvertTypeSettings GetConvertTypeSettings(SupportedFileFormats fileFormat)
        {
            var p = SpecificSettings.FirstOrDefault(p => p.FileFormat == fileFormat);
            if (p == null)
                return GeneralSettings;

            return p;
        }

        /// <summary>
        /// Unlike GetConvertTypeSettings, this returns null when the format has no override.
        /// </summary>
        public ConvertTypeSettings GetSpecificSettings(SupportedFileFormats fileFormat)
        {
            return SpecificSettings.FirstOrDefault(p => p.FileFormat == fileFormat);
        }

        public bool IsSpecificSettings(SupportedFileFormats fileFormat)
        {
            return SpecificSettings.FirstOrDefault(p => p.FileFormat == fileFormat) != null;
        }

        /// <summary>
        /// There is no duplicate check, so adding the same format twice creates two entries and
        /// lookups see only the first. The new entry starts as PDF with fresh PdfSettings from its
        /// constructor.
        /// </summary>
        public void AddSpecificSettings(SupportedFileFormats fileFormat)
        {
            SpecificSettings.Add(new ConvertTypeSettings { FileFormat = fileFormat });
        }

        public void RemoveSpecificSettings(SupportedFileFormats fileFormat)
        {
            // First throws InvalidOperationException when the format has no override, and only the
            // first matching entry is removed.
            SpecificSettings.Remove(SpecificSettings.First(p => p.FileFormat == fileFormat));
        }

        #endregion

        #region ISettingsClass

        /// <summary>
        /// The root element is named after the runtime full type name, and the base profile data is
        /// written into it before the conversion data.
        /// </summary>
        public override XmlElement SaveToXml(XmlDocument xml)
        {
            var xn = xml.CreateElement(this.GetType().FullName);
            xn = SaveBaseToXml(xml, xn);

            var sff = xml.CreateElement("SelectedFileFormats");
            // Formats with values 2 and 5 give "2;5", and an empty list gives empty text.
            sff.InnerText = string.Join(";", this.SelectedFileFormats.Select(p => (int)p));
            xn.AppendChild(sff);

            XmlNode s = xml.CreateElement("GeneralSettings");
            s.AppendChild(this.GeneralSettings.SaveToXml(xml));
            xn.AppendChild(s);

            XmlNode sp = xml.CreateElement("SpecificSettings");
            foreach (var cts in SpecificSettings)
            {
                sp.AppendChild(cts.SaveToXml(xml));
            }
            xn.AppendChild(sp);

            return xn;
        }

        /// <summary>
        /// The lists are cleared and refilled rather than replaced, while GeneralSettings is
        /// replaced by a new instance before loading.
        /// </summary>
        public override ISettingsObject LoadFromXml(XmlNode xn, bool optional)
        {
            LoadBaseToXml(xn);

            GeneralSettings = new ConvertTypeSettings();
            GeneralSettings.LoadFromXml(xn.SelectSingleNode(@"GeneralSettings/ConvertTypeSettings"), optional);

            SpecificSettings.Clear();
            foreach (XmlNode xls in xn.SelectNodes(@"SpecificSettings/ConvertTypeSettings"))
            {
                SpecificSettings.Add(new ConvertTypeSettings().LoadFromXml(xls, optional));
            }

            SelectedFileFormats.Clear();

            // RemoveEmptyEntries makes empty text yield no formats and turns "2;;5" into 2 and 5.
            // int.Parse throws on a non-numeric entry, and the cast accepts integers that no enum
            // member defines.
            foreach (var p in SettingsLoader.LoadString(xn, "SelectedFileFormats", optional).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                SelectedFileFormats.Add((SupportedFileFormats)int.Parse(p));
            }

            return this;
        }

        public void LoadProfilesToObject()
        {
            GeneralSettings.LoadProfilesToObject();
            SpecificSettings.ForEach(p =>
            {
                p.LoadProfilesToObject();
            });
        }

        public override List<ValidateResult> Validate()
        {
            var results = new List<ValidateResult>();

            results.AddRange(GeneralSettings.Validate(null));
            SpecificSettings.ForEach(p =>
            {
                results.AddRange(p.Validate(null));
            });

            // This uses the effective settings for OTHER. With no override for OTHER, the general
            // block itself must be SCRIPT to pass.
            if (SelectedFileFormats.Contains(SupportedFileFormats.OTHER) && GetConvertTypeSettings(SupportedFileFormats.OTHER).ConversionFormat != ConversionFormats.SCRIPT)
            {
                results.Add(new ValidateResult("File type 'Other' can only be used with a script conversion", ValidateResult.Weights.FATAL));
            }

            return results;
        }

        /// <summary>
        /// An entry whose ActiveTypeSettings is null, as after ConversionFormat NONE, is skipped
        /// here and in the three methods below.
        /// </summary>
        public override void StoreItems()
        {
            GeneralSettings.ActiveTypeSettings?.StoreItems();
            foreach (var s in SpecificSettings)
                s.ActiveTypeSettings?.StoreItems();
        }

        public override void UnStoreItems()
        {
            GeneralSettings.ActiveTypeSettings?.UnStoreItems();
            foreach (var s in SpecificSettings)
                s.ActiveTypeSettings?.UnStoreItems();
        }

        public override void UpdateFromStored(CECommon.RulePasteLogic logic)
        {
            GeneralSettings.ActiveTypeSettings?.UpdateFromStored(logic);
            foreach (var p in SpecificSettings)
                p.ActiveTypeSettings?.UpdateFromStored(logic);
        }

        public override void ReplaceProfileId(Guid oldId, Guid newId)
        {
            GeneralSettings.ActiveTypeSettings?.ReplaceProfileId(oldId, newId);
            foreach (var s in SpecificSettings)
                s.ActiveTypeSettings?.ReplaceProfileId(oldId, newId);
        }

        #endregion
    }

    /// <summary>
    /// One conversion target for a file format, together with the type-specific options object that
    /// matches its ConversionFormat.
    /// </summary>
    [Serializable]
    public class ConvertTypeSettings : IValidate
    {
        private SupportedFileFormats fileFormat;
        private ConversionFormats conversionFormat;

        public ConvertTypeSettings()
        {
            // The setter already creates a PdfSettings, and the next line assigns another fresh
            // one, so a new instance starts with default PDF options.
            ConversionFormat = ConversionFormats.PDF;
            ActiveTypeSettings = new PdfSettings();
        }

        public SupportedFileFormats FileFormat { get { return fileFormat; } set { this.fileFormat = value; } }
        public ConversionFormats ConversionFormat
        {
            get { return conversionFormat; }
            // Every assignment, even of the current value, discards the existing
            // ActiveTypeSettings and installs new defaults, so options must be set after the
            // format. The field is updated before the switch, so an undefined value throws but
            // leaves that value stored.
            set
            {
                conversionFormat = value;
                switch (conversionFormat)
                {
                    case ConversionFormats.NONE:
                        ActiveTypeSettings = null;
                        break;
                    case ConversionFormats.JPEG:
                        ActiveTypeSettings = new JpegSettings();
                        break;
                    case ConversionFormats.PDF:
                        ActiveTypeSettings = new PdfSettings();
                        break;
                    case ConversionFormats.TIF:
                        ActiveTypeSettings = new TifSettings();
                        break;
                    case ConversionFormats.CSV:
                        ActiveTypeSettings = new CsvSettings();
                        break;
                    case ConversionFormats.SCRIPT:
                        ActiveTypeSettings = new ScriptSettings();
                        break;
                    default:
                        throw new Exception("Conversionformat '" + ConversionFormat.ToString() + "' not supported");
                }
            }
        }
        public TypeSettings ActiveTypeSettings { get; set; }

        #region ISettingsClass

        /// <summary>
        /// Both formats are written as their enum integers, and the type-options element is
        /// appended only when ActiveTypeSettings is not null.
        /// </summary>
        public XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = xml.CreateElement("ConvertTypeSettings");

            XmlElement eFileFormat = xml.CreateElement("FileFormat");
            eFileFormat.InnerText = ((int)this.FileFormat).ToString();
            xn.AppendChild(eFileFormat);

            eFileFormat = xml.CreateElement("ConversionFormat");
            eFileFormat.InnerText = ((int)this.ConversionFormat).ToString();
            xn.AppendChild(eFileFormat);

            if (ActiveTypeSettings != null)
            {
                xn.AppendChild(ActiveTypeSettings.SaveToXml(xml));
            }

            return xn;
        }

        /// <summary>
        /// ConversionFormat must be set before the options are loaded, because its setter replaces
        /// ActiveTypeSettings and would discard anything loaded earlier. With NONE nothing further
        /// is read.
        /// </summary>
        public ConvertTypeSettings LoadFromXml(XmlNode xn, bool optional)
        {
            FileFormat = (SupportedFileFormats)CECommon.SettingsLoader.LoadInteger(xn, "FileFormat", optional);
            ConversionFormat = (ConversionFormats)CECommon.SettingsLoader.LoadInteger(xn, "ConversionFormat", optional);

            if (ActiveTypeSettings != null)
            {
                ActiveTypeSettings.LoadFromXml(xn.SelectSingleNode("TypeSettings"), optional);
            }

            return this;
        }

        public virtual List<ValidateResult> Validate(List<Guid> parentIds)
        {
            var results = new List<ValidateResult>();
            // When ActiveTypeSettings is null (NONE), validation yields an empty list.
            var typeResults = ActiveTypeSettings?.Validate(null);
            if (typeResults != null)
                results.AddRange(typeResults);
            return results;
        }

        public void LoadProfilesToObject()
        {
            ActiveTypeSettings?.LoadProfilesToObject();
        }

        /// <summary>
        /// Returns 1 when the active options are ScriptSettings whose class name matches
        /// case-insensitively, and 0 otherwise, including for every non-script format.
        /// </summary>
        public int HasScript(string scriptClass)
        {
            var p = this.ActiveTypeSettings as ScriptSettings;
            if (p != null)
            {
                if (p.ScriptClass.Equals(scriptClass, StringComparison.InvariantCultureIgnoreCase))
                {
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Renames only on a case-insensitive match and does nothing for non-script formats.
        /// </summary>
        public void ReplaceScript(string oldName, string newName)
        {
            var p = this.ActiveTypeSettings as ScriptSettings;
            if (p != null)
            {
                if (p.ScriptClass.Equals(oldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    p.ScriptClass = newName;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// PDF, TIF and CSV are fixed at 0 to 2, and NONE, JPEG and SCRIPT follow as 3, 4 and 5. These
    /// integers are what the XML stores, so reordering the members changes how saved profiles load.
    /// </summary>
    public enum ConversionFormats
    {
        PDF = 0,
        TIF = 1,
        CSV = 2,
        NONE,
        JPEG,
        SCRIPT
    };

    public enum ExcelConversionFormats
    {
        None,
        Csv,
        Txt
    };

    public enum ScalingFormats
    {
        Auto,
        Letter,
        Legal,
        A3,
        A4,
        A5,
        Disabled
    }
}
