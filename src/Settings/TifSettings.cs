/*
 * Gives TIFF output its own compression profile, resolved by id through the static
 * GetCompressionSettings event, and keeps a copy for use when no handler is attached.
 */
using CEActImageCleanup.Settings;
using CECommon;
using CECommon.Settings;
using System;

namespace PelvaDex.Settings
{
    [Serializable]
    public class TifSettings : TypeSettings
    {
        public static event Func<Guid, BaseCompressionSettings> GetCompressionSettings;

        public override Guid CompressionSettingsId
        {
            get
            {
                // As in the other lazy lookups, an empty id is resolved by asking the handler for
                // Guid.Empty and caching the returned profile's id.
                if (compressionSettingsId == Guid.Empty)
                {
                    BaseCompressionSettings settings = GetCompressionSettings(compressionSettingsId);
                    compressionSettingsId = settings == null ? Guid.Empty : settings.Id;
                }
                return compressionSettingsId;
            }
            set
            {
                compressionSettingsId = value;
            }
        }
        public override SettingsProfile CompressionSettings
        {
            get
            {
                if (GetCompressionSettings != null)
                    return GetCompressionSettings(compressionSettingsId);

                return CompressionSettingsStored;
            }
        }

        public TifSettings() { }

        public override void LoadProfilesToObject()
        {
            base.LoadProfilesToObject();

            // Fills CompressionSettingsStored, which the getter returns when no handler is
            // attached.
            CompressionSettingsStored = GetCompressionSettings(CompressionSettingsId);
        }
    }
}
