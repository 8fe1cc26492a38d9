/*
 * Base for every settings profile. It gives each profile an Id, a default flag and a project id,
 * and writes and reads those three as child elements. Profile-specific XML is left to subclasses,
 * which call SaveBaseToXml before appending their own elements and LoadBaseToXml before reading
 * theirs. Validation and the copy-paste hooks default to doing nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CECommon.Interfaces;
using CECommon.Structures;

namespace CECommon.Settings
{
    /// <summary>
    /// A named set of settings that other settings link to by Id. The base values are written by
    /// SaveBaseToXml and read by LoadBaseToXml.
    /// </summary>
    [Serializable]
    public abstract class SettingsProfile : ISettingsObject, IValidate, IItemsCopyPaste
    {
        /// <summary>
        /// Each new instance gets a fresh id, and loading overwrites it with the stored one.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool IsDefault { get; set; }
        public Guid ProjectId { get; set; }

        public XmlElement SaveBaseToXml(XmlDocument xml, XmlElement xn)
        {
            // Values are written with ToString, so the flag is stored as "True" or "False", which
            // bool.Parse reads back.
            foreach (var value in new[] { ("Id", Id.ToString()), ("IsDefault", IsDefault.ToString()), ("ProjectId", ProjectId.ToString()) })
            {
                XmlElement e = xml.CreateElement(value.Item1);
                e.InnerText = value.Item2;
                xn.AppendChild(e);
            }
            return xn;
        }

        public void LoadBaseToXml(XmlNode xn)
        {
            // Id is always required, so a missing Id throws, while a missing IsDefault gives false
            // and a missing ProjectId gives Guid.Empty.
            Id = SettingsLoader.LoadGuid(xn, "Id", false);
            IsDefault = SettingsLoader.LoadBoolean(xn, "IsDefault", true);
            ProjectId = SettingsLoader.LoadGuid(xn, "ProjectId", true);
        }

        public abstract XmlElement SaveToXml(XmlDocument xml);
        public abstract ISettingsObject LoadFromXml(XmlNode xn, bool optional);

        public virtual List<ValidateResult> Validate()
        {
            // The overload without arguments passes null as the parent ids.
            return Validate(null);
        }

        public virtual List<ValidateResult> Validate(List<Guid> parentIds)
        {
            // The base profile reports no problems and returns an empty list.
            return new List<ValidateResult>();
        }

        /// <summary>
        /// The copy-paste hooks do nothing in the base class; subclasses that link other profiles
        /// override them.
        /// </summary>
        public virtual void StoreItems() { }
        public virtual void UnStoreItems() { }
        public virtual void UpdateFromStored(RulePasteLogic logic) { }
        public virtual void ReplaceProfileId(Guid oldId, Guid newId) { }
    }
}
