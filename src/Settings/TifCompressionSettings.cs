/*
 * Compression settings for TIFF output that save and load entirely through
 * BaseCompressionSettings.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Xml;

namespace PelvaDex.Settings
{
    [Serializable]
    public class TifCompressionSettings : BaseCompressionSettings
    {
        /// <summary>
        /// The member names match the strings the mapping methods in BaseCompressionSettings
        /// accept, so a member's ToString can be passed to them.
        /// </summary>
        public enum CompressionTypes
        {
            CCITT3,
            CCITT4,
            LZW,
            NONE,
            RLE
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            return base.SaveToXml(xml);
        }

        public override ISettingsObject LoadFromXml(XmlNode xn, bool optional)
        {
            base.LoadFromXml(xn, optional);
            return this;
        }
    }
}
