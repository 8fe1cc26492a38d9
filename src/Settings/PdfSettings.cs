/*
 * Adds to the shared type settings a reference to a PDF export profile and an optional
 * PDF-specific cleanup profile. Profiles are resolved by id through the static
 * GetPdfExportSettings event when a handler is attached, and otherwise through the copy kept by
 * LoadProfilesToObject. For copy and paste, StoreItems collects the non-default profiles, and
 * UpdateSettingIds points the ids at them after the base paste logic registers them.
 */
using CEActImageCleanup.Settings;
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CEActRecognition.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace PelvaDex.Settings
{
    [Serializable]
    public class PdfSettings : TypeSettings
    {
        /// <summary>
        /// Resolves an export profile from its id. As with any delegate that returns a value, when
        /// several handlers are attached only the last handler's result is used.
        /// </summary>
        public static event Func<Guid, PdfExportSettings> GetPdfExportSettings;

        /// <summary>
        /// Uses the PDF-specific cleanup profile when one is set, and otherwise falls back to the
        /// base lookup by ImageCleanupSettingsId.
        /// </summary>
        public override SettingsProfile ImageCleanupSettings 
        {
            get
            {
                if (ImageCleanupSettingsPdf != null)
                    return ImageCleanupSettingsPdf;

                return base.ImageCleanupSettings;
            }
        }

        public PdfExportSettings PdfExportSettingsStored { get; set; }
        public CleanupSettings ImageCleanupSettingsPdf { get; set; }

        private Guid pdfExportSettingsId;
        public Guid PdfExportSettingsId
        {
            get
            {
                // An empty id is resolved by asking the handler for Guid.Empty and caching the
                // returned profile's id. While the handler returns null, the id stays empty and
                // each read asks again.
                if (pdfExportSettingsId == Guid.Empty)
                {
                    SettingsProfile settings = GetPdfExportSettings(pdfExportSettingsId);
                    pdfExportSettingsId = settings == null ? Guid.Empty : settings.Id;
                }
                return pdfExportSettingsId;
            }
            set
            {
                pdfExportSettingsId = value;
            }
        }
        public SettingsProfile PdfExportSettings 
        {
            get
            {
                if (GetPdfExportSettings != null)
                    return GetPdfExportSettings(pdfExportSettingsId);

                return PdfExportSettingsStored;
            } 
        }

        public PdfComplianceFormats PdfComplianceFormat
        {
            get
            {
                if (PdfExportSettings != null && !PdfExportSettings.IsDefault)
                    return (PdfExportSettings as PdfExportSettings).PdfExportTypeSettings.PdfComplianceFormat;

                return PdfComplianceFormats.NONE;
            }
        }

        public PdfSettings()
        {
        }
        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement el = base.SaveToXml(xml);

            XmlElement xe = xml.CreateElement("PdfExportSettingsId");
            // Goes through the getter, so an empty id is resolved through the handler before it is
            // written.
            xe.InnerText = PdfExportSettingsId.ToString();
            el.AppendChild(xe);

            return el;
        }
        public override TypeSettings LoadFromXml(XmlNode xn, bool optional)
        {
            base.LoadFromXml(xn, optional);

            PdfExportSettingsId = SettingsLoader.LoadGuid(xn, "PdfExportSettingsId", optional);

            return this;
        }
        public override List<ValidateResult> Validate(List<Guid> parentIds)
        {
            List<ValidateResult> results = new List<ValidateResult>();

            PdfExportSettings settings = PdfExportSettings as PdfExportSettings;
            // The checks below run only for a non-default profile of the ABBYY export type, and
            // each problem is reported with low weight.
            if (settings != null && settings.PdfExportType == PdfExportTypes.ABBYY && !settings.IsDefault)
            {
                if (!ImageCleanupSettings.IsDefault)
                    results.Add(new ValidateResult("When using ABBYY pdf export, imagecleanup cannot be used. Please set to disabled", ValidateResult.Weights.Low));

                //Check RecognitionSettings Region -> "1 - N"
                if ((settings.PdfExportTypeSettings.OcrSettings as OcrSettings).Region.SearchablePages.Equals("1-N") == false)
                    results.Add(new ValidateResult("When using ABBYY pdf export with OCR, the OCR settings region must be set to all pages (1-N)", ValidateResult.Weights.Low));
            }

            return results;
        }

        public override void LoadProfilesToObject()
        {
            base.LoadProfilesToObject();

            // Captures the profile for the resolved id, so the PdfExportSettings getter still has
            // a value when no handler is attached.
            PdfExportSettingsStored = GetPdfExportSettings(PdfExportSettingsId);
        }
        public override void StoreItems()
        {
            // Replaces the base version rather than calling it: only the cleanup and export
            // profiles are collected, each at most once, and the export profile also stores its
            // own referenced items.
            if (!ImageCleanupSettings.IsDefault && !StoredProfiles.Contains(ImageCleanupSettings))
                StoredProfiles.Add(ImageCleanupSettings);

            if (PdfExportSettings != null && !PdfExportSettings.IsDefault && !StoredProfiles.Contains(PdfExportSettings))
            {
                StoredProfiles.Add(PdfExportSettings);
                PdfExportSettings.StoreItems();
            }
        }

        protected override void UpdateSettingIds()
        {
            base.UpdateSettingIds();

            // After a paste, the first stored cleanup profile and the first stored export profile
            // supply the new ids.
            SettingsProfile profile = StoredProfiles.FirstOrDefault(p => p is CleanupSettings);
            if (profile != null)
                ImageCleanupSettingsId = profile.Id;

            profile = StoredProfiles.FirstOrDefault(p => p is PdfExportSettings);
            if (profile != null)
                PdfExportSettingsId = profile.Id;
        }

        public override void UnStoreItems()
        {
            base.UnStoreItems();

            PdfExportSettings?.UnStoreItems();
        }
        public override void UpdateFromStored(RulePasteLogic logic)
        {
            base.UpdateFromStored(logic);

            PdfExportSettings?.UpdateFromStored(logic);
        }

        public override void ReplaceProfileId(Guid oldId, Guid newId)
        {
            base.ReplaceProfileId(oldId, newId);

            // Writes the field directly, so the lazy lookup in the getter is not triggered.
            if (pdfExportSettingsId == oldId)
                pdfExportSettingsId = newId;
        }

    }
}
