/*
 * Compression settings for JPEG output. Saving and loading are passed straight to
 * BaseCompressionSettings, so the element takes this class's full type name.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Xml;

namespace PelvaDex.Settings
{
    [Serializable]
    public class JpegCompressionSettings : BaseCompressionSettings
    {
        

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
