/*
 * JPEG type settings that get their compression profile from a static event shared by all
 * instances. They fall back to a stored copy when no handler is attached.
 */
using System;

namespace PelvaDex.Settings
{
    [Serializable()]
    public class JpegSettings : TypeSettings
    {
        /// <summary>
        /// Static, so one handler serves every JpegSettings; with several handlers attached, Invoke
        /// returns the last one's result.
        /// </summary>
        public static event Func<Guid, BaseCompressionSettings> GetCompressionSettings;

        public JpegSettings() : base()
        {
            ExcelCreateSubDocuments = false;
            ExcelMergeSheets = false;
        }

        public override Guid CompressionSettingsId
        {
            get
            {
                // An empty id is resolved by asking the handler for Guid.Empty and keeping the
                // returned profile's id. With no handler or a null result, the id stays empty and
                // is retried on the next read.
                if (compressionSettingsId == Guid.Empty)
                {
                    compressionSettingsId = GetCompressionSettings?.Invoke(compressionSettingsId)?.Id ?? Guid.Empty;
                }
                return compressionSettingsId;
            }
            set
            {
                compressionSettingsId = value;
            }
        }

        public override CECommon.Settings.SettingsProfile CompressionSettings
        {
            get
            {
                if (GetCompressionSettings != null)
                {
                    // Looks up by the stored field, so an id not yet resolved through
                    // CompressionSettingsId is passed as Guid.Empty.
                    return GetCompressionSettings.Invoke(compressionSettingsId);
                }
                return CompressionSettingsStored;
            }
        }


        public override void LoadProfilesToObject()
        {
            base.LoadProfilesToObject();
            // Needs an attached handler, since Invoke is called without a null check. Reading
            // CompressionSettingsId here first resolves an empty id.
            CompressionSettingsStored = GetCompressionSettings.Invoke(CompressionSettingsId);
        }
    }
}
