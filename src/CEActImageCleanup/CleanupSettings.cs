/*
 * Defines the image cleanup profile and its XML form. The element is named after the class's full
 * type name and holds the base profile values, then ResampleDpiLowerLimit and CleanupProcess, both
 * as integers.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Xml;

namespace CEActImageCleanup.Settings
{
    /// <summary>
    /// This is stored by its integer value, so PageByPage is 0 and ImageFirst is 1.
    /// </summary>
    public enum CleanupProcess
    {
        PageByPage,
        ImageFirst
    }

    /// <summary>
    /// The image cleanup profile: images below ResampleDpiLowerLimit are resampled up to it.
    /// </summary>
    [Serializable]
    public class CleanupSettings : SettingsProfile
    {
        public int ResampleDpiLowerLimit { get; set; }
        public CleanupProcess CleanupProcess { get; set; }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = SaveBaseToXml(xml, xml.CreateElement(GetType().FullName));
            // The enum is cast to int so that both values share one tuple type and are written as
            // plain numbers.
            foreach (var value in new[] { ("ResampleDpiLowerLimit", ResampleDpiLowerLimit), ("CleanupProcess", (int)CleanupProcess) })
            {
                XmlElement e = xml.CreateElement(value.Item1);
                e.InnerText = value.Item2.ToString();
                xn.AppendChild(e);
            }
            return xn;
        }

        /// <summary>
        /// The base values are read first, and the base Id is required even when optional is set.
        /// </summary>
        public override ISettingsObject LoadFromXml(XmlNode xn, bool optional)
        {
            LoadBaseToXml(xn);
            ResampleDpiLowerLimit = SettingsLoader.LoadInteger(xn, "ResampleDpiLowerLimit", optional);
            // A missing element read as optional gives 0, which is PageByPage.
            CleanupProcess = (CleanupProcess)SettingsLoader.LoadInteger(xn, "CleanupProcess", optional);
            return this;
        }
    }
}
