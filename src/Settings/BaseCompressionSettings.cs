/*
 * Holds image compression settings as one color part and one mono part. Each part stores a
 * compression choice as an integer plus a quality value. The file also converts compression names
 * or choices into the enum values used by Aspose.Pdf, Aspose.Imaging and ImageMagick.
 * BaseCompressionSettings writes itself to XML as an element named after its runtime type: the
 * base profile data first, then one child element per part. On load it hands the same node to each
 * part, which finds its own child by name. On each part, the two enum properties are views of the
 * same stored integer, so setting one changes the other.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using CEActRecognition.Settings;
using ImageMagick;

namespace PelvaDex.Settings
{
    /// <summary>
    /// The XmlInclude attributes let XmlSerializer write and read the listed subclasses where a
    /// BaseCompressionSettings is expected.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(PdfExportSettings))]
    [XmlInclude(typeof(TifCompressionSettings))]
    [XmlInclude(typeof(JpegCompressionSettings))]

    public class BaseCompressionSettings : SettingsProfile, IValidate
    {
        /// <summary>
        /// Both parts are created here. LoadFromXml later fills these instances instead of making
        /// new ones, so they must exist before loading.
        /// </summary>
        public BaseCompressionSettings() : base()
        {
            CompressionSettingsColor = new CompressionSettingsColor();
            CompressionSettingsMono = new CompressionSettingsMono();
        }

        public CompressionSettingsColor CompressionSettingsColor { get; set; }
        public CompressionSettingsMono CompressionSettingsMono { get; set; }

        /// <summary>
        /// The higher of the two qualities; for example, color 80 and mono 50 gives 80. It is
        /// computed, so it is not written to XML.
        /// </summary>
        [XmlIgnore]
        public int MaxQuality=> Math.Max(CompressionSettingsColor.Quality,
            CompressionSettingsMono.Quality);

        /// <summary>
        /// Maps a compression name to the Aspose.Pdf device value. Matching is exact and
        /// case-sensitive, so lzw or a null name falls to the default and throws. Both CITT4 and
        /// CCITT4 give CCITT4.
        /// </summary>
        public global::Aspose.Pdf.Devices.CompressionType CompressionTypeAspose(string typeName)
        {
            switch (typeName)
            {
                case "CCITT3":
                    return global::Aspose.Pdf.Devices.CompressionType.CCITT3;
                case "CITT4":
                case "CCITT4":
                    return global::Aspose.Pdf.Devices.CompressionType.CCITT4;
                case "LZW":
                    return global::Aspose.Pdf.Devices.CompressionType.LZW;
                case "RLE":
                    return global::Aspose.Pdf.Devices.CompressionType.RLE;
                case "NONE":
                    return global::Aspose.Pdf.Devices.CompressionType.None;
                default:
                    throw new Exception("Invalid CompressionTypeAspose");
            }
        }

        /// <summary>
        /// Maps the same names to ImageMagick methods, with CCITT3 becoming Fax and CCITT4 becoming
        /// Group4. The spelling CITT4 is not accepted here and throws.
        /// </summary>
        public CompressionMethod CompressionTypeImageMagick(string typeName)
        {
            switch (typeName)
            {
                case "CCITT3":
                    return CompressionMethod.Fax;
                case "CCITT4":
                    return CompressionMethod.Group4;
                case "LZW":
                    return CompressionMethod.LZW;
                case "RLE":
                    return CompressionMethod.RLE;
                case "NONE":
                    return CompressionMethod.NoCompression;
                default:
                    throw new Exception("Invalid CompressionTypeImageMagick");
            }
        }


        /// <summary>
        /// Maps the same five names to Aspose.Imaging TIFF compressions, with RLE becoming
        /// CcittRle. Any other name throws.
        /// </summary>
        public global::Aspose.Imaging.FileFormats.Tiff.Enums.TiffCompressions
            CompressionTypeAsposeImagingTiff(string typeName)
        {
            switch (typeName)
            {
                case "CCITT3":
                    return global::Aspose.Imaging.FileFormats.Tiff.Enums.TiffCompressions.CcittFax3;
                case "CCITT4":
                    return global::Aspose.Imaging.FileFormats.Tiff.Enums.TiffCompressions.CcittFax4;
                case "LZW":
                    return global::Aspose.Imaging.FileFormats.Tiff.Enums.TiffCompressions.Lzw;
                case "RLE":
                    return global::Aspose.Imaging.FileFormats.Tiff.Enums.TiffCompressions.CcittRle;
                case "NONE":
                    return global::Aspose.Imaging.FileFormats.Tiff.Enums.TiffCompressions.None;
                default:
                    throw new Exception("Invalid CompressionTypeAsposeImagingTiff");
            }
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            // Naming the element by the full runtime type name gives TifCompressionSettings and
            // JpegCompressionSettings distinct element names.
            var nSettings = xml.CreateElement(GetType().FullName);
            nSettings = base.SaveBaseToXml(xml, nSettings);

            // The parts' elements go after the base profile content. Their names,
            // CompressionSettingsColor and CompressionSettingsMono, are the ones the parts'
            // LoadFromXml look up.
            nSettings.AppendChild(CompressionSettingsColor.SaveToXml(xml));
            nSettings.AppendChild(CompressionSettingsMono.SaveToXml(xml));
            return nSettings;
        }

        public override ISettingsObject LoadFromXml(XmlNode xn, bool optional)
        {
            // Base profile data is read first. Each part then searches the same node xn for its
            // own child element.
            base.LoadBaseToXml(xn);
            // The cast is needed because the part's LoadFromXml is typed to return
            // CompressionSettingsBase; it returns the same instance.
            CompressionSettingsColor = (CompressionSettingsColor)CompressionSettingsColor.LoadFromXml(xn, optional);
            CompressionSettingsMono = (CompressionSettingsMono)CompressionSettingsMono.LoadFromXml(xn, optional);
            return this;
        }
    }

    /// <summary>
    /// Common shape for the color and mono parts. By default it writes an empty element named after
    /// its runtime type, loads nothing and reports no validation results.
    /// </summary>
    [Serializable]
    public class CompressionSettingsBase: IValidate
    {
        public CompressionSettingsBase()
        {
        }

        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            return xml.CreateElement(GetType().FullName);
        }

        /// <summary>
        /// Returns itself unchanged, so a subclass must override this to read any values.
        /// </summary>
        public virtual CompressionSettingsBase LoadFromXml(XmlNode xn, bool optional)
        {
            return this;
        }


        public virtual List<ValidateResult> Validate(List<Guid> parentIds)
        {
            return new List<ValidateResult>();
        }
    }

    [Serializable]
    public class CompressionSettingsColor: CompressionSettingsBase
    {
        /// <summary>
        /// CompressionTypesColorImage and CompressionTypesColorPdf use the same numbers, so either
        /// can be read from CompressionTypeInt with the same meaning.
        /// </summary>
        public enum CompressionTypesColorImage
        {
            None = 0,
            Zip = 1,
            LZW = 2,
            Jpeg = 3
        }


        public enum CompressionTypesColorPdf
        {
            None = 0,
            Zip = 1,
            LZW = 2,
            Jpeg = 3,
        }

        public enum CompressionTypesColorTarget
        {
            Tif = 0,
            Jpeg = 1,
            Pdf = 2,
        }


        public CompressionSettingsColor()
        {
        }

        /// <summary>
        /// The only stored form of the compression choice, and the one written to XML; the enum
        /// properties below cast to and from it.
        /// </summary>
        public int CompressionTypeInt { get; set; }


        /// <summary>
        /// Casts rather than checks, so a stored value outside 0 to 3 comes back as an undefined
        /// enum value instead of failing here.
        /// </summary>
        public CompressionTypesColorPdf CompressionTypePdf
        {
            get
            {
                return (CompressionTypesColorPdf)CompressionTypeInt;
            }
            set
            {
                CompressionTypeInt = (int)value;
            }
        }

        /// <summary>
        /// Shares CompressionTypeInt with CompressionTypePdf. Setting CompressionTypePdf to Jpeg
        /// stores 3, and this property then also reads Jpeg.
        /// </summary>
        public CompressionTypesColorImage CompressionTypeImage
        {
            get
            {
                return (CompressionTypesColorImage)CompressionTypeInt;
            }
            set
            {
                CompressionTypeInt = (int)value;
            }
        }




        /// <summary>
        /// Translates the stored choice for ImageMagick; a stored value such as 7 matches no case
        /// and throws.
        /// </summary>
        public CompressionMethod CompressionTypeImageMagick
        {
            get
            {
                switch (CompressionTypeImage)
                {
                    case CompressionTypesColorImage.Zip:
                        return CompressionMethod.Zip;
                    case CompressionTypesColorImage.LZW:
                        return CompressionMethod.LZW;
                    case CompressionTypesColorImage.Jpeg:
                        return CompressionMethod.JPEG;
                    case CompressionTypesColorImage.None:
                        return CompressionMethod.NoCompression;
                    default:
                        throw new Exception("Unknown ImageMagick compression type: " + CompressionTypeImage);
                }
            }
        }

        /// <summary>
        /// Gives the same result as CompressionTypeImageMagick for every value, because both enums
        /// read the same integer with identical numbers.
        /// </summary>
        public CompressionMethod CompressionTypePdfMagick
        {
            get
            {
                switch (CompressionTypePdf)
                {
                    case CompressionTypesColorPdf.Zip:
                        return CompressionMethod.Zip;
                    case CompressionTypesColorPdf.LZW:
                        return CompressionMethod.LZW;
                    case CompressionTypesColorPdf.Jpeg:
                        return CompressionMethod.JPEG;
                    case CompressionTypesColorPdf.None:
                        return CompressionMethod.NoCompression;
                    default:
                        throw new Exception("Unknown ImageMagick compression type: " + CompressionTypeImage);
                }
            }
        }

        /// <summary>
        /// Saved and loaded as a plain integer; this class enforces no range on it.
        /// </summary>
        public int Quality { get; set; }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            // This fixed element name must match the one LoadFromXml selects; the base class's
            // type-name element is not used here.
            var CompressionSettingsColor = xml.CreateElement("CompressionSettingsColor");
            var TifCompressionType = xml.CreateElement("CompressionTypeInt");
            TifCompressionType.InnerText = CompressionTypeInt.ToString();
            CompressionSettingsColor.AppendChild(TifCompressionType);

            var Quality = xml.CreateElement("Quality");
            Quality.InnerText = this.Quality.ToString();
            CompressionSettingsColor.AppendChild(Quality);

            return CompressionSettingsColor;
        }

        public override CompressionSettingsBase LoadFromXml(XmlNode xnMain, bool optional)
        {
            // Finds this part's child element under the node given, as written by
            // BaseCompressionSettings.SaveToXml.
            XmlNode xn = xnMain.SelectSingleNode("CompressionSettingsColor");
            CompressionTypeInt = SettingsLoader.LoadInteger(xn, "CompressionTypeInt", optional);
            Quality = SettingsLoader.LoadInteger(xn, "Quality", optional);
            return this;
        }

        /// <summary>
        /// No rules are checked; an empty list is returned.
        /// </summary>
        public override List<ValidateResult> Validate(List<Guid> parentIds) 
        {
            return new List<ValidateResult>();
        }
    }

    [Serializable]
    public class CompressionSettingsMono: CompressionSettingsBase
    {
        /// <summary>
        /// The mono enums mirror the color ones but put Group4 at 3 where color has Jpeg. A stored
        /// 3 therefore means Group4 in the mono part and Jpeg in the color part.
        /// </summary>
        public enum CompressionTypesMonoImage
        {
            None = 0,
            Zip = 1,
            LZW = 2,
            Group4 = 3
        }

        public enum CompressionTypesMonoPdf
        {
            None = 0,
            Zip = 1,
            LZW = 2,
            Group4 = 3,
        }

        public enum CompressionTypesMonoTarget
        {
            Tif = 0,
            Jpeg = 1,
            Pdf = 2,
        }


        public CompressionSettingsMono()
        {
        }

        /// <summary>
        /// Stored choice shared by CompressionTypePdf and CompressionTypeImage, as in the color
        /// part.
        /// </summary>
        public int CompressionTypeInt { get; set; }


        public CompressionTypesMonoPdf CompressionTypePdf
        {
            get
            {
                return (CompressionTypesMonoPdf)CompressionTypeInt;
            }
            set
            {
                CompressionTypeInt = (int)value;
            }
        }

        public CompressionTypesMonoImage CompressionTypeImage
        {
            get
            {
                return (CompressionTypesMonoImage)CompressionTypeInt;
            }
            set
            {
                CompressionTypeInt = (int)value;
            }
        }




        /// <summary>
        /// A stored 3 maps to ImageMagick Group4; unknown values throw.
        /// </summary>
        public CompressionMethod CompressionTypeImageMagick
        {
            get
            {
                switch (CompressionTypeImage)
                {
                    case CompressionTypesMonoImage.Zip:
                        return CompressionMethod.Zip;
                    case CompressionTypesMonoImage.LZW:
                        return CompressionMethod.LZW;
                    case CompressionTypesMonoImage.Group4:
                        return CompressionMethod.Group4;
                    case CompressionTypesMonoImage.None:
                        return CompressionMethod.NoCompression;
                    default:
                        throw new Exception("Unknown ImageMagick compression type: " + CompressionTypeImage);
                }
            }
        }

        /// <summary>
        /// Gives the same mapping as CompressionTypeImageMagick, since both enums read
        /// CompressionTypeInt with matching numbers.
        /// </summary>
        public CompressionMethod CompressionTypePdfMagick
        {
            get
            {
                switch (CompressionTypePdf)
                {
                    case CompressionTypesMonoPdf.Zip:
                        return CompressionMethod.Zip;
                    case CompressionTypesMonoPdf.LZW:
                        return CompressionMethod.LZW;
                    case CompressionTypesMonoPdf.Group4:
                        return CompressionMethod.Group4;
                    case CompressionTypesMonoPdf.None:
                        return CompressionMethod.NoCompression;
                    default:
                        throw new Exception("Unknown ImageMagick compression type: " + CompressionTypeImage);
                }
            }
        }

        public int Quality { get; set; }


        public override XmlElement SaveToXml(XmlDocument xml)
        {
            // This element name matches the one LoadFromXml selects below.
            var CompressionSettingsMono = xml.CreateElement("CompressionSettingsMono");
            var TifCompressionType = xml.CreateElement("CompressionTypeInt");
            TifCompressionType.InnerText = CompressionTypeInt.ToString();
            CompressionSettingsMono.AppendChild(TifCompressionType);

            var Quality = xml.CreateElement("Quality");
            Quality.InnerText = this.Quality.ToString();
            CompressionSettingsMono.AppendChild(Quality);

            return CompressionSettingsMono;
        }

        public override CompressionSettingsBase LoadFromXml(XmlNode xnMain, bool optional)
        {
            // Finds this part's child element under the parent node, in the same way as the color
            // part.
            XmlNode xn = xnMain.SelectSingleNode("CompressionSettingsMono");
            CompressionTypeInt = SettingsLoader.LoadInteger(xn, "CompressionTypeInt", optional);
            Quality = SettingsLoader.LoadInteger(xn, "Quality", optional);
            return this;
        }

        public override List<ValidateResult> Validate(List<Guid> parentIds)
        {
            return new List<ValidateResult>();
        }
    }
}
