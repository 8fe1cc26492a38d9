/*
 * Base class for the per-output-type settings. It holds the Excel conversion options, password
 * lists for PDF, Excel, Word and PowerPoint, and the ids of the image cleanup and compression
 * profiles. Subclasses extend SaveToXml and LoadFromXml by calling the base first and then adding
 * their own elements under the same element. Referenced profiles are resolved through static
 * events that a host attaches, with stored copies as a fallback. Copy and paste runs StoreItems
 * and then UpdateFromStored, UnStoreItems clears the collected profiles, and ReplaceProfileId
 * rewrites ids when a profile is swapped.
 */
using CEActImageCleanup.Settings;
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Collections.Generic;
using System.Xml;
using static CECommon.Global;
using System.Linq;

namespace PelvaDex.Settings
{
    /// <summary>
    /// XmlInclude lets XmlSerializer handle each listed subclass when serializing through this base
    /// type.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(PdfSettings))]
    [System.Xml.Serialization.XmlInclude(typeof(JpegSettings))]
    [System.Xml.Serialization.XmlInclude(typeof(TifSettings))]
    [System.Xml.Serialization.XmlInclude(typeof(CsvSettings))]
    [System.Xml.Serialization.XmlInclude(typeof(ScriptSettings))]

    public abstract class TypeSettings : IValidate, IItemsCopyPaste
    {
        //STATIC
        public static event Func<Guid, CleanupSettings> GetImageCleanupSettings;
        /// <summary>
        /// Paste hooks: AddProfileGlobal receives each stored profile with true for Rename and
        /// false for Skip, and ReplaceProfileGlobal receives each profile for Replace.
        /// </summary>
        public static event Action<SettingsProfile, bool> AddProfileGlobal; 
        public static event Action<SettingsProfile> ReplaceProfileGlobal;
    

        /// <summary>
        /// The Excel options are saved and loaded by SaveToXml and LoadFromXml, and the scaling
        /// format is written as its integer value.
        /// </summary>
        public ScalingFormats ExcelScalingFormat { get; set; }
        public bool ExcelAutofitColumns { get; set; }
        public bool ExcelDeleteBlankColumns { get; set; }
        public bool ExcelMergeSheets { get; set; }
        public bool ExcelCreateSubDocuments { get; set; }
        public int ExcelThrowErrorBelowA3Scale { get; set; }
        public int ExcelThrowErrorOnMaxPages { get; set; }
        public bool XmlUblToImage { get; set; }

        /// <summary>
        /// Each list holds at least one entry after construction or loading, and that entry is an
        /// empty string when no password is set.
        /// </summary>
        public List<string> PdfPassWords { get; set; }
        public List<string> ExcelPassWords { get; set; }
        public List<string> WordPassWords { get; set; }
        public List<string> PptPassWords { get; set; }

        #region Support things
        /// <summary>
        /// Maps the Excel scaling format to the Aspose.Cells paper size; for example, A3 gives
        /// PaperA3. Any value outside the five listed formats throws.
        /// </summary>
        public Aspose.Cells.PaperSizeType ScalingFormatAsposeCells
        {
            get
            {
                Aspose.Cells.PaperSizeType size;
                switch (ExcelScalingFormat)
                {
                    case ScalingFormats.A4: size = Aspose.Cells.PaperSizeType.PaperA4; break;
                    case ScalingFormats.A3: size = Aspose.Cells.PaperSizeType.PaperA3; break;
                    case ScalingFormats.A5: size = Aspose.Cells.PaperSizeType.PaperA5; break;
                    case ScalingFormats.Letter: size = Aspose.Cells.PaperSizeType.PaperLetter; break;
                    case ScalingFormats.Legal: size = Aspose.Cells.PaperSizeType.PaperLegal; break;
                    default: throw new Exception("Invalid ScalingFormatAsposeCells");
                }

                return size;
            }
        }
        #endregion

        //CompressionSettings
        public BaseCompressionSettings CompressionSettingsStored { get; set; }
        /// <summary>
        /// Backing field used by overrides of CompressionSettingsId and by ReplaceProfileId. The
        /// base CompressionSettingsId is an auto-property with its own storage, so this field
        /// tracks the id only where a subclass reads and writes it.
        /// </summary>
        protected Guid compressionSettingsId;
        public virtual Guid CompressionSettingsId { get; set; }
        /// <summary>
        /// The base class has no compression profile and returns null; TifSettings overrides this
        /// with an event lookup.
        /// </summary>
        public virtual SettingsProfile CompressionSettings
        {
            get
            {
                return null;
            }
        }

        //ImageCleanupSettings
        public CleanupSettings ImageCleanupSettingsStored { get; set; }

        protected Guid imageCleanupSettingsId;
        public Guid ImageCleanupSettingsId
        {
            get
            {
                // An empty id is resolved by asking the GetImageCleanupSettings handler for
                // Guid.Empty and caching the returned profile's id. A null result leaves the id
                // empty, so the next read asks again.
                if (imageCleanupSettingsId == Guid.Empty)
                {
                    CleanupSettings settings = GetImageCleanupSettings(imageCleanupSettingsId);
                    imageCleanupSettingsId = settings == null ? Guid.Empty : settings.Id;
                }
                return imageCleanupSettingsId;
            }
            set
            {
                imageCleanupSettingsId = value;
            }
        }
        public virtual SettingsProfile ImageCleanupSettings 
        {
            get
            {
                // With a handler attached, the live profile for the current id is returned;
                // otherwise the copy captured by LoadProfilesToObject is used.
                if (GetImageCleanupSettings != null)
                    return GetImageCleanupSettings(imageCleanupSettingsId);

                return ImageCleanupSettingsStored; 
            }
        }

        public TypeSettings() 
        {
            // Starts each list with one empty entry, the same state LoadFromXml restores when
            // nothing is read.
            PdfPassWords = new List<string>() { "" };
            ExcelPassWords = new List<string>() { "" };
            WordPassWords = new List<string>() { "" };
            PptPassWords = new List<string>() { "" };
        }

        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            // Every subclass writes under this element name and adds its own children after these.
            XmlElement el = xml.CreateElement("TypeSettings");

            XmlElement xe = xml.CreateElement("ExcelScalingFormat");
            xe.InnerText = ((int)ExcelScalingFormat).ToString();
            el.AppendChild(xe);

            xe = xml.CreateElement("ExcelAutofitColumns");
            xe.InnerText = ExcelAutofitColumns.ToString();
            el.AppendChild(xe);

            xe = xml.CreateElement("ExcelDeleteBlankColumns");
            xe.InnerText = ExcelDeleteBlankColumns.ToString();
            el.AppendChild(xe);

            xe = xml.CreateElement("ExcelMergeSheets");
            xe.InnerText = ExcelMergeSheets.ToString();
            el.AppendChild(xe);

            xe = xml.CreateElement("ExcelCreateSubDocuments");
            xe.InnerText = ExcelCreateSubDocuments.ToString();
            el.AppendChild(xe);

            xe = xml.CreateElement("ExcelThrowErrorBelowA3Scale");
            xe.InnerText = ExcelThrowErrorBelowA3Scale.ToString();
            el.AppendChild(xe);

            xe = xml.CreateElement("ExcelThrowErrorOnMaxPages");
            xe.InnerText = ExcelThrowErrorOnMaxPages.ToString();
            el.AppendChild(xe);

            xe = xml.CreateElement("XmlUblToImage");
            xe.InnerText = XmlUblToImage.ToString();
            el.AppendChild(xe);

            xe = xml.CreateElement("CompressionSettingsId");
            // Both ids go through their getters, so an empty id may be resolved through a handler
            // before it is written.
            xe.InnerText = CompressionSettingsId.ToString();
            el.AppendChild(xe);

            xe = xml.CreateElement("ImageCleanupSettingsId");
            xe.InnerText = ImageCleanupSettingsId.ToString();
            el.AppendChild(xe);

            xe = xml.CreateElement("PdfPassWords");
            // The same key is derived again in LoadFromXml, and the two derivations must match for
            // saved passwords to decrypt.
            string passKey = PasswordEncryptor.GenerateAPassKey("PASSKEY_PLACEHOLDER"); //Fixed key
            foreach (string pwd in PdfPassWords)
            {
                // Entries are joined with ';' and no separator comes before the first non-empty
                // text, so ["", "a", "b"] gives "a;b". The joined string is then encrypted as one
                // value.
                xe.InnerText += ((string.IsNullOrEmpty(xe.InnerText) ? "" : ";") + pwd);
            }
            xe.InnerText = PasswordEncryptor.Encrypt(xe.InnerText, passKey);
            el.AppendChild(xe);

            // The Excel, Word and PowerPoint lists follow the same join and encrypt steps with the
            // same key.
            xe = xml.CreateElement("ExcelPassWords");
            foreach (string pwd in ExcelPassWords)
            {
                xe.InnerText += ((string.IsNullOrEmpty(xe.InnerText) ? "" : ";") + pwd);
            }
            xe.InnerText = PasswordEncryptor.Encrypt(xe.InnerText, passKey);
            el.AppendChild(xe);

            xe = xml.CreateElement("WordPassWords");
            foreach (string pwd in WordPassWords)
            {
                xe.InnerText += ((string.IsNullOrEmpty(xe.InnerText) ? "" : ";") + pwd);
            }
            xe.InnerText = PasswordEncryptor.Encrypt(xe.InnerText, passKey);
            el.AppendChild(xe);

            xe = xml.CreateElement("PptPassWords");
            foreach (string pwd in PptPassWords)
            {
                xe.InnerText += ((string.IsNullOrEmpty(xe.InnerText) ? "" : ";") + pwd);
            }
            xe.InnerText = PasswordEncryptor.Encrypt(xe.InnerText, passKey);
            el.AppendChild(xe);

            return el;
        }
        public virtual TypeSettings LoadFromXml(XmlNode xn, bool optional)
        {
            // An integer outside the listed formats is kept as it is and throws only when
            // ScalingFormatAsposeCells is read.
            ExcelScalingFormat = (ScalingFormats)SettingsLoader.LoadInteger(xn, "ExcelScalingFormat", optional);
            ExcelThrowErrorBelowA3Scale = SettingsLoader.LoadInteger(xn, "ExcelThrowErrorBelowA3Scale", optional);
            ExcelThrowErrorOnMaxPages = SettingsLoader.LoadInteger(xn, "ExcelThrowErrorOnMaxPages", optional);
            ExcelAutofitColumns = SettingsLoader.LoadBoolean(xn, "ExcelAutofitColumns", optional);
            ExcelDeleteBlankColumns = SettingsLoader.LoadBoolean(xn, "ExcelDeleteBlankColumns", optional);
            ExcelMergeSheets = SettingsLoader.LoadBoolean(xn, "ExcelMergeSheets", optional);
            ExcelCreateSubDocuments = SettingsLoader.LoadBoolean(xn, "ExcelCreateSubDocuments", optional);
            XmlUblToImage = SettingsLoader.LoadBoolean(xn, "XmlUblToImage", optional);
            CompressionSettingsId = SettingsLoader.LoadGuid(xn, "CompressionSettingsId", optional);
            // The setters store the ids as read, without the lookup the getters perform.
            ImageCleanupSettingsId = SettingsLoader.LoadGuid(xn, "ImageCleanupSettingsId", optional);

            string passKey = PasswordEncryptor.GenerateAPassKey("PASSKEY_PLACEHOLDER"); //Fixed key
            PdfPassWords.Clear();
            // Decrypts the text and splits it on ';', dropping empty entries: "a;b" gives [a, b]
            // and an empty string gives none. The check below then puts back a single empty entry.
            foreach (string pwd in PasswordEncryptor.Decrypt(SettingsLoader.LoadString(xn, "PdfPassWords", optional), passKey, false).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                PdfPassWords.Add(pwd);
            }
            if (PdfPassWords.Any() == false)
                PdfPassWords.Add("");

            ExcelPassWords.Clear();
            // The remaining lists are rebuilt the same way, and each ends with at least one entry.
            foreach (string pwd in PasswordEncryptor.Decrypt(SettingsLoader.LoadString(xn, "ExcelPassWords", optional), passKey, false).Split(new char[]{ ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ExcelPassWords.Add(pwd);
            }
            if (ExcelPassWords.Any() == false)
                ExcelPassWords.Add("");

            WordPassWords.Clear();
            foreach (string pwd in PasswordEncryptor.Decrypt(SettingsLoader.LoadString(xn, "WordPassWords", optional), passKey, false).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                WordPassWords.Add(pwd);
            }
            if (WordPassWords.Any() == false)
                WordPassWords.Add("");

            PptPassWords.Clear();
            foreach (string pwd in PasswordEncryptor.Decrypt(SettingsLoader.LoadString(xn, "PptPassWords", optional), passKey, false).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                PptPassWords.Add(pwd);
            }    
            if (PptPassWords.Any() == false)
                PptPassWords.Add("");

            return this;
        }
        /// <summary>
        /// The base type reports no problems; subclasses add their own checks.
        /// </summary>
        public virtual List<ValidateResult> Validate(List<Guid> parentIds)
        {
            List<ValidateResult> results = new List<ValidateResult>();

            return results;
        }

        public virtual void LoadProfilesToObject()
        {
            // Captures the current cleanup profile, so the ImageCleanupSettings getter still has a
            // value when no handler is attached.
            ImageCleanupSettingsStored = GetImageCleanupSettings(ImageCleanupSettingsId);
        }

        //IItemsCopyPaste interface
        protected List<SettingsProfile> storedProfiles = new List<SettingsProfile>();
        public List<SettingsProfile> StoredProfiles
        {
            get
            {
                // Recreates the list when the field is null, so callers always receive a list.
                if (storedProfiles == null)
                    storedProfiles = new List<SettingsProfile>();
                return storedProfiles;
            }
        }
        /// <summary>
        /// Collects each non-default referenced profile once; the Contains check keeps a profile
        /// from being added twice when calls share the list.
        /// </summary>
        public virtual void StoreItems()
        {
            if (!ImageCleanupSettings.IsDefault && !StoredProfiles.Contains(ImageCleanupSettings))
            {
                StoredProfiles.Add(ImageCleanupSettings); 
            }

            if (!CompressionSettings.IsDefault && !StoredProfiles.Contains(CompressionSettings))
            {
                StoredProfiles.Add(CompressionSettings);
            }
        }
        public virtual void UnStoreItems()
        {
            if (StoredProfiles != null)
                StoredProfiles.Clear();
        }
        public virtual void UpdateFromStored(RulePasteLogic logic)
        {
            if (StoredProfiles == null)
                return;

            switch (logic)
            {
                // Skip and Rename register each stored profile through AddProfileGlobal and then
                // point the ids at the stored profiles. Replace hands each profile to
                // ReplaceProfileGlobal and leaves the ids as they are.
                case RulePasteLogic.Skip: foreach (SettingsProfile profile in StoredProfiles) AddProfileGlobal(profile, false); UpdateSettingIds(); break;
                case RulePasteLogic.Rename: foreach (SettingsProfile profile in StoredProfiles) AddProfileGlobal(profile, true); UpdateSettingIds(); break;
                case RulePasteLogic.Replace: foreach (SettingsProfile profile in StoredProfiles) ReplaceProfileGlobal(profile); break;
            }
        }
        public virtual void ReplaceProfileId(Guid oldId, Guid newId)
        {
            // Only the fields are compared, so the lazy lookups in the getters are not run here.
            if (imageCleanupSettingsId == oldId)
                imageCleanupSettingsId = newId;
            if (compressionSettingsId == oldId)
                compressionSettingsId = newId;
        }


        protected virtual void UpdateSettingIds()
        {
            // Takes the first stored profile of each kind. For example, with a cleanup and a
            // compression profile stored, each id is set to that profile's Id, while a kind with
            // no stored profile keeps its current id.
            SettingsProfile profile = StoredProfiles.FirstOrDefault(p => p is CleanupSettings);
            if (profile != null)
                ImageCleanupSettingsId = profile.Id;

            profile = StoredProfiles.FirstOrDefault(p => p is BaseCompressionSettings);
            if (profile != null)
            {
                CompressionSettingsId = profile.Id;
            }
        }
    }
}
