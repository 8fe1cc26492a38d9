/*
 * Keeps the name of a conversion script class and saves it to XML after the base fields. For copy
 * and paste it carries the script's text along with the settings. StoreItems reads the text from
 * the scripting folder named by FolderName, and UpdateFromStored writes it back according to the
 * chosen paste logic.
 */
using CECommon;
using CECommon.Interfaces;
using CEScripting;
using System;
using System.Collections.Generic;
using System.Xml;

namespace PelvaDex.Settings
{
    [Serializable]
    public class ScriptSettings : TypeSettings
    {
        public const string FolderName = "Conversion";
        public const string DefaultName = "SampleConversion";

        public string ScriptClass { get; set; }

        public ScriptSettings()
        {
        }
        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement el = base.SaveToXml(xml);

            XmlElement ex = xml.CreateElement("ScriptClass");
            ex.InnerText = ScriptClass;
            el.AppendChild(ex);

            return el;
        }
        public override TypeSettings LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);

            ScriptClass = SettingsLoader.LoadString(xnMain, "ScriptClass", optional);

            return this;
        }
        public override List<ValidateResult> Validate(List<Guid> parentIds)
        {
            List<ValidateResult> results = new List<ValidateResult>();

            if (string.IsNullOrWhiteSpace(ScriptClass))
                results.Add(new ValidateResult("Conversion script class cannot be empty"));


            // The class is looked up in the script solution only in the ActConvert assembly. A
            // missing class is a low-weight warning, while an empty name above is reported with
            // the default weight.
            if (Global.ExecutingAssembly == ExecutingAssembly.ActConvert && Scripting.ClassNameExists(ScriptClass) == false)
                results.Add(new ValidateResult("Conversion script class is selected but cannot be found in the script solution.", ValidateResult.Weights.Low));

            return results;
        }

        public string StoredScript { get; set; }

        public override void StoreItems()
        {
            // Unlike the base class, no profiles are collected here; only the script text is kept
            // in StoredScript.
            StoredScript = Scripting.DocumentLoadAndGetText(ScriptClass, FolderName, "", true, true);
        }
        public override void UnStoreItems()
        {
            StoredScript = null;
        }
        public override void UpdateFromStored(RulePasteLogic logic)
        {
            switch (logic)
            {
                case RulePasteLogic.Skip: Scripting.AddDocument(FolderName, ScriptClass, StoredScript, false, true); break;
                // Rename adopts the name returned by AddDocument, so the settings point at the
                // document as it was added.
                case RulePasteLogic.Rename: ScriptClass = Scripting.AddDocument(FolderName, ScriptClass, StoredScript, true, true); break;
                case RulePasteLogic.Replace: Scripting.OverwriteDocument(FolderName, ScriptClass, StoredScript); break;
            }
        }
    }
}
