using System;
using System.Xml;

namespace CECommon
{
    /// <summary>
    /// Reads one child element of a settings node. A missing node or element throws unless
    /// optional is set, in which case the type's default is returned.
    /// </summary>
    public static class SettingsLoader
    {
        public static string LoadString(XmlNode xn, string name, bool optional)
        {
            XmlNode child = xn?.SelectSingleNode(name);
            if (child == null)
            {
                if (optional)
                    return "";
                throw new Exception("Setting '" + name + "' is missing");
            }
            return child.InnerText;
        }

        public static int LoadInteger(XmlNode xn, string name, bool optional)
        {
            string s = LoadString(xn, name, optional);
            return s == "" && optional ? 0 : int.Parse(s);
        }

        public static bool LoadBoolean(XmlNode xn, string name, bool optional)
        {
            string s = LoadString(xn, name, optional);
            return s == "" && optional ? false : bool.Parse(s);
        }

        public static Guid LoadGuid(XmlNode xn, string name, bool optional)
        {
            string s = LoadString(xn, name, optional);
            return s == "" && optional ? Guid.Empty : Guid.Parse(s);
        }
    }
}
