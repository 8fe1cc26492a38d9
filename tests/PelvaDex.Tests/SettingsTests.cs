/*
 * Save writes a settings profile into a new XmlDocument and returns its root, which the tests pass
 * back to LoadFromXml to check round trips. They cover ConvertSettings round trips with encrypted
 * passwords and settings per file type; validation of OTHER files and of dangling export links;
 * pasting with rename of linked profiles; and mapping TIFF compression names to Aspose and
 * ImageMagick values.
 */
using CEActImageCleanup.Settings;
using CECommon;
using CECommon.Interfaces;
using ImageMagick;
using PelvaDex.Settings;
using System;
using System.Linq;
using System.Xml;
using Xunit;

namespace PelvaDex.Tests
{
    public class SettingsTests
    {
        private static XmlElement Save(CECommon.Settings.SettingsProfile profile)
        {
            var xml = new XmlDocument();
            // Appending the saved element makes it the document element, which is what is
            // returned.
            xml.AppendChild(profile.SaveToXml(xml));
            return xml.DocumentElement;
        }

        [Fact]
        public void ConvertSettingsRoundTripKeepsProfilesAndEncryptsPasswords()
        {
            var conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.PNG, SupportedFileFormats.DOCX);
            conv.GeneralSettings.ActiveTypeSettings.WordPassWords = new[] { "secret1", "secret2" }.ToList();
            conv.AddSpecificSettings(SupportedFileFormats.PNG);
            conv.GetSpecificSettings(SupportedFileFormats.PNG).ConversionFormat = ConversionFormats.CSV;
            ((CsvSettings)conv.GetSpecificSettings(SupportedFileFormats.PNG).ActiveTypeSettings).ExcelTxtSeparator = "|";

            XmlElement xn = Save(conv);
            var loaded = (ConvertSettings)new ConvertSettings().LoadFromXml(xn, false);

            // The password values do not appear in plain text anywhere in the saved XML.
            Assert.DoesNotContain("secret", xn.OuterXml);
            Assert.Equal(conv.Id, loaded.Id);
            Assert.Equal(conv.SelectedFileFormats, loaded.SelectedFileFormats);
            Assert.Equal(new[] { "secret1", "secret2" }, loaded.GeneralSettings.ActiveTypeSettings.WordPassWords);
            // PdfPassWords was never set, and it loads as a list holding one empty string.
            Assert.Equal(new[] { "" }, loaded.GeneralSettings.ActiveTypeSettings.PdfPassWords);
            Assert.Equal("|", ((CsvSettings)loaded.GetConvertTypeSettings(SupportedFileFormats.PNG).ActiveTypeSettings).ExcelTxtSeparator);
            // DOCX has no specific settings, so it resolves to the same general settings object.
            Assert.Same(loaded.GeneralSettings, loaded.GetConvertTypeSettings(SupportedFileFormats.DOCX));
            // A GeneralSettings child node is not a valid profile root. Loading from it throws
            // exactly Exception.
            Assert.Throws<Exception>(() => new ConvertSettings().LoadFromXml(Save(new ConvertSettings()).SelectSingleNode("GeneralSettings"), false));
        }

        [Fact]
        public void OtherFilesMustResolveToAScriptConversion()
        {
            var conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.OTHER);
            // OTHER files under a PDF target give a FATAL result whose message names 'Other'.
            Assert.Contains(conv.Validate(), r => r.Weight == ValidateResult.Weights.FATAL && r.Message.Contains("'Other'"));

            conv.AddSpecificSettings(SupportedFileFormats.OTHER);
            // Giving OTHER a SCRIPT target with a class name clears every validation result.
            conv.GetSpecificSettings(SupportedFileFormats.OTHER).ConversionFormat = ConversionFormats.SCRIPT;
            ((ScriptSettings)conv.GetSpecificSettings(SupportedFileFormats.OTHER).ActiveTypeSettings).ScriptClass = "MyScript";
            Assert.Empty(conv.Validate());

            // A PDF profile linked to an export profile that no longer exists has nothing to check.
            var dangling = TestHost.Settings(ConversionFormats.PDF);
            ((PdfSettings)dangling.GeneralSettings.ActiveTypeSettings).PdfExportSettingsId = Guid.NewGuid();
            Assert.Empty(dangling.Validate());
        }

        [Fact]
        public void PastingWithRenameRegistersCopiesOfLinkedProfilesUnderNewIds()
        {
            // A cleanup profile is added to the store with a lower limit of 250, and the
            // conversion profile is linked to it by Id.
            var cleanup = TestHost.Add(new CleanupSettings { ResampleDpiLowerLimit = 250 });
            var conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.PNG);
            conv.GeneralSettings.ActiveTypeSettings.ImageCleanupSettingsId = cleanup.Id;

            // StoreItems runs on the original before it is cloned. The clone then restores from
            // the stored items under Rename.
            conv.StoreItems();
            var pasted = ObjectCopier.Clone(conv);
            pasted.UpdateFromStored(RulePasteLogic.Rename);

            Guid newId = pasted.GeneralSettings.ActiveTypeSettings.ImageCleanupSettingsId;
            // With Rename, the linked cleanup profile is copied under a new Id. The copy keeps
            // 250, and the original stays registered as the same instance.
            Assert.NotEqual(cleanup.Id, newId);
            Assert.Equal(250, TestHost.Store.Find<CleanupSettings>(newId).ResampleDpiLowerLimit);
            Assert.Same(cleanup, TestHost.Store.Find<CleanupSettings>(cleanup.Id));

            // A NONE general profile has no type settings, and a missing export profile stores
            // nothing: both paste, and the link is kept.
            var none = TestHost.Settings(ConversionFormats.NONE);
            none.AddSpecificSettings(SupportedFileFormats.PDF);
            Guid missing = Guid.NewGuid();
            ((PdfSettings)none.GetSpecificSettings(SupportedFileFormats.PDF).ActiveTypeSettings).PdfExportSettingsId = missing;
            none.StoreItems();
            var pastedNone = ObjectCopier.Clone(none);
            pastedNone.UpdateFromStored(RulePasteLogic.Rename);
            // After the paste, UnStoreItems runs on the copy of the NONE profile.
            pastedNone.UnStoreItems();
            Assert.Equal(missing, ((PdfSettings)pastedNone.GetSpecificSettings(SupportedFileFormats.PDF).ActiveTypeSettings).PdfExportSettingsId);
        }

        [Fact]
        public void CompressionNamesMapOnlyKnownSpellings()
        {
            var settings = new TifCompressionSettings();
            // "CITT4", spelled with a single C, is accepted by the Aspose mapping, but the
            // ImageMagick mapping below rejects it and wants "CCITT4".
            Assert.Equal(Aspose.Pdf.Devices.CompressionType.CCITT4, settings.CompressionTypeAspose("CITT4"));
            Assert.Equal(Aspose.Pdf.Devices.CompressionType.None, settings.CompressionTypeAspose("NONE"));
            Assert.Equal(CompressionMethod.Group4, settings.CompressionTypeImageMagick("CCITT4"));
            Assert.Throws<Exception>(() => settings.CompressionTypeImageMagick("CITT4"));
            // "lzw" is not a name the Aspose mapping knows, so it throws.
            Assert.Throws<Exception>(() => settings.CompressionTypeAspose("lzw"));
        }

        [Fact]
        public void CompressionProfileRoundTripKeepsColourAndMono()
        {
            var settings = new TifCompressionSettings();
            settings.CompressionSettingsColor.CompressionTypeImage = CompressionSettingsColor.CompressionTypesColorImage.LZW;
            settings.CompressionSettingsColor.Quality = 80;
            settings.CompressionSettingsMono.CompressionTypeImage = CompressionSettingsMono.CompressionTypesMonoImage.Group4;
            settings.CompressionSettingsMono.Quality = 10;

            XmlElement xn = Save(settings);
            var loaded = (TifCompressionSettings)new TifCompressionSettings().LoadFromXml(xn, false);

            // The root element is named after the settings class's full type name.
            Assert.Equal("PelvaDex.Settings.TifCompressionSettings", xn.Name);
            Assert.Equal(CompressionMethod.LZW, loaded.CompressionSettingsColor.CompressionTypeImageMagick);
            Assert.Equal(CompressionMethod.Group4, loaded.CompressionSettingsMono.CompressionTypeImageMagick);
            // MaxQuality gives 80, the colour quality, rather than the mono quality of 10.
            Assert.Equal(80, loaded.MaxQuality);
        }
    }
}
