/*
 * Converts the media of workflow documents into the PDF, TIF, JPEG, text or script-produced form
 * that the conversion settings choose for each file type. It uses Aspose libraries for office,
 * CAD, HTML, email and PDF input, and Magick.NET for raster images. Execute walks each export
 * document's media and sends every file through ConvertFile, which picks a converter by extension.
 * Most converters first write a PDF beside the target and then hand it to ConvertPdf, which can
 * rasterise it, clean it up, optimise it or pass it to the OcrEngineAbbyy engine; ConvertPdf in
 * turn can hand its pages to ConvertImage. Every converter returns the list of output paths that
 * replace the original medium. The shared state is the progress reporter, the cancellation token,
 * the project id that ConvertFile sets and ProcessScript reads, and a lazily created engine
 * guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Web;
using Aspose.Cells;
using Aspose.Pdf;
using CECommon.Structures;
using CECommon.Exceptions;
using CEActRecognition.Settings;
using CEActRecognition.Engines;
using Aspose.Words;
using CECommon.Interfaces;
using Aspose.Slides;
using CEActRemoval;
using CECommon;
using CEScripting;
using CEScriptObjects;
using Aspose.Pdf.Devices;
using CECommon.Settings;
using CEActImageCleanup;
using CEActImageCleanup.Settings;
using PelvaDex.Settings;
using ImageMagick;
using Path = System.IO.Path;
using Document = Aspose.Pdf.Document;
using System.Threading;
using System.Text.RegularExpressions;
using Aspose.Email;
using Aspose.Pdf.Facades;
using System.Xml.Xsl;
using System.Xml;
using System.Reflection;

namespace PelvaDex
{
    /// <summary>
    /// The constructor takes a process id and a cancellation token. They are passed on to every
    /// helper this class creates (ImageCleaner, BlankPageDetectorPdf, OcrEngineAbbyy) and attached
    /// to most progress messages, so one instance belongs to one process run.
    /// </summary>
    public sealed class FileConverter : IActivity, IDisposable
    {
        /// <summary>
        /// Receives every status and error message; the helpers created here report through the
        /// same instance.
        /// </summary>
        private IProgress<ProgressMessage> progress;
        /// <summary>
        /// Checked before each medium in Execute, before each page in the PDF rasterising loop and
        /// after each processed image stream, and handed to helpers and to conversion scripts.
        /// </summary>
        private CancellationToken ct;
        private int processId;
        /// <summary>
        /// Created on the first ABBYY export and reused by every later export from this instance;
        /// it is read and assigned only inside the lock on lockThread.
        /// </summary>
        private OcrEngineAbbyy abbyyEngine;
        /// <summary>
        /// Serialises engine creation and each export call in ConvertAbbyyPdfSingle, so two exports
        /// never run on the shared engine at the same time.
        /// </summary>
        private object lockThread = new object();
        /// <summary>
        /// Overwritten by each ConvertFile(string…) call from settings.ProjectId. ProcessScript
        /// uses it to find the loaded scripting assembly outside the desktop host, so it always
        /// holds the value from the most recent ConvertFile call.
        /// </summary>
        private Guid projectId;

        public FileConverter(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
            this.progress = progress;
            this.ct = ct;
            this.processId = processId;
        }

        /// <summary>
        /// Normalises the extension the way ConvertFile does: drop the dot, upper-case it, map TIFF
        /// to TIF and JPEG to JPG. It then looks the result up with Enum.Parse, which throws for an
        /// extension that is not a SupportedFileFormats member. Returns true only when that
        /// format's conversion target is PDF and its export settings select the ABBYY export type.
        /// </summary>
        public bool IsAbbyyConversion(Settings.ConvertSettings settings, string sFile)
        {
            ConvertTypeSettings conv = settings.GetConvertTypeSettings((SupportedFileFormats)Enum.Parse(typeof(SupportedFileFormats), Path.GetExtension(sFile).Replace(".", "").ToUpper().Replace("TIFF", "TIF").Replace("JPEG", "JPG")));
            // The two 'as' casts assume that a PDF target always carries PdfSettings with
            // PdfExportSettings; any other type would give null here.
            return conv.ConversionFormat == Settings.ConversionFormats.PDF && ((conv.ActiveTypeSettings as PdfSettings).PdfExportSettings as PdfExportSettings).PdfExportType == PdfExportTypes.ABBYY;
        }

        /// <summary>
        /// Replaces each export document's media with the files produced from them. It returns
        /// false only when cancellation is seen before a medium is converted, and true after all
        /// documents; any other outcome is an exception. AbbyyEngine.UnloadEngine is called on all
        /// three exits. For each document the order is: convert every medium, install the new media
        /// list, remove the document if nothing is left, split sub-documents when the Excel path
        /// asked for it, then generate children.
        /// </summary>
        public bool Execute(IDocumentProcess docProcess, SettingsProfile baseSettings, IFieldPopulator pop)
        {
            try
            {
                // Every converter below reads its per-format settings from this profile through
                // GetConvertTypeSettings or ActiveSettings.
                Settings.ConvertSettings conv = baseSettings as Settings.ConvertSettings;

                foreach (WorkflowDocument doc in docProcess.CurrentExportDocuments)
                {
                    try
                    {
                        // Collects the outputs of all media of this document in medium order. One
                        // source medium can expand into several entries, such as sheets, PDF pages
                        // rendered as JPEG, or image frames.
                        List<Medium> newMedia = new List<Medium>();

                        foreach (Medium m in doc.Media)
                        {
                            // Cancellation is only checked here, between media; a conversion
                            // already started runs until it returns, except where a helper checks
                            // the token itself.
                            if (ct.IsCancellationRequested)
                            {
                                AbbyyEngine.UnloadEngine();
                                return false;
                            }

                            // The original path is kept because ConvertFile returns it unchanged
                            // when nothing was converted. The OptimizeWorkingFolder step below
                            // compares against it so that it does not delete a file that is still
                            // a medium.
                            string sMedia = m.FileName;

                            try
                            {
                                // Each output path becomes a new Medium that inherits the source
                                // medium's OCR results (cloned through ObjectCopier), validation
                                // pages, flags, export file, page count and removed pages. Every
                                // part of a split source therefore carries the whole source's
                                // metadata, including its page count.
                                newMedia.AddRange(ConvertFile(m, docProcess, conv, doc).Select(p =>
                                {
                                    Medium newMedium = new Medium(p);
                                    newMedium.OcrResults = ObjectCopier.Clone(m.OcrResults);
                                    newMedium.ValidationPages = m.ValidationPages;
                                    newMedium.IsGenerated = m.IsGenerated;
                                    newMedium.IsForceHighQualityValidationImages = m.IsForceHighQualityValidationImages;
                                    newMedium.IsPreventPdfGeneration = m.IsPreventPdfGeneration;
                                    newMedium.IsForceStandardTextExtraction = m.IsForceStandardTextExtraction;
                                    newMedium.OcrResultsExportFile = m.OcrResultsExportFile;
                                    newMedium.PageCount = m.PageCount;
                                    newMedium.removedPages = m.RemovedPages;
                                    return newMedium;
                                }).ToList());
                            }
                            catch (EmptyDocumentException ex)
                            {
                                // The converters rethrow EmptyDocumentException unchanged. Nothing
                                // is added for this medium, so it drops out of the document, and
                                // processing continues with the next medium. This message is sent
                                // without a process id.
                                progress.Report(new ProgressMessage("Medium '" + m.FileName + "' only contained blank pages and will be removed"));
                            }

                            if (docProcess.OptimizeWorkingFolder)
                            {
                                try
                                {
                                    // Deletes the source file once it is not one of the outputs,
                                    // compared case-insensitively. For example, "a.docx" converted
                                    // to "a_c.pdf" is deleted, while an "a.pdf" returned as it is
                                    // stays. Any failure to delete is swallowed, so the file may
                                    // remain.
                                    if (!newMedia.Any(p => p.FileName.Equals(sMedia, StringComparison.InvariantCultureIgnoreCase)) && File.Exists(sMedia))
                                    {
                                        File.Delete(sMedia);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        // The media list is replaced as a whole; media that ended in
                        // EmptyDocumentException are simply absent from it.
                        doc.Media = newMedia;

                        if (!doc.Media.Any())
                        {
                            // A document with no media left is removed from the process, but the
                            // steps below still run for it in this iteration.
                            docProcess.RemoveDocument(doc, true);
                        }

                        // ConvertFile sets this flag for Excel input that produced more than one
                        // sheet file while ExcelCreateSubDocuments is on. It is cleared before
                        // SeparateMedia so that the split happens only once.
                        if (doc.ExecuteSeparateChildren)
                        {
                            doc.ExecuteSeparateChildren = false;
                            doc.SeparateMedia();
                        }

                        List<SeparationData> sd = new List<SeparationData>();
                        // A document that ends with several media, the first with an extension
                        // starting with ".jp" (such as the per-page output of a PDF-to-JPEG
                        // conversion), gets one SeparationData entry per medium, built from its
                        // own index twice. Otherwise the list stays empty, and GenerateChildren is
                        // called either way.
                        if (doc.Media.Count > 1 && Path.GetExtension(doc.Media[0].FileName).StartsWith(".jp", StringComparison.InvariantCultureIgnoreCase))
                        {
                            for (int i = 0; i < doc.Media.Count; i++)
                            {
                                sd.Add(new SeparationData(i, i, doc.Media[i], false));
                            }
                        }
                        doc.GenerateChildren(sd, true);
                    }
                    catch (Exception e)
                    {
                        // With IgnoreErrorDocuments on and at least one other export document
                        // present, the failing document is marked Error with the exception text
                        // and the loop goes on to the next document. Otherwise, when the setting
                        // is off or this is the only document, the exception is rethrown and the
                        // outer catch unloads the engine before rethrowing again.
                        if (docProcess.ISelectedWorkflow.IgnoreErrorDocuments)
                        {
                            if (docProcess.AllExportDocuments.Any(p => p != doc))
                            {
                                doc.DocumentState.State = DocumentState.DocumentStates.Error;
                                doc.DocumentState.Note = e.Message;
                                progress.Report(new ProgressMessage("Error processing file: " + doc.Media[0].FileName + ". File will be ignored from further processing. Message: " + e.Message, docProcess.ProcessId, ProgressTypes.Error));
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }

                // The engine is unloaded once per Execute call, after all documents are done; the
                // cancellation return and the catch below also unload it.
                AbbyyEngine.UnloadEngine();
            }
            catch (Exception e)
            {
                AbbyyEngine.UnloadEngine();
                throw;
            }
            return true;
        }

        /// <summary>
        /// Handles the Aspose.Words family, including plain text and XML that is not turned into an
        /// invoice view. The file is loaded, with configured passwords if it is protected, and then
        /// either copied unchanged (NONE) or saved as a PDF beside the target and post-processed.
        /// The per-format settings come from the upper-cased source extension. Any failure is
        /// wrapped in AsposeConversionException, labelled "(TIF)" for TIF targets and "(PDF)" for
        /// all others, including JPEG.
        /// </summary>
        private List<string> ConvertAsposeWords(string srcFile, string destFile, ConvertSettings conv, WorkflowDocument wfd, IDocumentProcess docProcess)
        {
            string sSrcExt = Path.GetExtension(srcFile).ToUpper().Replace(".", "");
            ConvertTypeSettings conv2 = conv.GetConvertTypeSettings((SupportedFileFormats)Enum.Parse(typeof(SupportedFileFormats), sSrcExt));
            List<string> dest = new List<string>();
            try
            {
                Aspose.Words.Document document = null;
                if (Path.GetExtension(srcFile).ToLower().Equals(".txt"))
                {
                    document = new Aspose.Words.Document(srcFile);

                    // If the text as loaded contains either of the two marker characters, the file
                    // is read again explicitly as UTF-8 and written with Encoding.UTF8 to a
                    // sibling named "<source>NoBom.txt", which is then loaded instead. For
                    // example, "notes_cco.txt" gives "notes_cco.txtNoBom.txt", which is left on
                    // disk.
                    if (document.GetText().Contains("Ã") || document.GetText().Contains("±"))
                    {
                        UTF8Encoding encoding = new UTF8Encoding(false);
                        string sContDoc = File.ReadAllText(srcFile, encoding);
                        File.WriteAllText(srcFile + "NoBom.txt", sContDoc, Encoding.UTF8);

                        document = new Aspose.Words.Document(srcFile + "NoBom.txt");
                    }
                }
                else
                {
                    try
                    {
                        document = new Aspose.Words.Document(srcFile);
                    }
                    catch (Aspose.Words.IncorrectPasswordException e)
                    {
                        // Only an IncorrectPasswordException starts this loop. Each configured
                        // password is tried in list order, the first one that opens the file wins,
                        // and the exception from the last failed attempt is rethrown. With an
                        // empty list no attempt is made, document stays null and the next call
                        // throws, which the outer catch wraps.
                        for (int i = 0; i < conv2.ActiveTypeSettings.WordPassWords.Count; i++)
                        {
                            try
                            {
                                document = new Aspose.Words.Document(srcFile, new Aspose.Words.Loading.LoadOptions(conv2.ActiveTypeSettings.WordPassWords[i]));
                                break;
                            }
                            catch (Aspose.Words.IncorrectPasswordException ie)
                            {
                                if (i == conv2.ActiveTypeSettings.WordPassWords.Count - 1)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                    // Table layout is updated only for non-text input; the TXT branch above skips
                    // it.
                    document.UpdateTableLayout();
                }

                // NONE copies the untouched source over the target, deleting an existing target
                // first, and returns that single path.
                if (conv2.ConversionFormat == Settings.ConversionFormats.NONE)
                {
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }
                    File.Copy(srcFile, destFile);
                    dest.Add(destFile);
                }
                else
                {
                    Aspose.Words.Saving.PdfSaveOptions pdfsaveoption = new Aspose.Words.Saving.PdfSaveOptions();
                    pdfsaveoption.ImageCompression = Aspose.Words.Saving.PdfImageCompression.Jpeg;
                    // The downsampling resolution is taken from the cleanup settings of
                    // conv.ActiveSettings, not from the per-extension conv2, and only when
                    // ResampleDpiLowerLimit is above zero; otherwise the Aspose default applies.
                    if (((conv.ActiveSettings.ActiveTypeSettings.ImageCleanupSettings as CleanupSettings).ResampleDpiLowerLimit > 0))
                    {
                        pdfsaveoption.DownsampleOptions.Resolution = (conv.ActiveSettings.ActiveTypeSettings.ImageCleanupSettings as CleanupSettings).ResampleDpiLowerLimit;
                    }

                    pdfsaveoption.UseHighQualityRendering = true;

                    // Text files get 14.4-point margins on all four sides of every section before
                    // saving.
                    if (Path.GetExtension(srcFile).Equals(".txt", StringComparison.InvariantCultureIgnoreCase))
                    {
                        foreach (Aspose.Words.Section section in (document.Sections))
                        {
                            Aspose.Words.PageSetup pageSetup = section.PageSetup;
                            pageSetup.TopMargin = 14.4;
                            pageSetup.RightMargin = 14.4;
                            pageSetup.BottomMargin = 14.4;
                            pageSetup.LeftMargin = 14.4;
                        }
                    }

                    PdfSettings pdfSet = conv2.ActiveTypeSettings as PdfSettings;
                    // Only PDF/A-1a and PDF/A-1b are mapped to Aspose.Words compliance levels; any
                    // other format keeps the default compliance of the save options.
                    if (pdfSet != null && pdfSet.PdfComplianceFormat == PdfComplianceFormats.PDF_A_1a)
                    {
                        pdfsaveoption.Compliance = Aspose.Words.Saving.PdfCompliance.PdfA1a;
                    }
                    if (pdfSet != null && pdfSet.PdfComplianceFormat == PdfComplianceFormats.PDF_A_1b)
                    {
                        pdfsaveoption.Compliance = Aspose.Words.Saving.PdfCompliance.PdfA1b;
                    }

                    // The PDF is always written under the target's name with a .pdf extension. For
                    // a PDF target that is the target itself; for TIF or JPEG it is an
                    // intermediate, for example "a_c.pdf" for the target "a_c.tif".
                    document.Save(Path.ChangeExtension(destFile, ".pdf"), pdfsaveoption);

                    // The target path is returned as it is for NONE-free PDF targets; for TIF and
                    // JPEG, and for the extra PDF pass, the list is replaced below by what
                    // ConvertPdf returns.
                    dest.Add(destFile);

                    if (conv2.ConversionFormat == Settings.ConversionFormats.PDF)
                    {
                        // For a PDF target, a second pass through ConvertPdf runs on the file in
                        // place when non-default export settings select ABBYY or the cleanup
                        // settings are not default. isSrcTemp is false, so the file is never
                        // deleted by that pass.
                        if ((!pdfSet.PdfExportSettings.IsDefault && (pdfSet.PdfExportSettings as PdfExportSettings).PdfExportType == PdfExportTypes.ABBYY) || !pdfSet.ImageCleanupSettings.IsDefault)
                        {
                            dest = ConvertPdf(destFile, destFile, conv2, false, wfd, docProcess);
                        }
                    }
                    if (conv2.ConversionFormat == Settings.ConversionFormats.TIF || conv2.ConversionFormat == Settings.ConversionFormats.JPEG)
                    {
                        // ConvertPdf rasterises the intermediate PDF into the real target. Since
                        // isSrcTemp is true, it deletes the intermediate afterwards unless that
                        // file is itself one of the results.
                        dest = ConvertPdf(Path.ChangeExtension(destFile, ".pdf"), destFile, conv2, true, wfd, docProcess);
                    }
                }
                return dest;
            }
            catch (Exception ex)
            {
                if (conv2.ConversionFormat != Settings.ConversionFormats.TIF)
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertWord (PDF) -- Message: {1}", srcFile, ex.Message), srcFile);
                }
                else
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertWord (TIF) -- Message: {1}", srcFile, ex.Message), srcFile);
                }
            }
        }

        /// <summary>
        /// Renders a CAD drawing into a PDF whose page has A4 proportions in pixels at the chosen
        /// DPI. It then routes the result like ConvertAsposeWords: a plain copy for NONE, an extra
        /// ConvertPdf pass for ABBYY or cleanup on a PDF target, and rasterising for TIF and JPEG.
        /// Failures are wrapped in AsposeConversionException.
        /// </summary>
        private List<string> ConvertAsposeCad(string srcFile, string destFile, ConvertSettings conv, WorkflowDocument wfd, IDocumentProcess docProcess)
        {
            string sSrcExt = Path.GetExtension(srcFile).ToUpper().Replace(".", "");
            ConvertTypeSettings conv2 = conv.GetConvertTypeSettings((SupportedFileFormats)Enum.Parse(typeof(SupportedFileFormats), sSrcExt));

            List<string> dest = new List<string>();
            try
            {
                if (conv2.ConversionFormat == Settings.ConversionFormats.NONE)
                {
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }
                    File.Copy(srcFile, destFile);
                    dest.Add(destFile);
                }
                else
                {
                    PdfSettings pdfSettings = conv2.ActiveTypeSettings as PdfSettings;
                    // The loaded image is cast to CadImage. A file that Aspose.CAD loads as
                    // another image type throws InvalidCastException here, which the outer catch
                    // wraps.
                    using (Aspose.CAD.FileFormats.Cad.CadImage image = (Aspose.CAD.FileFormats.Cad.CadImage)Aspose.CAD.Image.Load(srcFile))
                    {
                        CleanupSettings cleanupSettings = conv2.ActiveTypeSettings.ImageCleanupSettings as CleanupSettings;
                        // The DPI is 300 unless cleanup settings exist, are not default and give a
                        // positive ResampleDpiLowerLimit. Traced: 300 DPI gives 8.27×300 = 2481 by
                        // 11.69×300 = 3507 pixels, since the casts truncate, and 200 DPI gives
                        // 1654 by 2338.
                        int dpi = 300;
                        if (cleanupSettings != null && !cleanupSettings.IsDefault && cleanupSettings.ResampleDpiLowerLimit > 0)
                        {
                            dpi = cleanupSettings.ResampleDpiLowerLimit;
                        }
                        int iPxWidth = (int)(8.27 * dpi); //210 = A4 width
                        int iPxHeight = (int)(11.69 * dpi); //297 = A4 height

                        // The rasterisation uses object colours on a white background, with
                        // anti-aliased text and lines and bicubic interpolation, and with layout
                        // auto-scaling switched off so that the page size set here applies.
                        progress.Report(new ProgressMessage($"Converting DWG with dimensions {iPxWidth}x{iPxHeight} pixels ({dpi} DPI)", processId, ProgressTypes.Conversion));

                        // Export pdf
                        var options = new Aspose.CAD.ImageOptions.PdfOptions
                        {
                            VectorRasterizationOptions = new Aspose.CAD.ImageOptions.CadRasterizationOptions
                            {
                                AutomaticLayoutsScaling = false,
                                NoScaling = false,
                                PageWidth = iPxWidth,
                                PageHeight = iPxHeight,
                                DrawType = Aspose.CAD.FileFormats.Cad.CadDrawTypeMode.UseObjectColor,
                                BackgroundColor = Aspose.CAD.Color.White,
                                GraphicsOptions = new Aspose.CAD.ImageOptions.GraphicsOptions()
                                {
                                    TextRenderingHint = Aspose.CAD.TextRenderingHint.AntiAlias,
                                    SmoothingMode = Aspose.CAD.SmoothingMode.AntiAlias,
                                    InterpolationMode = Aspose.CAD.InterpolationMode.HighQualityBicubic
                                }
                            }
                        };
                        // The PDF is saved under destFile's .pdf name; for TIF and JPEG targets the
                        // rasterising step below reads it from there.
                        image.Save(Path.ChangeExtension(destFile, ".pdf"), options);
                        // The target path is listed even though the file was saved under its .pdf
                        // name; the two are the same only for a PDF target.
                        dest.Add(destFile);
                    }

                    if (conv2.ConversionFormat == Settings.ConversionFormats.PDF)
                    {

                        if ((!pdfSettings.PdfExportSettings.IsDefault && (pdfSettings.PdfExportSettings as PdfExportSettings).PdfExportType == PdfExportTypes.ABBYY) || !pdfSettings.ImageCleanupSettings.IsDefault)
                        {
                            dest = ConvertPdf(destFile, destFile, conv2, false, wfd, docProcess);
                        }
                    }
                    if (conv2.ConversionFormat == Settings.ConversionFormats.TIF || conv2.ConversionFormat == Settings.ConversionFormats.JPEG)
                    {
                        dest = ConvertPdf(Path.ChangeExtension(destFile, ".pdf"), destFile, conv2, true, wfd, docProcess);
                    }
                }
                return dest;
            }
            catch (Exception ex)
            {
                if (conv2.ConversionFormat != Settings.ConversionFormats.TIF)
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertCad (PDF) -- Message: {1}", srcFile, ex.Message), srcFile);
                }
                else
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertWord (TIF) -- Message: {1}", srcFile, ex.Message), srcFile);
                }
            }
        }
        /// <summary>
        /// Converts presentations in the same pattern as ConvertAsposeWords, with three
        /// differences. JPEG quality inside the PDF comes from the compression settings' MaxQuality
        /// (100 when there are none). PDF/A-1b is set at save time, while PDF/A-1a is reached only
        /// through a ConvertPdf pass. For a PDF target, the extra pass runs for any non-default
        /// export settings, not only for ABBYY.
        /// </summary>
        private List<string> ConvertAsposeSlides(string srcFile, string destFile, ConvertSettings conv, WorkflowDocument wfd, IDocumentProcess docProcess)
        {
            string sSrcExt = Path.GetExtension(srcFile).ToUpper().Replace(".", "");
            ConvertTypeSettings conv2 = conv.GetConvertTypeSettings((SupportedFileFormats)Enum.Parse(typeof(SupportedFileFormats), sSrcExt));

            List<string> dest = new List<string>();
            try
            {
                if (conv2.ConversionFormat == Settings.ConversionFormats.NONE)
                {
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }
                    File.Copy(srcFile, destFile);
                    dest.Add(destFile);
                }
                else
                {
                    Presentation presentation = null;
                    try
                    {
                        presentation = new Presentation(srcFile);
                    }
                    catch (Aspose.Slides.InvalidPasswordException e)
                    {
                        // Entered only on InvalidPasswordException: the passwords are tried in
                        // order, the first success wins, and the last failure is rethrown. An
                        // empty list leaves presentation null.
                        for (int i = 0; i < conv2.ActiveTypeSettings.PptPassWords.Count; i++)
                        {
                            try
                            {
                                presentation = new Presentation(srcFile, new Aspose.Slides.LoadOptions { Password = conv2.ActiveTypeSettings.PptPassWords[i] });
                                break;
                            }
                            catch (Aspose.Slides.InvalidPasswordException ie)
                            {
                                if (i == conv2.ActiveTypeSettings.PptPassWords.Count - 1)
                                {
                                    throw;
                                }
                            }
                        }
                    }

                    Aspose.Slides.Export.PdfOptions options = new Aspose.Slides.Export.PdfOptions();
                    int iMaxQuality = 100;
                    if (conv2.ActiveTypeSettings.CompressionSettings != null)
                    {
                        iMaxQuality = (conv2.ActiveTypeSettings.CompressionSettings as BaseCompressionSettings).MaxQuality;
                    }
                    // MaxQuality is narrowed to a byte for Aspose.Slides, so the setting is
                    // expected to lie in 0–100.
                    options.JpegQuality = (byte)iMaxQuality;
                    options.SaveMetafilesAsPng = true;
                    options.TextCompression = Aspose.Slides.Export.PdfTextCompression.Flate;

                    PdfSettings pdfSettings = conv2.ActiveTypeSettings as PdfSettings;
                    if (pdfSettings != null && pdfSettings.PdfComplianceFormat == PdfComplianceFormats.PDF_A_1b)
                    {
                        options.Compliance = Aspose.Slides.Export.PdfCompliance.PdfA1b;
                    }
                    presentation.Save(Path.ChangeExtension(destFile, ".pdf"), Aspose.Slides.Export.SaveFormat.Pdf, options);

                    dest.Add(destFile);

                    // PDF/A-1a takes precedence over the ordinary PDF pass. ConvertPdf gets the
                    // same path as source and target with isSrcTemp true, and it deletes that file
                    // afterwards only when the file is not among its results.
                    if (pdfSettings != null && pdfSettings.PdfComplianceFormat == PdfComplianceFormats.PDF_A_1a)
                    {
                        dest = ConvertPdf(destFile, destFile, conv2, true, wfd, docProcess);
                    }
                    else if (conv2.ConversionFormat == Settings.ConversionFormats.PDF)
                    {
                        if (!pdfSettings.PdfExportSettings.IsDefault || !pdfSettings.ImageCleanupSettings.IsDefault)
                        {
                            dest = ConvertPdf(destFile, destFile, conv2, false, wfd, docProcess);
                        }
                    }
                    if (conv2.ConversionFormat == Settings.ConversionFormats.TIF || conv2.ConversionFormat == Settings.ConversionFormats.JPEG)
                    {
                        dest = ConvertPdf(Path.ChangeExtension(destFile, ".pdf"), destFile, conv2, true, wfd, docProcess);
                    }
                    // The presentation is disposed only after all passes, and only when none of
                    // them threw.
                    presentation.Dispose();
                }
                return dest;
            }
            catch (Exception ex)
            {
                if (conv2.ConversionFormat != Settings.ConversionFormats.TIF)
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertPowerpoint (PDF) -- Message: {1}", srcFile, ex.Message), srcFile);
                }
                else
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertPowerpoint (TIF) -- Message: {1}", srcFile, ex.Message), srcFile);
                }
            }
        }

        /// <summary>
        /// Converts a workbook sheet by sheet. Each visible, non-empty sheet is laid out, saved as
        /// its own PDF, stripped of blank pages and kept only if any page remains. The sheet PDFs
        /// can then be merged, and each result is routed like in the other converters. The returned
        /// flag is true when more than one file results and ExcelCreateSubDocuments is on;
        /// ConvertFile stores it on the document so that Execute splits it.
        /// </summary>
        private (List<string>, bool) ConvertAsposeCells(string srcFile, string destFile, ConvertSettings conv, WorkflowDocument wfd, IDocumentProcess docProcess)
        {
            String sSrcExt = Path.GetExtension(srcFile).ToUpper().Replace(".", "");
            ConvertTypeSettings conv2 = conv.GetConvertTypeSettings((SupportedFileFormats)Enum.Parse(typeof(SupportedFileFormats), sSrcExt));
            // pdf is null unless the active type settings are PdfSettings, so the check
            // conv2.ActiveTypeSettings == pdf below means "these are PdfSettings".
            PdfSettings pdf = conv2.ActiveTypeSettings as PdfSettings;

            try
            {
                List<string> destFiles = new List<string>();
                // NONE copies the source over the target and returns at once with the flag false.
                if (conv2.ConversionFormat == Settings.ConversionFormats.NONE)
                {
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }
                    File.Copy(srcFile, destFile);
                    destFiles.Add(destFile);
                    return (destFiles, false);
                }
                else
                {
                    Workbook workbook = null;
                    try
                    {
                        workbook = new Workbook(srcFile);
                    }
                    catch (Exception e)
                    {
                        // Any exception from the first load starts this loop, not only a password
                        // error. A retry ends in a rethrow when its message is not "Invalid
                        // password" (compared case-insensitively) or when it was the last
                        // password. With an empty list the workbook stays null.
                        for (int i = 0; i < conv2.ActiveTypeSettings.ExcelPassWords.Count; i++)
                        {
                            try
                            {
                                workbook = new Workbook(srcFile, new Aspose.Cells.LoadOptions { Password = conv2.ActiveTypeSettings.ExcelPassWords[i] });
                                break;
                            }
                            catch (Exception ie)
                            {
                                if (!ie.Message.Equals("Invalid password", StringComparison.InvariantCultureIgnoreCase) || i == conv2.ActiveTypeSettings.ExcelPassWords.Count - 1)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                    Aspose.Cells.PdfSaveOptions pdfsaveoption = new Aspose.Cells.PdfSaveOptions();

                    int iMaxQuality = 100;
                    if (conv2.ActiveTypeSettings.CompressionSettings != null)
                    {
                        iMaxQuality = (conv2.ActiveTypeSettings.CompressionSettings as BaseCompressionSettings).MaxQuality;
                    }
                    // Images are resampled to the cleanup ResampleDpiLowerLimit when it is
                    // positive, else to 300 DPI, at MaxQuality or 100. For example, a limit of 0
                    // and no compression settings give SetImageResample(300, 100).
                    int iDpiResample = (conv2.ActiveTypeSettings.ImageCleanupSettings as CleanupSettings).ResampleDpiLowerLimit > 0 ? (conv2.ActiveTypeSettings.ImageCleanupSettings as CleanupSettings).ResampleDpiLowerLimit : 300;
                    pdfsaveoption.SetImageResample(iDpiResample, iMaxQuality);

                    if (conv2.ActiveTypeSettings == pdf)
                    {
                        if (pdf.PdfComplianceFormat == PdfComplianceFormats.PDF_A_1b)
                        {
                            pdfsaveoption.Compliance = Aspose.Cells.Rendering.PdfCompliance.PdfA1b;
                        }
                    }

                    // Holds the names of the sheets that were visible on entry, each framed by
                    // "||" so that a lookup matches whole names. For sheets A (visible), B
                    // (hidden) and C (visible), the string becomes "||A||C||", and after this loop
                    // only A is still visible, with iVisFirstSheet 0.
                    string visibleSheets = "||";
                    string sVisibleSheetName = "";
                    int iVisFirstSheet = 0;
                    //check if there are hidden sheets
                    for (int i = 0; i < workbook.Worksheets.Count; i++)
                    {
                        if (workbook.Worksheets[i].IsVisible)
                        {
                            visibleSheets += workbook.Worksheets[i].Name + "||";
                            // Only the first visible sheet stays visible, because
                            // sVisibleSheetName is still empty only while that first sheet is
                            // handled.
                            workbook.Worksheets[i].IsVisible = String.IsNullOrEmpty(sVisibleSheetName);
                            if (String.IsNullOrEmpty(sVisibleSheetName))
                            {
                                sVisibleSheetName = workbook.Worksheets[i].Name;
                                iVisFirstSheet = i;
                            }
                        }
                    }

                    //compensate user selection
                    for (int i = 0; i < workbook.Worksheets.Count; i++)
                    {
                        // Walks the originally visible sheets and keeps exactly one of them
                        // visible at a time: the current sheet is shown and the previous one
                        // hidden, so the save below sees only the current sheet. In the A, B, C
                        // example, A is saved first, B is skipped as hidden, then C is shown, A
                        // hidden, and C saved.
                        if (visibleSheets.Contains("||" + workbook.Worksheets[i].Name + "||"))
                        {
                            Worksheet sheet = workbook.Worksheets[i];
                            sheet.IsVisible = true;
                            if (workbook.Worksheets[i].Name != sVisibleSheetName)
                            {
                                workbook.Worksheets[iVisFirstSheet].IsVisible = false;
                                sVisibleSheetName = sheet.Name;
                                iVisFirstSheet = i;
                            }

                            // An empty sheet (no data rows, no shapes and no display range) is
                            // skipped unless it is the last sheet and nothing has been produced
                            // yet. That way, a workbook whose sheets are all empty still renders
                            // its last sheet.
                            if (sheet.Cells.MaxDataRow == -1 && sheet.Shapes.Count == 0 && (sheet.Cells.MaxDisplayRange?.GetEnumerator().MoveNext() != true) && (i < workbook.Worksheets.Count - 1 || destFiles.Any()))
                            {
                                continue;
                            }
                            if (conv2.ActiveTypeSettings.ExcelAutofitColumns)
                            {
                                sheet.AutoFitColumns();
                            }
                            // Scaling makes the sheet one page wide, with FitToPagesTall 0 leaving
                            // the page count in height to Aspose.Cells.
                            if (conv2.ActiveTypeSettings.ExcelScalingFormat != ScalingFormats.Disabled)
                            {
                                sheet.PageSetup.FitToPagesWide = 1;
                                sheet.PageSetup.FitToPagesTall = 0;
                                if (conv2.ActiveTypeSettings.ExcelScalingFormat == ScalingFormats.A4)
                                {
                                    sheet.PageSetup.PaperSize = PaperSizeType.PaperA4;
                                    if (conv2.ActiveTypeSettings.ExcelDeleteBlankColumns)
                                    {
                                        sheet.Cells.DeleteBlankColumns();
                                    }
                                    sheet.PageSetup.Orientation = PageOrientationType.Portrait;
                                    Aspose.Cells.Rendering.SheetRender wsr = new Aspose.Cells.Rendering.SheetRender(sheet, new Aspose.Cells.Rendering.ImageOrPrintOptions());

                                    var scale = wsr.PageScale;

                                    // The scale is measured on A4 portrait. Below 0.75 the sheet
                                    // switches to landscape, and below 0.5 to A3 landscape. For
                                    // example, a scale of 0.6 gives A4 landscape and 0.4 gives A3.
                                    if (scale < 0.75)
                                    {
                                        sheet.PageSetup.Orientation = PageOrientationType.Landscape;

                                        if (scale < 0.50)
                                        {
                                            sheet.PageSetup.PaperSize = PaperSizeType.PaperA3;
                                            sheet.PageSetup.Orientation = PageOrientationType.Landscape;
                                            if (conv2.ActiveTypeSettings.ExcelThrowErrorBelowA3Scale != 0)
                                            {
                                                wsr = new Aspose.Cells.Rendering.SheetRender(sheet, new Aspose.Cells.Rendering.ImageOrPrintOptions());
                                                // The A3 layout is measured again and compared in
                                                // percent. With ExcelThrowErrorBelowA3Scale 30 and a
                                                // new scale of 0.28, 28 < 30 and the conversion
                                                // fails; a setting of 0 skips the check.
                                                if (wsr.PageScale * 100 < conv2.ActiveTypeSettings.ExcelThrowErrorBelowA3Scale)
                                                {
                                                    throw new Exception("Excel conversion exceeds min allowed scaling on A3 papersize: " + (wsr.PageScale * 100).ToString() + "%");
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other scaling format uses the paper size given by
                                    // ScalingFormatAsposeCells, always in landscape and with no
                                    // scale check.
                                    sheet.PageSetup.PaperSize = conv2.ActiveTypeSettings.ScalingFormatAsposeCells;
                                    sheet.PageSetup.Orientation = PageOrientationType.Landscape;
                                }
                            }

                            string sheetFile = "";
                            if (workbook.Worksheets.Count > 1)
                            {
                                // With several sheets, each file gets the sheet name and index
                                // inserted before the extension. For example, target "book_c.pdf"
                                // and sheet "Sales" at index 2 give "book_c_Sales_2.pdf"; a single
                                // sheet uses the target name itself.
                                sheetFile = destFile.Replace(Path.GetFileName(destFile), Path.GetFileNameWithoutExtension(destFile) + "_" + sheet.Name + "_" + i + Path.GetExtension(destFile));
                            }
                            else
                            {
                                sheetFile = destFile;
                            }
                            // The whole workbook is saved, but at this point only the current
                            // sheet is visible. The PDF always goes to the .pdf sibling of
                            // sheetFile, even for TIF or JPEG targets.
                            workbook.Save(Path.ChangeExtension(sheetFile, ".pdf"), pdfsaveoption);
                            bool bIsBlank = false;
                            Document doc = new Document(Path.ChangeExtension(sheetFile, ".pdf"));
                            // ExcelThrowErrorOnMaxPages is compared against the rendered PDF's
                            // page count before blank pages are removed; 0 or less disables the
                            // limit.
                            if (conv2.ActiveTypeSettings.ExcelThrowErrorOnMaxPages > 0 && doc.Pages.Count > conv2.ActiveTypeSettings.ExcelThrowErrorOnMaxPages)
                            {
                                throw new Exception("Excel conversion exceeds max allowed amount of pdf pages");
                            }
                            BlankPageDetectorPdf bpd = new BlankPageDetectorPdf(progress, processId, ct);
                            // The detector runs on a throwaway WorkflowDocument for this sheet's
                            // PDF. Its PageIndex is zero-based, hence the +1 for Aspose.Pdf's
                            // one-based pages. Deleting from the highest index down keeps the
                            // lower indexes valid: blanks at 0 and 2 of three pages delete page 3,
                            // then page 1.
                            foreach (IAlternative iPg in bpd.Execute(new WorkflowDocument(Path.ChangeExtension(sheetFile, ".pdf"), new Medium(Path.ChangeExtension(sheetFile, ".pdf")))).OrderByDescending(p => p.PageIndex))
                            {
                                doc.Pages.Delete(iPg.PageIndex + 1);
                            }
                            // A sheet whose pages were all blank is deleted from disk and not
                            // listed. Otherwise the cleaned PDF overwrites the rendered one.
                            bIsBlank = doc.Pages.Count() == 0;

                            doc.Save(Path.ChangeExtension(sheetFile, ".pdf"));
                            doc.Dispose();
                            if (!bIsBlank)
                            {
                                destFiles.Add(sheetFile);
                            }
                            else
                            {
                                File.Delete(Path.ChangeExtension(sheetFile, ".pdf"));
                            }
                        }
                    }
                    // The workbook is disposed only after every sheet is written; on an exception
                    // it is not disposed here.
                    workbook.Dispose();
                }

                List<Document> docs = new List<Document>();
                // Merging reads destFiles[0], so at least one non-blank sheet must exist. The
                // merged file is written next to the source with a .pdf extension, and it replaces
                // the per-sheet list under the target's extension. The per-sheet PDFs stay on disk.
                if (conv2.ActiveTypeSettings.ExcelMergeSheets)
                {
                    Document outDoc = new Document(Path.ChangeExtension(destFiles[0], ".pdf"));
                    for (int i = 1; i < destFiles.Count; i++)
                    {
                        Document partDoc = new Document(Path.ChangeExtension(destFiles[i], ".pdf"));
                        outDoc.Pages.Add(partDoc.Pages);
                        docs.Add(partDoc);
                    }
                    // Traced: for source "book.xlsx" and target "book_c.pdf", the merged file is
                    // "book.pdf", and the list becomes ["book.pdf"]. For a TIF target the list
                    // becomes ["book.tif"], and the routing below rasterises "book.pdf" into it.
                    outDoc.Save(Path.ChangeExtension(srcFile, ".pdf"));
                    destFiles.Clear();
                    destFiles.Add(Path.ChangeExtension(srcFile, Path.GetExtension(destFile)));
                    outDoc.Dispose();
                    docs.ForEach(p => p.Dispose());
                }

                List<string> dest = new List<string>();
                foreach (string file in destFiles)
                {
                    // Routing per output file. PDF/A-1a and OCR or cleanup passes go through
                    // ConvertPdf. TIF and JPEG are rasterised from the .pdf sibling. A plain PDF
                    // file is added as it is, unless it went through ConvertPdf or is PDF/A-1a or
                    // ABBYY, whose results come from ConvertPdf instead.
                    if (conv2.ActiveTypeSettings == pdf && pdf.PdfComplianceFormat == PdfComplianceFormats.PDF_A_1a)
                    {
                        dest.AddRange(ConvertPdf(file, file, conv2, true, wfd, docProcess));
                    }
                    else if (conv2.ConversionFormat == Settings.ConversionFormats.PDF)
                    {
                        if (!pdf.PdfExportSettings.IsDefault || !pdf.ImageCleanupSettings.IsDefault)
                        {
                            dest.AddRange(ConvertPdf(file, file, conv2, false, wfd, docProcess));
                            continue;
                        }
                    }
                    if (conv2.ConversionFormat == Settings.ConversionFormats.TIF || conv2.ConversionFormat == Settings.ConversionFormats.JPEG)
                    {
                        dest.AddRange(ConvertPdf(Path.ChangeExtension(file, ".pdf"), file, conv2, true, wfd, docProcess));
                    }
                    if (conv2.ConversionFormat == Settings.ConversionFormats.PDF && pdf.PdfComplianceFormat != PdfComplianceFormats.PDF_A_1a && (pdf.PdfExportSettings as PdfExportSettings).PdfExportType != PdfExportTypes.ABBYY)
                    {
                        dest.Add(file);
                    }
                }
                // Traced: three kept sheet files with ExcelCreateSubDocuments on return (three
                // paths, true); a merged workbook returns one path and false.
                return (dest, dest.Count > 1 && conv2.ActiveTypeSettings.ExcelCreateSubDocuments);

            }
            catch (Exception ex)
            {
                if (conv2.ConversionFormat != Settings.ConversionFormats.TIF)
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertExcel (PDF) -- Message: {1}", srcFile, ex.Message), srcFile);
                }
                else
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertExcel (TIF) -- Message: {1}", srcFile, ex.Message), srcFile);
                }
            }
        }

        /// <summary>
        /// A page counts as blank only when it has no content operators and no annotations at all.
        /// </summary>
        private bool IsPageBlank(Aspose.Pdf.Page page)
        {
            return page.Contents.Count == 0 && page.Annotations.Count == 0;
        }

        /// <summary>
        /// Chooses which of the four PDF settings applies to a PDF file (encrypted, signed,
        /// image-and-text, or generic) and converts the file with it. It returns the source path
        /// unchanged when no selected setting applies.
        /// </summary>
        private List<string> ConvertAsposePDFInitial(string srcFile, string destFile, ConvertSettings conv, WorkflowDocument doc, IDocumentProcess docProcess)
        {
            List<string> destFiles = new List<string>();

            ConvertTypeSettings conv2 = null;
            ConvertTypeSettings pdfNone = conv.GetConvertTypeSettings(SupportedFileFormats.PDFNONE);
            ConvertTypeSettings pdfSigned = conv.GetConvertTypeSettings(SupportedFileFormats.PDFSIGNED);
            ConvertTypeSettings pdfEncry = conv.GetConvertTypeSettings(SupportedFileFormats.PDFENCRY);
            ConvertTypeSettings pdfOther = conv.GetConvertTypeSettings(SupportedFileFormats.PDF);

            // isAllEqual means none of the four PDF formats is selected, and isAllDifferent means
            // all four are. For example, selecting only PDFSIGNED makes both false, so the file
            // goes through the per-kind checks below.
            bool isAllEqual = !(conv.SelectedFileFormats.Contains(SupportedFileFormats.PDFENCRY) || conv.SelectedFileFormats.Contains(SupportedFileFormats.PDFSIGNED) || conv.SelectedFileFormats.Contains(SupportedFileFormats.PDFNONE) || conv.SelectedFileFormats.Contains(SupportedFileFormats.PDF));
            bool isAllDifferent = conv.SelectedFileFormats.Contains(SupportedFileFormats.PDFENCRY) && conv.SelectedFileFormats.Contains(SupportedFileFormats.PDFSIGNED) && conv.SelectedFileFormats.Contains(SupportedFileFormats.PDFNONE) && conv.SelectedFileFormats.Contains(SupportedFileFormats.PDF);
            // When all four settings compare equal and either none or all four are selected, the
            // generic PDF settings are used without inspecting the file. If generic PDF is not
            // selected, which here means none is, the source is returned unconverted.
            if ((pdfNone.Equals(pdfOther) && pdfSigned.Equals(pdfOther) && pdfEncry.Equals(pdfOther)) && (isAllDifferent || isAllEqual))
            {
                conv2 = conv.GetConvertTypeSettings(SupportedFileFormats.PDF);
                if (!conv.SelectedFileFormats.Contains(SupportedFileFormats.PDF))
                {
                    destFiles.Add(srcFile);
                    return destFiles;
                }
            }
            else
            {
                // The file is inspected in a fixed priority order: encrypted first, then signed,
                // then image-and-text, then the generic PDF setting as a fallback. Each check runs
                // only if its format is selected and nothing earlier matched, and the first match
                // wins.
                if (conv.SelectedFileFormats.Contains(SupportedFileFormats.PDFENCRY) && PdfAnalyzer.IsPdfEncrypted(srcFile))
                {
                    conv2 = conv.GetConvertTypeSettings(SupportedFileFormats.PDFENCRY);
                }

                if (conv.SelectedFileFormats.Contains(SupportedFileFormats.PDFSIGNED) && conv2 == null && PdfAnalyzer.IsPdfSigned(srcFile))
                {
                    conv2 = conv.GetConvertTypeSettings(SupportedFileFormats.PDFSIGNED);
                }

                if (conv.SelectedFileFormats.Contains(SupportedFileFormats.PDFNONE) && conv2 == null && PdfAnalyzer.IsPdfImageAndText(srcFile))
                {
                    conv2 = conv.GetConvertTypeSettings(SupportedFileFormats.PDFNONE);
                }

                if (conv.SelectedFileFormats.Contains(SupportedFileFormats.PDF) && conv2 == null)
                {
                    conv2 = conv.GetConvertTypeSettings(SupportedFileFormats.PDF);
                }

                if (conv2 == null)
                {
                    destFiles.Add(srcFile);
                    return destFiles;
                }
            }

            // Resets IsGenerated on every medium of the document, not just this file.
            // ConvertFile(Medium) reads this medium's flag afterwards, so a PDF that takes this
            // path ends up not generated.
            foreach (Medium item in doc.Media)
            {
                item.IsGenerated = false;
            }
            // The target extension follows the chosen conversion format; NONE and SCRIPT keep the
            // source extension. For example, "scan.pdf" with TIF settings gives the target
            // "scan_c.tif".
            string destExt = conv2.ConversionFormat == Settings.ConversionFormats.TIF ? ".tif" : conv2.ConversionFormat == Settings.ConversionFormats.JPEG ? ".jpg" : conv2.ConversionFormat == Settings.ConversionFormats.PDF ? ".pdf" : Path.GetExtension(srcFile);
            return ConvertPdf(srcFile, Path.ChangeExtension(destFile, destExt), conv2, false, doc, docProcess);
        }

        private void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Meant for the output events of an external Process: each non-empty line is reported
            // as an error-carrying progress message.
            if (!string.IsNullOrEmpty(e.Data))
            {
                progress.Report(new ProgressMessage(e.Data, new ConversionException(e.Data, ""), false, 0));
            }
        }

        private void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Same as the standard-output handler: each non-empty stderr line is reported wrapped
            // in a ConversionException.
            if (!string.IsNullOrEmpty(e.Data))
            {
                progress.Report(new ProgressMessage(e.Data, new ConversionException(e.Data, ""), false, 0));
            }
        }

        /// <summary>
        /// Turns a PDF into the target format from the given type settings. NONE copies it, SCRIPT
        /// runs the configured script, TIF writes one multi-page TIFF, JPEG writes one file per
        /// page, and PDF either rebuilds the document or sends it to the ABBYY export. When
        /// isSrcTemp is set, the source is deleted at the end unless it is one of the results.
        /// EmptyDocumentException passes through unchanged; other failures in the three rendering
        /// branches become AsposeConversionException.
        /// </summary>
        private List<string> ConvertPdf(string srcFile, string destFile, ConvertTypeSettings settings, bool isSrcTemp, WorkflowDocument wfd, IDocumentProcess docProcess)
        {
            List<string> dest = new List<string>();

            switch (settings.ConversionFormat)
            {
                case Settings.ConversionFormats.NONE:
                    // NONE copies only when the paths differ, overwriting an existing target; with
                    // equal paths the file is returned as it is.
                    if (!destFile.Equals(srcFile))
                    {
                        if (File.Exists(destFile))
                        {
                            File.Delete(destFile);
                        }
                        File.Copy(srcFile, destFile);
                    }

                    dest.Add(destFile);
                    break;
                case Settings.ConversionFormats.SCRIPT:
                    {
                        // The script's output path is the single result; settings here are the
                        // per-file type settings, not the whole profile.
                        dest.Add(ProcessScript(settings, srcFile, docProcess));
                        break;
                    }
                case Settings.ConversionFormats.TIF:
                    {
                        TifSettings tifSettings = settings.ActiveTypeSettings as TifSettings;
                        CleanupSettings cleanupSettings = tifSettings.ImageCleanupSettings as CleanupSettings;
                        TifCompressionSettings compTif = tifSettings.CompressionSettings as TifCompressionSettings;

                        try
                        {
                            Document doc = null;
                            // The document is opened only through the configured PdfPassWords, in
                            // list order. The last InvalidPasswordException is rethrown, and an
                            // empty list leaves doc null.
                            for (int i = 0; i < settings.ActiveTypeSettings.PdfPassWords.Count; i++)
                            {
                                try
                                {
                                    doc = new Document(srcFile, settings.ActiveTypeSettings.PdfPassWords[i]);
                                    break;
                                }
                                catch (Aspose.Pdf.InvalidPasswordException ie)
                                {
                                    if (i == settings.ActiveTypeSettings.PdfPassWords.Count - 1)
                                    {
                                        throw;
                                    }
                                }
                            }

                            // Rendering uses 300 DPI unless cleanup is active with a non-zero
                            // ResampleDpiLowerLimit.
                            Resolution resolution = new Resolution(cleanupSettings.IsDefault || cleanupSettings.ResampleDpiLowerLimit == 0 ? 300 : cleanupSettings.ResampleDpiLowerLimit);

                            TiffSettings tiffSettings = new TiffSettings();
                            // Blank pages are kept so that the TIFF has one frame per PDF page and
                            // page positions stay aligned with the source.
                            tiffSettings.SkipBlankPages = false;

                            TiffDevice tiffDevice = new TiffDevice(resolution, tiffSettings);
                            // With default cleanup and compression, the TIFF is written straight
                            // to the target. Otherwise it goes to "<source>.temp", and
                            // ConvertImage finishes it below.
                            if (cleanupSettings.IsDefault && compTif.IsDefault)
                            {
                                progress.Report(new ProgressMessage("Converting " + Path.GetFileName(srcFile) + " to " + Path.GetFileName(destFile), processId, ProgressTypes.Conversion));
                                tiffDevice.Process(doc, destFile);
                                dest.Add(destFile);
                            }
                            else
                            {
                                progress.Report(new ProgressMessage("Converting " + Path.GetFileName(srcFile) + " to " + Path.GetFileName(srcFile + ".temp"), processId, ProgressTypes.Conversion));
                                try
                                {
                                    tiffDevice.Process(doc, srcFile + ".temp");
                                }
                                catch (Exception e)
                                {
                                    // A failed write is retried once with the same arguments; a
                                    // second failure propagates to the catch.
                                    tiffDevice.Process(doc, srcFile + ".temp");
                                }
                            }
                            doc.Dispose();
                            if (!cleanupSettings.IsDefault || !compTif.IsDefault)
                            {
                                // ConvertImage cleans and recompresses the temporary TIFF, writes
                                // it with the "_ct" suffix and deletes the temporary file. For
                                // example, "a_c.pdf.temp" with target "a_c.tif" gives
                                // "a_c_ct.tif".
                                dest.AddRange(ConvertImage(srcFile + ".temp", destFile, settings, true, wfd, docProcess));
                            }
                        }
                        catch (EmptyDocumentException ede)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertPDF (TIF) -- Message: {1}", srcFile, ex.Message), srcFile);
                        }
                        break;
                    }
                case Settings.ConversionFormats.JPEG:
                    {
                        JpegSettings jpegSettings = settings.ActiveTypeSettings as JpegSettings;
                        JpegCompressionSettings compJpeg = jpegSettings.CompressionSettings as JpegCompressionSettings;
                        CleanupSettings cleanupSettings = jpegSettings.ImageCleanupSettings as CleanupSettings;

                        try
                        {
                            // Instantiate Document object with the input PDF file
                            Document doc = null;
                            for (int i = 0; i < settings.ActiveTypeSettings.PdfPassWords.Count; i++)
                            {
                                try
                                {
                                    doc = new Document(srcFile, settings.ActiveTypeSettings.PdfPassWords[i]);
                                    break;
                                }
                                catch (Aspose.Pdf.InvalidPasswordException ie)
                                {
                                    if (i == settings.ActiveTypeSettings.PdfPassWords.Count - 1)
                                    {
                                        throw;
                                    }
                                }
                            }
                            try
                            {
                                // Flattening merges form fields into the page content before
                                // rendering; any failure is ignored and the pages render as they
                                // are.
                                doc.Flatten();
                            }
                            catch (Exception e)
                            {
                            }

                            for (int i = 1; i <= doc.Pages.Count; i++)
                            {
                                // Create the image file to save the converted JPEG image
                                string sDest = Path.Combine(Path.GetDirectoryName(destFile), Path.GetFileNameWithoutExtension(destFile) + "_" + i + ".jpg");
                                using (FileStream stream = new FileStream(sDest, FileMode.Create))
                                {
                                    // Quality comes from the JPEG compression settings'
                                    // MaxQuality, and resolution follows the same 300-DPI rule as
                                    // the TIF branch.
                                    JpegDevice jpegDevice = new JpegDevice(new Resolution(cleanupSettings.IsDefault || cleanupSettings.ResampleDpiLowerLimit == 0 ? 300 : cleanupSettings.ResampleDpiLowerLimit), compJpeg.MaxQuality);
                                    if (cleanupSettings.IsDefault && compJpeg.IsDefault)
                                    {
                                        progress.Report(new ProgressMessage("Converting " + Path.GetFileName(srcFile) + " to " + Path.GetFileName(sDest), processId, ProgressTypes.Conversion));
                                        jpegDevice.Process(doc.Pages[i], stream);
                                        dest.Add(sDest);
                                    }
                                    else
                                    {
                                        progress.Report(new ProgressMessage("Converting " + Path.GetFileName(srcFile) + " to " + Path.GetFileName(sDest + ".temp"), processId, ProgressTypes.Conversion));
                                        jpegDevice.Process(doc.Pages[i], stream);
                                    }
                                    stream.Close();
                                }

                                // With cleanup or compression active, the page file is not listed
                                // directly. ConvertImage reworks it and deletes it, and returns
                                // "a_c_2_ct.jpg" for "a_c_2.jpg".
                                if (!cleanupSettings.IsDefault || !compJpeg.IsDefault)
                                {
                                    dest.AddRange(ConvertImage(sDest, sDest, settings, true, wfd, docProcess));
                                }

                            }
                            doc.Dispose();
                        }

                        catch (EmptyDocumentException ede)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertPDF (JPEG) -- Message: {1}", srcFile, ex.Message), srcFile);
                        }


                        break;
                    }
                case Settings.ConversionFormats.PDF:
                    {
                        PdfSettings pdfSettings = settings.ActiveTypeSettings as PdfSettings;
                        PdfExportSettings pdfExportSettings = pdfSettings.PdfExportSettings as PdfExportSettings;
                        CleanupSettings cleanupSettings = pdfSettings.ImageCleanupSettings as CleanupSettings;
                        try
                        {
                            // ImageFirst hands the whole PDF file to ImageCleaner, whose returned
                            // paths are the result; no export or compliance step runs in that
                            // case.
                            if (!cleanupSettings.IsDefault && cleanupSettings.CleanupProcess == CleanupProcess.ImageFirst)
                            {
                                ImageCleaner iCln = new ImageCleaner(progress, processId, ct);
                                dest.AddRange(iCln.PerformCleanup(new List<string>() { srcFile }, cleanupSettings));
                            }
                            else
                            {
                                switch (pdfExportSettings.PdfExportType)
                                {
                                    case PdfExportTypes.Pdf:
                                        {
                                            Document doc = null;
                                            // With cleanup active, every page is rendered to a
                                            // JPEG in memory, cleaned, and placed on a new
                                            // margin-free page of a fresh document. The source is
                                            // bound without a password here.
                                            if (!cleanupSettings.IsDefault)
                                            {
                                                doc = new Document();

                                                using (PdfConverter pdfConverter = new PdfConverter())
                                                {
                                                    pdfConverter.BindPdf(srcFile);

                                                    for (int j = 1; j <= pdfConverter.PageCount; j++)
                                                    {
                                                        ct.ThrowIfCancellationRequested();
                                                        pdfConverter.StartPage = j;
                                                        pdfConverter.EndPage = j;
                                                        pdfConverter.DoConvert();
                                                        // The memory stream becomes the page image's data,
                                                        // so it has to stay open until doc.Save below.
                                                        MemoryStream ms = new MemoryStream();
                                                        pdfConverter.GetNextImage(ms, System.Drawing.Imaging.ImageFormat.Jpeg);

                                                        ms.Position = 0;

                                                        // ProcessImageStream cleans the JPEG in place and
                                                        // reports whether the result is 1-bit, which marks
                                                        // the PDF image as black and white.
                                                        bool isBW = ProcessImageStream(cleanupSettings, pdfExportSettings, ms, 1, pdfConverter.PageCount, j, 0);

                                                        using (System.Drawing.Bitmap bm = new System.Drawing.Bitmap(ms))
                                                        {
                                                            Aspose.Pdf.Page pdfPage = doc.Pages.Add();
                                                            pdfPage.PageInfo.Margin.Bottom = 0;
                                                            pdfPage.PageInfo.Margin.Top = 0;
                                                            pdfPage.PageInfo.Margin.Left = 0;
                                                            pdfPage.PageInfo.Margin.Right = 0;
                                                            Aspose.Pdf.Image image = new Aspose.Pdf.Image();
                                                            pdfPage.Paragraphs.Add(image);
                                                            image.ImageStream = ms;
                                                            image.IsBlackWhite = isBW;
                                                            // Page width and height are set to the bitmap's
                                                            // pixel dimensions, so each page size follows the
                                                            // rendered image.
                                                            pdfPage.PageInfo.Height = bm.Height;
                                                            pdfPage.PageInfo.Width = bm.Width;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Without cleanup, the source is opened with the
                                                // configured passwords and flattened, with errors
                                                // ignored, as in the raster branches.
                                                for (int i = 0; i < settings.ActiveTypeSettings.PdfPassWords.Count; i++)
                                                {
                                                    try
                                                    {
                                                        doc = new Document(srcFile, settings.ActiveTypeSettings.PdfPassWords[i]);
                                                        break;
                                                    }
                                                    catch (Aspose.Pdf.InvalidPasswordException ie)
                                                    {
                                                        if (i == settings.ActiveTypeSettings.PdfPassWords.Count - 1)
                                                        {
                                                            throw;
                                                        }
                                                    }
                                                }
                                                try
                                                {
                                                    doc.Flatten();
                                                }
                                                catch (Exception e)
                                                {
                                                }
                                            }

                                            // The document is optimised, recompressing images at
                                            // quality 75, only when no compliance format is
                                            // requested and it is not already PDF/A-compliant.
                                            if (pdfSettings.PdfComplianceFormat == PdfComplianceFormats.NONE && !doc.IsPdfaCompliant)
                                            {
                                                Document.OptimizationOptions opt = new Document.OptimizationOptions
                                                {
                                                    AllowReusePageContent = true,
                                                    CompressImages = true,
                                                    LinkDuplcateStreams = true,
                                                    RemoveUnusedObjects = true,
                                                    RemoveUnusedStreams = true,
                                                    ImageQuality = 75
                                                };
                                                doc.OptimizeResources(opt);
                                            }

                                            if (pdfSettings.PdfComplianceFormat != PdfComplianceFormats.NONE)
                                            {
                                                // The PDF/A conversion log goes to a .log.xml sibling of
                                                // the source. On failure, its text is included in
                                                // the exception message.
                                                if (!doc.Convert(Path.ChangeExtension(srcFile, ".log.xml"), (pdfExportSettings.PdfExportTypeSettings as PdfExportTypeStandardSettings).PdfComplianceFormatAspose, ConvertErrorAction.Delete))
                                                {
                                                    throw new ConversionException("Document could not be converted to " + (pdfExportSettings.PdfExportTypeSettings as PdfExportTypeStandardSettings).PdfComplianceFormatAspose.ToString() + ".\r\n\r\nValidation: " + File.ReadAllText(Path.ChangeExtension(srcFile, ".log.xml")), srcFile);
                                                }
                                            }
                                            // Decrypt is called before saving, so a file opened
                                            // with a password is written out without that
                                            // protection.
                                            doc.Decrypt();
                                            doc.Save(destFile);
                                            doc.Dispose();
                                            dest.Add(destFile);
                                            break;
                                        }
                                    case PdfExportTypes.ABBYY:
                                        {
                                            // The medium is matched by an exact, case-sensitive
                                            // path. A file that belongs to no medium, such as an
                                            // intermediate PDF, gets a temporary Medium and
                                            // WorkflowDocument of its own.
                                            Medium sourceFile = wfd.Media.FirstOrDefault(p => p.FileName.Equals(srcFile));
                                            if (sourceFile == null)
                                            {
                                                sourceFile = new Medium(srcFile);
                                                WorkflowDocument wdoc = new WorkflowDocument(srcFile, sourceFile);
                                                ConvertAbbyyPdfSingle(wdoc.Media[0], pdfExportSettings, wdoc, docProcess);
                                            }
                                            else
                                            {
                                                ConvertAbbyyPdfSingle(sourceFile, pdfExportSettings, wfd, docProcess);
                                            }

                                            // The result is the medium's file name as it stands
                                            // after the export call, not destFile.
                                            dest.Add(sourceFile.FileName);
                                            break;
                                        }
                                }
                            }
                        }
                        catch (EmptyDocumentException ede)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertPDF (PDF) -- Message: {1}", srcFile, ex.Message), srcFile);
                        }
                        break;
                    }
            }
            // isSrcTemp marks intermediates. The source is deleted unless a branch returned it as
            // a result, as NONE or ABBYY do when the source and the result share a path.
            if (isSrcTemp && !dest.Contains(srcFile))
            {
                File.Delete(srcFile);
            }
            return dest;
        }

        /// <summary>
        /// Reads the JPEG stream, optionally cleans it in place, and reports whether the image is
        /// 1-bit. The cleaned image replaces the stream's content.
        /// </summary>
        private bool ProcessImageStream(CleanupSettings cleanupSettings, PdfExportSettings compPdf, MemoryStream stream, int iCnt, int pageCount, int iPage, int iStart)
        {
            // The image is reported as 1-bit from its Depth after cleanup, or without cleanup when
            // the settings are default; the stream is changed only in the cleanup branch.
            bool isBw = true;
            MagickReadSettings magickReadSettings = new MagickReadSettings();
            magickReadSettings.Format = MagickFormat.Jpg;
            stream.Position = 0;
            if (!cleanupSettings.IsDefault)
            {

                progress.Report(new ProgressMessage("P" + iCnt + ": Starting image cleanup on page " + iPage + " of " + pageCount, processId, ProgressTypes.Conversion));
                ImageCleaner iCln = new ImageCleaner(progress, processId, ct);

                using (MagickImage magickImage = new MagickImage(stream, magickReadSettings))
                {
                    magickImage.Format = MagickFormat.Jpg;
                    iCln.PerformCleanup(cleanupSettings, magickImage);
                    isBw = magickImage.Depth == 1;
                    // The stream is emptied and the cleaned image is written back as JPEG, so the
                    // caller's stream now holds the cleaned image with its position at the end.
                    stream.SetLength(0);
                    magickImage.Write(stream);
                }
            }
            else
            {
                using (MagickImage magickImage = new MagickImage(stream, magickReadSettings))
                {
                    isBw = magickImage.Depth == 1;
                }
            }
            // Cancellation is checked once per page, after the page is processed.
            ct.ThrowIfCancellationRequested();
            return isBw;
        }

        /// <summary>
        /// Exports one medium to PDF through the shared OcrEngineAbbyy engine, creating the engine
        /// on first use. The lock makes creation and export one step, so concurrent callers wait
        /// for each other.
        /// </summary>
        private void ConvertAbbyyPdfSingle(Medium medium, PdfExportSettings settings, WorkflowDocument wfd, IDocumentProcess docProcess)
        {
            lock (lockThread)
            {
                if (abbyyEngine == null)
                {
                    abbyyEngine = new OcrEngineAbbyy(progress, processId, ct);
                }


                PdfExportTypeAbbyySettings abbyySettings = (settings.PdfExportTypeSettings as PdfExportTypeAbbyySettings);

                // Copies every field of the ABBYY export type settings one-to-one into the
                // engine's export settings. Where settings come in pairs, the "LargeImage"
                // variants are passed alongside the normal ones.
                AbbyyPdfExportSettings set = new AbbyyPdfExportSettings()
                {
                    ColorMode = abbyySettings.ColorModeAbbyy,
                    MRCMode = abbyySettings.MrcModeAbbyy,
                    ExportMode = abbyySettings.ExportModeAbbyy,
                    Scenario = abbyySettings.ScenarioAbbyy,
                    ScenarioLargeImage = abbyySettings.ScenarioAbbyyLargeImage,
                    PdfCompliance = abbyySettings.PdfComplianceFormatAbbyy,
                    JpegQuality = abbyySettings.JpegQuality,
                    JpegQualityLargeImage = abbyySettings.JpegQualityLargeImage,
                    Resolution = abbyySettings.Resolution,
                    ResolutionLargeImage = abbyySettings.ResolutionLargeImage,
                    ColorPictureFormat = abbyySettings.ColorPictureFormatAbbyy,
                    ColorPictureFormatLargeImage = abbyySettings.ColorPictureFormatAbbyyLargeImage,
                    BwPictureFormat = abbyySettings.BwPictureFormatAbbyy,
                    BwPictureFormatLargeImage = abbyySettings.BwPictureFormatAbbyyLargeImage,
                    PreventTextPdfRegeneration = abbyySettings.PreventTextPdfRegeneration,
                    IsForcePdfRegenerationOnGenerated = abbyySettings.IsForcePdfRegenerationOnGenerated,
                    IsAlternativeExport = abbyySettings.IsAlternativeExport,
                    IsAlternativeLargeImage = abbyySettings.IsAlternativeLargeImage,
                    IsPdfUACompliance = abbyySettings.IsPdfUACompliance
                };

                // Nothing is returned; callers take the output path from medium.FileName after
                // this call.
                abbyyEngine.ExportPdfDocument(medium.FileName, set, abbyySettings.OcrSettings as OcrSettings, wfd, docProcess);
            }
        }

        /// <summary>
        /// Converts an image file, single- or multi-frame, to the target format. NONE moves it. PDF
        /// optionally cleans it, then builds a PDF or runs the ABBYY export. JPEG and TIF clean and
        /// recompress every frame. Output names gain "_ct" (JPEG, TIF) or "_cp" (PDF), and with
        /// isSrcTemp the source is deleted at the end. EmptyDocumentException passes through; other
        /// errors are wrapped with the inner exception in the message.
        /// </summary>
        private List<String> ConvertImage(string srcFile, string destFile, ConvertTypeSettings settings, bool isSrcTemp, WorkflowDocument wfd, IDocumentProcess docProcess)
        {
            List<String> dest = new List<string>();
            try
            {
                switch (settings.ConversionFormat)
                {
                    case Settings.ConversionFormats.NONE:
                        // NONE moves the file instead of copying it, so the source path no longer
                        // exists afterwards. When source and target are the same path, the file
                        // is returned as it is.
                        if (!destFile.Equals(srcFile))
                        {
                            if (File.Exists(destFile))
                            {
                                File.Delete(destFile);
                            }
                            File.Move(srcFile, destFile);
                        }
                        dest.Add(destFile);
                        break;
                    case Settings.ConversionFormats.PDF:
                        {
                            PdfSettings pdfSettings = settings.ActiveTypeSettings as PdfSettings;
                            CleanupSettings cleanupSettings = pdfSettings.ImageCleanupSettings as CleanupSettings;
                            PdfExportSettings pdfExportSettings = pdfSettings.PdfExportSettings as PdfExportSettings;
                            if (!cleanupSettings.IsDefault)
                            {
                                ImageCleaner iCln = new ImageCleaner(progress, processId, ct);
                                // Cleanup replaces srcFile with the first cleaned file, so the PDF
                                // steps and the final isSrcTemp deletion work on that file from
                                // here on.
                                srcFile = iCln.PerformCleanup(new List<string>() { srcFile }, cleanupSettings).First();
                            }
                            switch (pdfExportSettings.PdfExportType)
                            {
                                case PdfExportTypes.Pdf:

                                    bool isBw = true;
                                    try
                                    {
                                        // Normal route: the whole image becomes one PDF page named
                                        // "<target>_cp.pdf". isBw is always true here.
                                        destFile = GeneratePdfFromImage(srcFile, destFile, pdfSettings, isBw);
                                    }
                                    catch (Exception e)
                                    {
                                        // Fallback for any failure: after a forced collection,
                                        // every frame is read and cleaned on its own, turned into
                                        // a single-page PDF, and the pages are merged.
                                        GC.Collect();
                                        GC.Collect();
                                        GC.WaitForPendingFinalizers();

                                        List<string> pagePdfs = new List<string>();

                                        // The frame count is read from the image headers, so a
                                        // three-page TIFF gives frames 0 to 2.
                                        int tifCount = MagickImageInfo.ReadCollection(srcFile).Count();
                                        for (int t = 0; t < tifCount; t++)
                                        {
                                            MagickReadSettings mySettings = new MagickReadSettings
                                            {
                                                FrameIndex = (uint)Math.Max(0, t),
                                                FrameCount = 1
                                            };
                                            using (MagickImage image = new MagickImage(srcFile, mySettings))
                                            {
                                                progress.Report(new ProgressMessage("Cleaning page " + (t + 1) + " of " + tifCount, processId, ProgressTypes.Conversion));
                                                if (!cleanupSettings.IsDefault)
                                                {
                                                    ImageCleaner iCln = new ImageCleaner(progress, processId, ct);
                                                    iCln.PerformCleanup(cleanupSettings, image);

                                                }
                                                // Traced for "scan.tif": frame 0 is written to
                                                // "scan.tif_0.tif", which GeneratePdfFromImage turns
                                                // into "scan.tif_0_cp.pdf". The TIFF is deleted at
                                                // once.
                                                image.Write(srcFile + "_" + t + ".tif");
                                            }
                                            pagePdfs.Add(GeneratePdfFromImage(srcFile + "_" + t + ".tif", srcFile + "_" + t + ".pdf", pdfSettings, isBw));
                                            File.Delete(srcFile + "_" + t + ".tif");
                                        }
                                        List<Document> docs = new List<Document>();

                                        // The merged file is "<target>_cp.pdf". For example,
                                        // target "scan.pdf" gives "scan_cp.pdf", built from the
                                        // first page PDF with the others appended in frame order.
                                        destFile = Path.Combine(Path.GetDirectoryName(destFile), Path.GetFileNameWithoutExtension(destFile) + "_cp.pdf");
                                        using (Document doc = new Document(pagePdfs[0]))
                                        {
                                            for (int i = 1; i < pagePdfs.Count; i++)
                                            {
                                                Document partDoc = new Document(pagePdfs[i]);
                                                docs.Add(partDoc);
                                                doc.Pages.Add(partDoc.Pages);
                                            }
                                            progress.Report(new ProgressMessage("Saving merged file", processId, ProgressTypes.Conversion));
                                            doc.Save(destFile);
                                        }
                                        docs.ForEach(p => p.Dispose());
                                        // The part documents are disposed before their files are
                                        // deleted; only the merged PDF remains.
                                        pagePdfs.ForEach(p => File.Delete(p));
                                    }
                                    dest.Add(destFile);
                                    break;
                                case PdfExportTypes.ABBYY:
                                    // After cleanup, srcFile is usually the cleaned file and
                                    // matches no medium, so the export runs on a temporary
                                    // WorkflowDocument.
                                    Medium sourceFile = wfd.Media.FirstOrDefault(p => p.FileName.Equals(srcFile));
                                    if (sourceFile == null)
                                    {
                                        sourceFile = new Medium(srcFile);
                                        WorkflowDocument wdoc = new WorkflowDocument(srcFile, sourceFile);
                                        ConvertAbbyyPdfSingle(wdoc.Media[0], pdfExportSettings, wdoc, docProcess);
                                    }
                                    else
                                    {
                                        ConvertAbbyyPdfSingle(sourceFile, pdfExportSettings, wfd, docProcess);
                                    }

                                    dest.Add(sourceFile.FileName);
                                    break;
                            }
                            break;
                        }
                    case Settings.ConversionFormats.JPEG:
                        {
                            JpegSettings jpegSettings = settings.ActiveTypeSettings as JpegSettings;
                            // The JPEG output is "<target>_ct.jpg". With several frames,
                            // Magick.NET's per-frame names apply, as noted below.
                            destFile = Path.Combine(Path.GetDirectoryName(destFile), Path.GetFileNameWithoutExtension(destFile) + "_ct.jpg");
                            CleanupSettings cleanupSettings = jpegSettings.ImageCleanupSettings as CleanupSettings;
                            JpegCompressionSettings jpegCompSettings = jpegSettings.CompressionSettings as JpegCompressionSettings;
                            using (MagickImageCollection jpeg = new MagickImageCollection(srcFile))
                            {
                                int cnt = 1;
                                foreach (MagickImage im in jpeg)
                                {
                                    progress.Report(new ProgressMessage("Performing cleanup on page: " + cnt, processId, ProgressTypes.Conversion));
                                    if (!cleanupSettings.IsDefault)
                                    {
                                        ImageCleaner iCln = new ImageCleaner(progress, processId, ct);
                                        iCln.PerformCleanup(cleanupSettings, im);
                                    }
                                    if (!jpegCompSettings.IsDefault)
                                    {
                                        // Depth above 1 takes the colour quality and compression
                                        // settings, and depth 1 the mono ones. A negative quality
                                        // is clamped to 0.
                                        if (im.Depth > 1)
                                        {
                                            im.Quality = (uint)Math.Max(0, jpegCompSettings.CompressionSettingsColor.Quality);
                                            im.Settings.Compression = jpegCompSettings.CompressionSettingsColor.CompressionTypeImageMagick;
                                        }
                                        else
                                        {
                                            im.Quality = (uint)Math.Max(0, jpegCompSettings.CompressionSettingsMono.Quality);
                                            im.Settings.Compression = jpegCompSettings.CompressionSettingsMono.CompressionTypeImageMagick;
                                        }
                                    }
                                    cnt++;
                                }
                                if (File.Exists(destFile))
                                {
                                    File.Delete(destFile);
                                }
                                jpeg.Write(destFile);
                                // Magick.NET writes the frames of a multi-frame image to
                                // "<name>-0.jpg", "<name>-1.jpg" and so on.
                                dest.AddRange(jpeg.Count == 1 ? new[] { destFile } : Enumerable.Range(0, jpeg.Count).Select(i => Path.ChangeExtension(destFile, null) + "-" + i + ".jpg"));
                            }
                            break;
                        }
                    case Settings.ConversionFormats.TIF:
                        {
                            TifSettings tifSettings = settings.ActiveTypeSettings as TifSettings;
                            // The TIF output is "<target>_ct.tif". For example, "a_c.tif" gives
                            // "a_c_ct.tif".
                            destFile = Path.Combine(Path.GetDirectoryName(destFile), Path.GetFileNameWithoutExtension(destFile) + "_ct.tif");
                            CleanupSettings cleanupSettings = tifSettings.ImageCleanupSettings as CleanupSettings;
                            TifCompressionSettings tifCompSettings = tifSettings.CompressionSettings as TifCompressionSettings;
                            // Frames are processed one at a time by index, so only one frame is
                            // held in memory while it is cleaned and recompressed.
                            int tifCount = MagickImageInfo.ReadCollection(srcFile).Count();
                            List<string> tifPages = new List<string>();
                            for (int t = 0; t < tifCount; t++)
                            {
                                MagickReadSettings mySettings = new MagickReadSettings
                                {
                                    FrameIndex = (uint)Math.Max(0, t),
                                    FrameCount = 1
                                };
                                using (MagickImage image = new MagickImage(srcFile, mySettings))
                                {
                                    progress.Report(new ProgressMessage("Cleaning page " + (t + 1) + " of " + tifCount, processId, ProgressTypes.Conversion));
                                    if (!cleanupSettings.IsDefault)
                                    {
                                        ImageCleaner iCln = new ImageCleaner(progress, processId, ct);
                                        iCln.PerformCleanup(cleanupSettings, image);
                                    }
                                    if (!tifCompSettings.IsDefault)
                                    {
                                        if (image.Depth > 1)
                                        {
                                            image.Quality = (uint)Math.Max(0, tifCompSettings.CompressionSettingsColor.Quality);
                                            image.Settings.Compression = tifCompSettings.CompressionSettingsColor.CompressionTypeImageMagick;
                                        }
                                        else
                                        {
                                            image.Quality = (uint)Math.Max(0, tifCompSettings.CompressionSettingsMono.Quality);
                                            image.Settings.Compression = tifCompSettings.CompressionSettingsMono.CompressionTypeImageMagick;
                                        }
                                    }
                                    // Each processed frame is written to "<source>_<index>.tif"
                                    // and listed; these files are reloaded below and deleted after
                                    // the merge.
                                    image.Write(srcFile + "_" + t + ".tif");
                                    tifPages.Add(srcFile + "_" + t + ".tif");
                                }
                            }
                            using (MagickImageCollection tif = new MagickImageCollection())
                            {
                                foreach (string page in tifPages)
                                {
                                    tif.Add(new MagickImage(page));
                                }
                                // Magick.NET writes every frame with the first frame's settings and
                                // not with the compression it read, so a compression that all pages
                                // share is set there again.
                                if (tif.All(p => p.Compression == tif[0].Compression))
                                {
                                    tif[0].Settings.Compression = tif[0].Compression;
                                }
                                tif.Write(destFile);
                                foreach (IMagickImage<byte> im in tif)
                                {
                                    im.Dispose();
                                }
                            }
                            foreach (string page in tifPages)
                            {
                                File.Delete(page);
                            }
                            dest.Add(destFile);
                            break;
                        }
                }
                // This deletes the current srcFile. In the PDF branch with cleanup, that is the
                // cleaned file, not the original.
                if (isSrcTemp)
                {
                    File.Delete(srcFile);
                }
                return dest;
            }
            catch (EmptyDocumentException ede)
            {
                throw;
            }
            catch (Exception ex)
            {
                // TIF targets are labelled "(TIF)" and every other format "(PDF)". The inner
                // exception's text is included in the message.
                if (settings.ConversionFormat != Settings.ConversionFormats.TIF)
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertImage (PDF) -- Message: {1} -- Innerexception: {2}", srcFile, ex.Message, ex.InnerException), srcFile);
                }
                else
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertImage (TIF) -- Message: {1} -- Innerexception: {2}", srcFile, ex.Message, ex.InnerException), srcFile);
                }
            }
        }
        /// <summary>
        /// Wraps one image in a single-page PDF sized to A4 in the image's orientation. It
        /// optimises resources, applies PDF/A-1a or PDF/A-1b if configured, and saves to
        /// "&lt;destFile&gt;_cp.pdf", whose path it returns. Compliance logs are written to the
        /// source's ".xml" sibling.
        /// </summary>
        private string GeneratePdfFromImage(string srcFile, string destFile, PdfSettings pdfSettings, bool isBW)
        {
            using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document())
            {
                using (Aspose.Pdf.Page pdfPage = doc.Pages.Add())
                {
                    using (FileStream fs = new FileStream(srcFile, FileMode.Open, FileAccess.Read))
                    {
                        // Read the source file into a byte array
                        byte[] bytes = new byte[fs.Length];
                        // The whole file is read into memory so that the bitmap and the PDF image
                        // are built from a MemoryStream, not from the open file.
                        fs.Read(bytes, 0, Convert.ToInt32(fs.Length));

                        // Convert the array of bytes into a memory stream
                        using (MemoryStream ms = new MemoryStream(bytes))
                        {
                            using (System.Drawing.Bitmap bm = new System.Drawing.Bitmap(ms))
                            {
                                pdfPage.PageInfo.Margin.Bottom = 0;
                                pdfPage.PageInfo.Margin.Top = 0;
                                pdfPage.PageInfo.Margin.Left = 0;
                                pdfPage.PageInfo.Margin.Right = 0;
                                Aspose.Pdf.Image image = new Aspose.Pdf.Image();

                                // Size in millimetres from pixels and DPI, then in points. For
                                // example, 2480 px at 300 DPI is 8.267 in, 209.97 mm and about 595
                                // points.
                                double width = (bm.Width / bm.HorizontalResolution) * 25.4;
                                double height = (bm.Height / bm.VerticalResolution) * 25.4;

                                // Convert width and height to points
                                width = width * 2.834;
                                height = height * 2.834;

                                // Get the sides sorted
                                double pageWidth = 0;
                                double pageHeight = 0;
                                // For an image wider than tall, pageWidth holds the A4 width and
                                // pageHeight the A4 height; for a portrait image the two are
                                // swapped.
                                if (width > height)
                                {
                                    pageWidth = Aspose.Pdf.PageSize.A4.Width;
                                    pageHeight = Aspose.Pdf.PageSize.A4.Height;
                                }
                                else
                                {
                                    pageWidth = Aspose.Pdf.PageSize.A4.Height;
                                    pageHeight = Aspose.Pdf.PageSize.A4.Width;
                                }
                                doc.PageInfo.Height = pageWidth;
                                doc.PageInfo.Width = pageHeight;

                                if (height > pageWidth)
                                {
                                    width = width / height * pageWidth;
                                    height = pageWidth;
                                }
                                if (width > pageHeight)
                                {
                                    height = height / width * pageHeight;
                                    width = pageHeight;
                                }

                                // The page gets width = pageHeight and height = pageWidth. A
                                // 3000×2000 image therefore ends on a landscape A4 page (A4 height
                                // by A4 width), and a 2000×3000 image on a portrait one.
                                width = pageHeight;
                                height = pageWidth;

                                pdfPage.PageInfo.Width = width;
                                pdfPage.PageInfo.Height = height;

                                // Add the image to the page
                                pdfPage.Paragraphs.Add(image);

                                // The image stream is the memory buffer read above, so it must
                                // stay open until doc.Save.
                                image.ImageStream = ms;


                                Document.OptimizationOptions opt = new Document.OptimizationOptions
                                {
                                    AllowReusePageContent = true,
                                    CompressImages = true,
                                    LinkDuplcateStreams = true,
                                    RemoveUnusedObjects = true,
                                    RemoveUnusedStreams = true,
                                    ImageQuality = 75
                                };
                                doc.OptimizeResources(opt);

                                // The target name gains "_cp" before the extension, for example
                                // "photo.pdf" becomes "photo_cp.pdf"; callers use the returned
                                // path.
                                destFile = Path.Combine(Path.GetDirectoryName(destFile), Path.GetFileNameWithoutExtension(destFile) + "_cp.pdf");
                                if (pdfSettings.PdfComplianceFormat == PdfComplianceFormats.PDF_A_1a)
                                {
                                    if (!doc.Convert(Path.ChangeExtension(srcFile, ".xml"), PdfFormat.PDF_A_1A, ConvertErrorAction.Delete))
                                    {
                                        throw new ConversionException("Document could not be converted to PDF_A/1a.\r\n\r\nValidation: " + File.ReadAllText(Path.ChangeExtension(srcFile, ".xml")), srcFile);
                                    }
                                }
                                if (pdfSettings.PdfComplianceFormat == PdfComplianceFormats.PDF_A_1b)
                                {
                                    if (!doc.Convert(Path.ChangeExtension(srcFile, ".xml"), PdfFormat.PDF_A_1B, ConvertErrorAction.Delete))
                                    {
                                        throw new ConversionException("Document could not be converted to PDF_A/1b.\r\n\r\nValidation: " + File.ReadAllText(Path.ChangeExtension(srcFile, ".xml")), srcFile);
                                    }
                                }
                                doc.Save(destFile);
                            }
                            ms.Close();
                        }
                    }
                }
                doc.Dispose();
            }
            // Two forced collections with waiting for finalisers free the image memory before the
            // next file; callers in the fallback loop rely on this between frames.
            GC.Collect();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return destFile;
        }

        /// <summary>
        /// Converts the body of the email (what is displayed under the subject and the attachments) to pdf.
        /// </summary>
        public string ConvertHtmlBody(MailMessage message, string destFile, Settings.ConvertSettings convSettings, bool bBodyWithHeader)
        {
            // A null settings object falls back to freshly constructed ConvertSettings, and only
            // its GeneralSettings are used here.
            if (convSettings == default)
            {
                convSettings = new Settings.ConvertSettings();
            }
            ConvertTypeSettings conv2 = convSettings.GeneralSettings;
            PdfSettings pdfSettings = conv2.ActiveTypeSettings as PdfSettings;
            try
            {
                using (var stream = new MemoryStream())
                {
                    // Set parameters to make sure dates show correctly and custom message body is handled
                    MhtSaveOptions saveOptions = new MhtSaveOptions();
                    // With bBodyWithHeader, the MHT output includes the header block with full
                    // sender, recipient, CC and BCC addresses; otherwise no header is written.
                    saveOptions.MhtFormatOptions = bBodyWithHeader ? MhtFormatOptions.WriteHeader | MhtFormatOptions.WriteCompleteEmailAddress | MhtFormatOptions.WriteCompleteToEmailAddress | MhtFormatOptions.WriteCompleteFromEmailAddress | MhtFormatOptions.WriteCompleteCcEmailAddress | MhtFormatOptions.WriteCompleteBccEmailAddress : MhtFormatOptions.None;
                    // Inline-block elements in the default MHT styles are rendered inline instead.
                    saveOptions.CssStyles = saveOptions.CssStyles.Replace("display:inline-block;", "display:inline;");
                    saveOptions.CheckBodyContentEncoding = true;
                    // The offset is the local zone's offset at the message's own date, so dates in
                    // the header show local time, including the daylight-saving state of that
                    // date.
                    message.TimeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(message.Date);

                    message.Save(stream, saveOptions);

                    // Without PDF export settings, no compliance is requested; otherwise the
                    // configured PDF/A level is passed on.
                    if (pdfSettings?.PdfExportSettings == null)
                    {
                        GeneratePdfFromMhtmlStream(stream, PdfComplianceFormats.NONE, destFile);
                    }
                    else
                    {
                        GeneratePdfFromMhtmlStream(stream, pdfSettings.PdfComplianceFormat, destFile);
                    }
                    // The rendered PDF is kept when the message has neither a plain nor an HTML
                    // body, or when PdfAnalyzer.IsPdfImageAndText accepts it. Otherwise a simpler
                    // HTML page is built from the header fields and the body and rendered instead.
                    if ((string.IsNullOrWhiteSpace(message.Body) && string.IsNullOrWhiteSpace(message.GetHtmlBodyText(true))) || PdfAnalyzer.IsPdfImageAndText(Path.ChangeExtension(destFile, ".pdf")))
                    {
                        destFile = Path.ChangeExtension(destFile, ".pdf");
                    }
                    else
                    {
                        string strSENT;
                        string strFROM;
                        string strTO;
                        string strCC;
                        string strSUBJ;

                        // The "/" separators in the format string are replaced by the current
                        // culture's date separator.
                        strSENT = message.Date.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss");
                        // All header values are HTML-encoded; a missing sender is shown as "<Empty
                        // FROM>", also encoded.
                        strFROM = HttpUtility.HtmlEncode(message.From?.ToString() ?? "<Empty FROM>");
                        strTO = HttpUtility.HtmlEncode(string.Join(";", message.To.Select(p => p.ToString())));
                        strCC = HttpUtility.HtmlEncode(string.Join(";", message.CC.Select(p => p.ToString())));
                        strSUBJ = HttpUtility.HtmlEncode(message.Subject);

                        string strBODY = "";
                        strBODY += "<html><body>";
                        strBODY += "<b>From: </b>" + strFROM + "<br />";
                        strBODY += "<b>Sent: </b>" + strSENT + "<br />";
                        strBODY += "<b>To: </b>" + strTO + "<br />";
                        strBODY += "<b>CC: </b>" + strCC + "<br />";
                        strBODY += "<b>Subject: </b>" + strSUBJ + "<br />";

                        strBODY += "<b>Attachments: </b>";
                        foreach (Attachment oMsgAtt in message.Attachments)
                        {
                            //A normal attachment has a file name
                            if (oMsgAtt.ContentDisposition != null)
                            {
                                strBODY += oMsgAtt.Name + "; ";
                            }
                        }

                        strBODY += "<br /><br /><br />";
                        string strHTM = "";

                        if (message.IsBodyHtml)
                        {
                            // For HTML bodies, the body's own "<body>" tag is removed because the
                            // wrapper already opened one, and only "</html>" is appended. Both
                            // strBODY and strHTM receive the result.
                            strHTM = strBODY += message.HtmlBody.Replace("<body>", "") + "</html>";
                        }
                        else
                        {
                            strHTM = strBODY += message.Body + "</body></html>";
                        }
                        // Every CRLF becomes a line break tag, including those inside HTML markup.
                        strHTM = strHTM.Replace("\r\n", "<br />");

                        // Save as a PDF document
                        Aspose.Pdf.HtmlLoadOptions options = new Aspose.Pdf.HtmlLoadOptions();
                        options.PageInfo.Margin.Top = 20;
                        options.PageInfo.Margin.Right = 20;
                        options.PageInfo.Margin.Left = 20;
                        options.PageInfo.Margin.Bottom = 20;
                        using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(strHTM)))
                        {
                            Document doc = new Document(ms, options);
                            // The document is saved under destFile as given; the method returns
                            // destFile with a .pdf extension.
                            doc.Save(destFile);
                        }
                        destFile = Path.ChangeExtension(destFile, ".pdf");
                    }
                }
            }
            catch (Exception ex)
            {
                if (conv2.ConversionFormat != Settings.ConversionFormats.TIF)
                {
                    // The source argument is empty because the input is a message, not a file; the
                    // (TIF) or (PDF) label follows the general settings' target.
                    throw new AsposeConversionException(string.Format("Error converting body using ConvertHtmlBody (PDF) -- Message: {0}", ex.Message), "");
                }
                else
                {
                    throw new AsposeConversionException(string.Format("Error converting body using ConvertHtmlBody (TIF) -- Message: {0}", ex.Message), "");
                }
            }
            return destFile;
        }

        /// <summary>
        /// Loads an MHT stream with Aspose.Words, sets 20-point margins and 10-point header and
        /// footer distances on every section, stretches tables to full width, and shrinks oversized
        /// images. It saves the result to destFile's .pdf sibling and returns that path.
        /// </summary>
        private string GeneratePdfFromMhtmlStream(MemoryStream ms, PdfComplianceFormats compliance, string destFile)
        {
            Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions();
            loadOptions.LoadFormat = Aspose.Words.LoadFormat.Mhtml;
            loadOptions.MswVersion = Aspose.Words.Settings.MsWordVersion.Word2016;
            Aspose.Words.Document doc = new Aspose.Words.Document(ms, loadOptions);

            // Save the output as PDF
            Aspose.Words.Saving.PdfSaveOptions options = new Aspose.Words.Saving.PdfSaveOptions();
            options.UseHighQualityRendering = true;
            if (compliance == PdfComplianceFormats.PDF_A_1a)
            {
                options.Compliance = Aspose.Words.Saving.PdfCompliance.PdfA1a;
            }
            if (compliance == PdfComplianceFormats.PDF_A_1b)
            {
                options.Compliance = Aspose.Words.Saving.PdfCompliance.PdfA1b;
            }

            // Add margin to page
            foreach (Aspose.Words.Section sec in doc)
            {
                sec.PageSetup.LeftMargin = 20;
                sec.PageSetup.RightMargin = 20;
                sec.PageSetup.TopMargin = 20;
                sec.PageSetup.BottomMargin = 20;
                sec.PageSetup.HeaderDistance = 10;
                sec.PageSetup.FooterDistance = 10;
            }

            // Resize tables to fit on page
            foreach (Aspose.Words.Tables.Table table in doc.GetChildNodes(Aspose.Words.NodeType.Table, true))
            {
                // Every table, nested ones included, is set to 100% of the available width so that
                // it fits between the margins.
                table.PreferredWidth = Aspose.Words.Tables.PreferredWidth.FromPercent(100);
            }

            // Resize images to fit on page
            foreach (Aspose.Words.Node shapenode in doc.GetChildNodes(Aspose.Words.NodeType.Shape, true))
            {
                Aspose.Words.Drawing.Shape shape = (Aspose.Words.Drawing.Shape)shapenode;
                if (shape.ShapeType == Aspose.Words.Drawing.ShapeType.Image)
                {
                    if (doc.Sections[0].PageSetup.PageWidth < shape.Width)
                    {
                        // Only images wider than the first section's page are shrunk, to the page
                        // width minus 40 points (the two 20-point margins), keeping the aspect
                        // ratio. For example, a 595-point page and an 800×400 image give a scale
                        // of 555/800 and a 555×277.5 image.
                        double dScale = (doc.Sections[0].PageSetup.PageWidth - 40) / shape.Width;
                        shape.Width = doc.Sections[0].PageSetup.PageWidth - 40;
                        shape.Height = shape.Height * dScale;
                    }
                }
            }
            doc.Save(Path.ChangeExtension(destFile, ".pdf"), options);
            return Path.ChangeExtension(destFile, ".pdf");
        }

        /// <summary>
        /// Renders an HTML file to PDF with Aspose.Pdf using 20-point margins and optional PDF/A
        /// conversion, logged to the source's ".xml" sibling. It then routes the result like the
        /// office converters. "HTM" is mapped to the HTML settings. NONE moves the file instead of
        /// copying it.
        /// </summary>
        private List<string> ConvertHtml(string srcFile, string destFile, ConvertSettings conv, WorkflowDocument wfd, IDocumentProcess docProcess)
        {
            string sSrcExt = Path.GetExtension(srcFile).ToUpper().Replace(".", "");
            if (sSrcExt.Equals("HTM"))
            {
                sSrcExt = "HTML";
            }

            ConvertTypeSettings conv2 = conv.GetConvertTypeSettings((SupportedFileFormats)Enum.Parse(typeof(SupportedFileFormats), sSrcExt));
            PdfSettings pdfSettings = conv2.ActiveTypeSettings as PdfSettings;
            List<string> dest = new List<string>();
            try
            {
                if (conv2.ConversionFormat == Settings.ConversionFormats.NONE)
                {
                    // NONE moves the source instead of copying it, unless both are the same path.
                    if (!destFile.Equals(srcFile))
                    {
                        if (File.Exists(destFile))
                        {
                            File.Delete(destFile);
                        }
                        File.Move(srcFile, destFile);
                    }
                    dest.Add(destFile);
                }
                else
                {
                    Document doc = null;

                    Aspose.Pdf.HtmlLoadOptions hlo = new Aspose.Pdf.HtmlLoadOptions();
                    hlo.PageInfo.Margin = new MarginInfo(20, 20, 20, 20);
                    doc = new Document(srcFile, hlo);
                    if (pdfSettings?.PdfComplianceFormat == PdfComplianceFormats.PDF_A_1a)
                    {
                        if (!doc.Convert(Path.ChangeExtension(srcFile, ".xml"), PdfFormat.PDF_A_1A, ConvertErrorAction.Delete))
                        {
                            throw new ConversionException("Document could not be converted to PDF_A/1a.\r\n\r\nValidation: " + File.ReadAllText(Path.ChangeExtension(srcFile, ".xml")), srcFile);
                        }
                    }
                    if (pdfSettings?.PdfComplianceFormat == PdfComplianceFormats.PDF_A_1b)
                    {
                        if (!doc.Convert(Path.ChangeExtension(srcFile, ".xml"), PdfFormat.PDF_A_1B, ConvertErrorAction.Delete))
                        {
                            throw new ConversionException("Document could not be converted to PDF_A/1b.\r\n\r\nValidation: " + File.ReadAllText(Path.ChangeExtension(srcFile, ".xml")), srcFile);
                        }
                    }
                    // The PDF goes to the target's .pdf sibling. ConvertFile passes "<source
                    // name>.<target extension>" here, for example "page.html" to "page.pdf",
                    // without the "_c" suffix.
                    doc.Save(Path.ChangeExtension(destFile, ".pdf"));
                    dest.Add(Path.ChangeExtension(destFile, ".pdf"));
                    if (conv2.ConversionFormat == Settings.ConversionFormats.PDF)
                    {
                        if (!pdfSettings.PdfExportSettings.IsDefault || !pdfSettings.ImageCleanupSettings.IsDefault)
                        {
                            // For a PDF target, any non-default export or cleanup settings run a
                            // second pass in place, and its results replace the list.
                            dest = ConvertPdf(destFile, destFile, conv2, false, wfd, docProcess);
                        }
                    }

                    if (conv2.ConversionFormat == Settings.ConversionFormats.TIF || conv2.ConversionFormat == Settings.ConversionFormats.JPEG)
                    {
                        // TIF and JPEG targets rasterise the PDF, which is then deleted as an
                        // intermediate unless it is itself a result.
                        dest = ConvertPdf(Path.ChangeExtension(destFile, ".pdf"), destFile, conv2, true, wfd, docProcess);
                    }
                }
                return dest;
            }
            catch (Exception ex)
            {
                if (conv2.ConversionFormat != Settings.ConversionFormats.TIF)
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertHtml (PDF) -- Message: {1}", srcFile, ex.Message), srcFile);
                }
                else
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertHtml (TIF) -- Message: {1}", srcFile, ex.Message), srcFile);
                }
            }
        }

        /// <summary>
        /// Turns an XML invoice into PDF through the XSL stylesheet bundled next to the executing
        /// assembly. The XML is transformed to HTML, a footer fragment is stripped, and the page is
        /// rendered with 20-point margins and optional PDF/A conversion, logged to the source's
        /// ".log.xml" sibling. The result is then routed like the HTML converter.
        /// </summary>
        private List<string> ConvertXmlUblToImage(string srcFile, string destFile, ConvertSettings conv, WorkflowDocument wfd, IDocumentProcess docProcess)
        {
            string sSrcExt = Path.GetExtension(srcFile).ToUpper().Replace(".", "");

            ConvertTypeSettings conv2 = conv.GetConvertTypeSettings((SupportedFileFormats)Enum.Parse(typeof(SupportedFileFormats), sSrcExt));
            PdfSettings pdfSettings = conv2.ActiveTypeSettings as PdfSettings;
            List<string> dest = new List<string>();
            try
            {
                if (conv2.ConversionFormat == Settings.ConversionFormats.NONE)
                {
                    // NONE moves the source instead of copying it, unless both are the same path.
                    if (!destFile.Equals(srcFile))
                    {
                        if (File.Exists(destFile))
                        {
                            File.Delete(destFile);
                        }
                        File.Move(srcFile, destFile);
                    }
                    dest.Add(destFile);
                }
                else
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(srcFile);

                    // Namespace declarations for the listed prefixes are added to the root element
                    // when absent, and existing ones are left as they are. Because the transform
                    // reads doc.InnerXml as text, the added declarations are part of what the
                    // stylesheet sees.
                    if (!doc.DocumentElement.HasAttribute("xmlns:qdt"))
                    {
                        doc.DocumentElement.SetAttribute("xmlns:qdt", "urn:oasis:names:specification:ubl:schema:xsd:QualifiedDatatypes-2");
                    }
                    if (!doc.DocumentElement.HasAttribute("xmlns:ccts"))
                    {
                        doc.DocumentElement.SetAttribute("xmlns:ccts", "urn:oasis:names:specification:ubl:schema:xsd:CoreComponentParameters-2");
                    }
                    if (!doc.DocumentElement.HasAttribute("xmlns:stat"))
                    {
                        doc.DocumentElement.SetAttribute("xmlns:stat", "urn:oasis:names:specification:ubl:schema:xsd:DocumentStatusCode-1.0");
                    }
                    if (!doc.DocumentElement.HasAttribute("xmlns:cbc"))
                    {
                        doc.DocumentElement.SetAttribute("xmlns:cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
                    }
                    if (!doc.DocumentElement.HasAttribute("xmlns:cac"))
                    {
                        doc.DocumentElement.SetAttribute("xmlns:cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
                    }
                    if (!doc.DocumentElement.HasAttribute("xmlns:udt"))
                    {
                        doc.DocumentElement.SetAttribute("xmlns:udt", "urn:un:unece:uncefact:data:draft:UnqualifiedDataTypesSchemaModule:2");
                    }
                    if (!doc.DocumentElement.HasAttribute("xmlns:cac"))
                    {
                        doc.DocumentElement.SetAttribute("xmlns:cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
                    }

                    string html = "";

                    XmlWriterSettings settings = new XmlWriterSettings();
                    XslCompiledTransform xslt = new XslCompiledTransform();

                    doc.XmlResolver = null;
                    doc.PreserveWhitespace = true;

                    Encoding encoding = Encoding.UTF8;
                    settings.Indent = true;
                    settings.Encoding = encoding;

                    // The stylesheet path is built from the assembly's location, with escaped
                    // characters such as "%20" decoded, plus a fixed subfolder and file name. The
                    // stylesheet is loaded again on every call.
                    string sTransformFile = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().Location).Path)), @"CraneUBL\CraneUBL2UN380Invoice-html-NL.xsl");
                    using (StringReader sr = new StringReader(doc.InnerXml))
                    {
                        using (XmlReader xr = XmlReader.Create(sr))
                        {
                            xslt.Load(sTransformFile);
                            using (StringWriter sw = new StringWriter())
                            {
                                using (XmlWriter xw = XmlWriter.Create(sw, settings))
                                {
                                    xslt.Transform(xr, xw);

                                    // A StringWriter reports UTF-16, so the generated declaration
                                    // says utf-16. It is rewritten to encoding.BodyName, which is
                                    // "utf-8" for Encoding.UTF8.
                                    html = sw.ToString().Replace("encoding=\"utf-16\"?>", "encoding=\"" + encoding.BodyName + "\"?>");
                                }
                            }
                        }
                    }

                    // With Singleline, the greedy pattern removes everything from a "<span>"
                    // followed by the stylesheet's name text up to the last "/a>" in the HTML.
                    html = Regex.Replace(html, "<span>[^>]*CraneUBL.*/a>", "", RegexOptions.Singleline);

                    Aspose.Pdf.HtmlLoadOptions hlo = new Aspose.Pdf.HtmlLoadOptions();
                    hlo.PageInfo.Margin = new MarginInfo(20, 20, 20, 20);
                    // A null result from the transform is rendered as an empty page rather than
                    // failing on the byte conversion.
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(html ?? "")))
                    {
                        using (Document documentNew = new Document(stream, hlo))
                        {
                            if (pdfSettings?.PdfComplianceFormat == PdfComplianceFormats.PDF_A_1a)
                            {
                                if (!documentNew.Convert(Path.ChangeExtension(srcFile, ".log.xml"), PdfFormat.PDF_A_1A, ConvertErrorAction.Delete))
                                {
                                    throw new ConversionException("Document could not be converted to PDF_A/1a.\r\n\r\nValidation: " + File.ReadAllText(Path.ChangeExtension(srcFile, ".log.xml")), srcFile);
                                }
                            }
                            if (pdfSettings?.PdfComplianceFormat == PdfComplianceFormats.PDF_A_1b)
                            {
                                if (!documentNew.Convert(Path.ChangeExtension(srcFile, ".log.xml"), PdfFormat.PDF_A_1B, ConvertErrorAction.Delete))
                                {
                                    throw new ConversionException("Document could not be converted to PDF_A/1b.\r\n\r\nValidation: " + File.ReadAllText(Path.ChangeExtension(srcFile, ".log.xml")), srcFile);
                                }
                            }
                            documentNew.Save(Path.ChangeExtension(destFile, ".pdf"));
                        }
                    }
                    dest.Add(Path.ChangeExtension(destFile, ".pdf"));
                    if (conv2.ConversionFormat == Settings.ConversionFormats.PDF)
                    {
                        if (!pdfSettings.PdfExportSettings.IsDefault || !pdfSettings.ImageCleanupSettings.IsDefault)
                        {
                            dest = ConvertPdf(destFile, destFile, conv2, false, wfd, docProcess);
                        }
                    }

                    if (conv2.ConversionFormat == Settings.ConversionFormats.TIF || conv2.ConversionFormat == Settings.ConversionFormats.JPEG)
                    {
                        dest = ConvertPdf(Path.ChangeExtension(destFile, ".pdf"), destFile, conv2, true, wfd, docProcess);
                    }
                }
                return dest;
            }
            catch (Exception ex)
            {
                if (conv2.ConversionFormat != Settings.ConversionFormats.TIF)
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertHtml (PDF) -- Message: {1}", srcFile, ex.Message), srcFile);
                }
                else
                {
                    throw new AsposeConversionException(string.Format("Error converting '{0}' using ConvertHtml (TIF) -- Message: {1}", srcFile, ex.Message), srcFile);
                }
            }
        }

        /// <summary>
        /// Converts one file by its extension and returns the output paths, plus a flag that is
        /// true when a CAD, presentation, Words-family or Excel converter ran. It sets projectId
        /// and settings.ActiveFileFormat before reading settings.ActiveSettings. SCRIPT targets
        /// return early. For other targets, text files are first normalised to a "_cco" copy. Each
        /// matching family converter then adds its outputs, and the source itself is returned when
        /// nothing was produced.
        /// </summary>
        public (List<string>, bool) ConvertFile(string sFileName, Settings.ConvertSettings settings, WorkflowDocument doc, IDocumentProcess docProcess)
        {
            this.projectId = settings.ProjectId;
            List<string> dest = new List<string>();
            bool hasOrgTiffPage = false;
            // Extensions are normalised before lookup: upper case, no dot, TIFF to TIF and JPEG to
            // JPG; "HTM" below becomes "HTML". For example, ".Jpeg" becomes "JPG".
            string ext = Path.GetExtension(sFileName).ToUpper().Replace(".", "").Replace("TIFF", "TIF").Replace("JPEG", "JPG");

            if (ext.Equals("HTM"))
            {
                ext = "HTML";
            }
            // The parse ignores case; an extension with no matching member becomes UNKNOWN, which
            // then fails the selection check below unless UNKNOWN is selected.
            bool hasValue = System.Enum.TryParse<SupportedFileFormats>(ext, true, out SupportedFileFormats result);
            if (!hasValue)
            {
                result = SupportedFileFormats.UNKNOWN;
            }
            settings.ActiveFileFormat = result;
            string destExt = "";
            // The target extension comes from the active settings. NONE keeps the source
            // extension, and formats not listed here throw before any work is done.
            switch (settings.ActiveSettings.ConversionFormat)
            {
                case Settings.ConversionFormats.NONE:
                    destExt = Path.GetExtension(sFileName);
                    break;
                case Settings.ConversionFormats.TIF:
                    destExt = ".tif";
                    break;
                case Settings.ConversionFormats.PDF:
                    destExt = ".pdf";
                    break;
                case Settings.ConversionFormats.JPEG:
                    destExt = ".jpg";
                    break;
                case Settings.ConversionFormats.CSV:
                    destExt = ".csv";
                    break;
                case Settings.ConversionFormats.SCRIPT:
                    {
                        // Non-PDF files go straight to the script. PDFs go through the PDF setting
                        // selection when any PDF format is selected, and are otherwise returned
                        // unchanged. The flag is always false on this path.
                        if (result != SupportedFileFormats.PDF)
                        {
                            dest.Add(ProcessScript(settings.ActiveSettings, sFileName, docProcess));
                        }
                        else
                        {
                            if (ext.Equals("PDF") && settings.SelectedFileFormats.Any(p => p.ToString().StartsWith("PDF")))
                            {
                                // destExt is still empty in the SCRIPT case, so this target name
                                // has no extension, for example "a_c". ConvertAsposePDFInitial
                                // gives it the extension of the settings it picks.
                                dest.AddRange(ConvertAsposePDFInitial(sFileName, Path.Combine(Path.GetDirectoryName(sFileName), Path.GetFileNameWithoutExtension(sFileName) + "_c" + destExt), settings, doc, docProcess));
                            }
                            else
                            {
                                dest.Add(sFileName);
                            }
                        }
                        return (dest, false);
                    }
                default:
                    {
                        throw new Exception("Unhandled conversion format: " + settings.ActiveSettings.ConversionFormat.ToString());
                    }
            }
            if (ext.Equals("CSV") || ext.Equals("TXT"))
            {
                // When no encoding is detected, UTF-8 without BOM is used. If the text then
                // contains the U+FFFD replacement character, the file is read again as ISO-8859-1.
                Encoding encoding = TextEncodingDetector.DetectEncoding(sFileName);
                if (encoding == null)
                {
                    encoding = new UTF8Encoding(false);
                }

                string sTxt = File.ReadAllText(sFileName, encoding);
                if (sTxt.Contains('�'))
                {
                    sTxt = File.ReadAllText(sFileName, Encoding.GetEncoding("iso-8859-1"));
                }
                // Line endings are changed only when the text has no CRLF at all: each lone LF
                // becomes CRLF, while mixed text is left as it is.
                if (!sTxt.Contains("\r\n"))
                {
                    sTxt = sTxt.Replace("\n", "\r\n");
                }
                // The normalised text is written with Encoding.UTF8 to "<name>_cco<ext>", for
                // example "data.csv" to "data_cco.csv", and that copy becomes the file converted
                // from here on. The copy is also what is returned when no converter runs.
                sFileName = Path.Combine(Path.GetDirectoryName(sFileName), Path.GetFileNameWithoutExtension(sFileName) + "_cco" + Path.GetExtension(sFileName));
                File.WriteAllText(sFileName, sTxt, Encoding.UTF8);
            }
            // A file is converted only if its format is selected, or if it is a PDF and any PDF
            // variant is selected. For example, ".pdf" with only PDFSIGNED selected still passes
            // and lets ConvertAsposePDFInitial decide.
            if ((hasValue && settings.SelectedFileFormats.Contains(result)) || (ext.Equals("PDF") && settings.SelectedFileFormats.Any(p => p.ToString().StartsWith("PDF"))))
            {
                // Families are matched by exact, case-sensitive enum names against the upper-case
                // extension. They are checked one after another rather than exclusively, so an
                // extension listed in two family enums is converted by both and both sets of
                // outputs are returned.
                if (Enum.GetNames(typeof(SupportedFileFormatsCad)).Where(p => p.Equals(ext)).Count() > 0)
                {
                    hasOrgTiffPage = true;
                    progress.Report(new ProgressMessage("\t\tConvert file (.Cad conversion): " + Path.GetFileName(sFileName), processId));
                    dest.AddRange(ConvertAsposeCad(sFileName, Path.Combine(Path.GetDirectoryName(sFileName), Path.GetFileNameWithoutExtension(sFileName) + "_c" + destExt), settings, doc, docProcess));
                }
                if (Enum.GetNames(typeof(SupportedFileFormatsPowerPoint)).Where(p => p.Equals(ext)).Count() > 0)
                {
                    hasOrgTiffPage = true;
                    progress.Report(new ProgressMessage("\t\tConvert file (.Slides conversion): " + Path.GetFileName(sFileName), processId));
                    dest.AddRange(ConvertAsposeSlides(sFileName, Path.Combine(Path.GetDirectoryName(sFileName), Path.GetFileNameWithoutExtension(sFileName) + "_c" + destExt), settings, doc, docProcess));
                }
                if (Enum.GetNames(typeof(SupportedFileFormatsWord)).Where(p => p.Equals(ext)).Count() > 0)
                {
                    progress.Report(new ProgressMessage("\t\tConvert file (.Words conversion): " + Path.GetFileName(sFileName), processId));
                    hasOrgTiffPage = true;
                    switch (ext)
                    {
                        case "HTM":
                        case "HTML":
                            // HTML goes to ConvertHtml. XML goes to the invoice view when the type
                            // settings set XmlUblToImage, and to Aspose.Words otherwise. Both HTML
                            // and invoice targets are named "<source>.<target extension>" without
                            // "_c".
                            dest.AddRange(ConvertHtml(sFileName, Path.ChangeExtension(sFileName, destExt), settings, doc, docProcess));
                            break;
                        case "XML":
                            if (settings.ActiveSettings.ActiveTypeSettings?.XmlUblToImage == true)
                            {
                                dest.AddRange(ConvertXmlUblToImage(sFileName, Path.ChangeExtension(sFileName, destExt), settings, doc, docProcess));
                            }
                            else
                            {
                                dest.AddRange(ConvertAsposeWords(sFileName, Path.Combine(Path.GetDirectoryName(sFileName), Path.GetFileNameWithoutExtension(sFileName) + "_c" + destExt), settings, doc, docProcess));
                            }
                            break;
                        default:
                            dest.AddRange(ConvertAsposeWords(sFileName, Path.Combine(Path.GetDirectoryName(sFileName), Path.GetFileNameWithoutExtension(sFileName) + "_c" + destExt), settings, doc, docProcess));
                            break;
                    }
                }
                if (Enum.GetNames(typeof(SupportedFileFormatsExcel)).Where(p => p.Equals(ext)).Count() > 0)
                {
                    hasOrgTiffPage = true;
                    // A CSV conversion format turns the workbook into one text file per sheet. Its
                    // extension comes from CsvSettings.ExcelConversionFormat, for example ".txt"
                    // giving "book_c_Sheet1_0.txt".
                    if (settings.ActiveSettings.ConversionFormat != Settings.ConversionFormats.CSV)
                    {
                        progress.Report(new ProgressMessage("\t\tConvert file (.Cells conversion): " + Path.GetFileName(sFileName), processId));
                        (List<string>, bool) t = ConvertAsposeCells(sFileName, Path.Combine(Path.GetDirectoryName(sFileName), Path.GetFileNameWithoutExtension(sFileName) + "_c" + destExt), settings, doc, docProcess);
                        dest.AddRange(t.Item1);
                        // This flag tells Execute to split the document into separate media after
                        // conversion.
                        doc.ExecuteSeparateChildren = t.Item2;
                    }
                    else
                    {
                        CsvSettings csv = settings.ActiveSettings.ActiveTypeSettings as CsvSettings;
                        destExt = "." + csv.ExcelConversionFormat.ToString();
                        progress.Report(new ProgressMessage("\t\tConvert excel file (.Cells conversion) to txt file: " + Path.GetFileName(sFileName), processId));
                        dest.AddRange(ConvertXlsToTxt(sFileName, Path.Combine(Path.GetDirectoryName(sFileName), Path.GetFileNameWithoutExtension(sFileName) + "_c" + destExt), settings, doc, docProcess));
                    }
                }
                if (ext.Equals("PDF"))
                {
                    progress.Report(new ProgressMessage("\t\tConvert file (.Pdf conversion) " + Path.GetFileName(sFileName), processId));
                    dest.AddRange(ConvertAsposePDFInitial(sFileName, Path.Combine(Path.GetDirectoryName(sFileName), Path.GetFileNameWithoutExtension(sFileName) + "_c" + destExt), settings, doc, docProcess));
                }
                // Image files are converted unless their name ends with "body.tif"
                // (case-insensitive); such files are returned unchanged when no other branch
                // produced output.
                if (Enum.GetNames(typeof(SupportedFileFormatsImages)).Where(p => p.Equals(ext)).Count() > 0 && !sFileName.ToLower().EndsWith("body.tif"))
                {
                    progress.Report(new ProgressMessage("\t\tConvert file (.Imaging conversion) " + Path.GetFileName(sFileName), processId));
                    ConvertTypeSettings conv2 = settings.GetConvertTypeSettings((SupportedFileFormats)Enum.Parse(typeof(SupportedFileFormats), ext));
                    // A HEIC image bound for PDF is first turned into JPEG with default
                    // JpegSettings under a GUID name, giving "<guid>_ct.jpg" (or its per-frame
                    // names). Each JPEG is then converted to PDF, and the intermediate JPEGs are
                    // deleted.
                    if (ext.Equals("HEIC") && conv2.ConversionFormat == Settings.ConversionFormats.PDF)
                    {
                        ConvertTypeSettings jpegTypeSettings = new ConvertTypeSettings()
                        {
                            ConversionFormat = Settings.ConversionFormats.JPEG,
                            FileFormat = SupportedFileFormats.JPEG,
                            ActiveTypeSettings = new JpegSettings()
                        };

                        List<string> jpegFiles = ConvertImage(sFileName, Path.Combine(Path.GetDirectoryName(sFileName), Guid.NewGuid() + ".tif"), jpegTypeSettings, false, doc, docProcess);
                        foreach (string jpegFile in jpegFiles)
                        {
                            dest.AddRange(ConvertImage(jpegFile, Path.Combine(Path.GetDirectoryName(sFileName), Path.GetFileNameWithoutExtension(sFileName) + destExt), conv2, false, doc, docProcess));
                        }
                        foreach (string s in jpegFiles)
                        {
                            File.Delete(s);
                        }

                    }
                    else
                    {
                        // Images use "<name><target extension>" as the target, and ConvertImage
                        // appends its own suffix. For example, "photo.png" to TIF gives
                        // "photo_ct.tif", and to PDF gives "photo_cp.pdf".
                        dest.AddRange(ConvertImage(sFileName, Path.Combine(Path.GetDirectoryName(sFileName), Path.GetFileNameWithoutExtension(sFileName) + destExt), conv2, false, doc, docProcess));
                    }
                }
            }
            // When no converter produced anything, the current file is the single result. For text
            // input that is the "_cco" copy, not the original.
            if (dest.Count == 0)
            {
                dest.Add(sFileName);
            }

            // Forced collection after each file releases the memory held by the Aspose and Magick
            // objects before the next medium.
            GC.Collect();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return (dest, hasOrgTiffPage);
        }

        /// <summary>
        /// Runs a user conversion script. It finds the class named in ScriptSettings.ScriptClass
        /// (case-insensitive) among the exported types of the scripting assembly, creates it
        /// through its parameterless constructor, wires logging, cancellation and a batch object,
        /// and lets it convert the file. The result is "&lt;name&gt;_sc" with the extension the
        /// script returns.
        /// </summary>
        private string ProcessScript(ConvertTypeSettings settings, string sFileName, IDocumentProcess docProcess)
        {
            ScriptSettings scriptSettings = settings.ActiveTypeSettings as ScriptSettings;
            Type t = null;

            if (Global.ExecutingAssembly == ExecutingAssembly.Desktop)
            {
                // In the desktop host, the compiled scripting assembly is awaited synchronously.
                // Elsewhere, the loaded assembly whose full name contains the project id is used,
                // and its absence is an error.
                t = Scripting.GetCompilationAssembly(ct).Result.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptSettings.ScriptClass, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                Assembly asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName.Contains(projectId.ToString()));
                if (asm == null)
                {
                    throw new Exception("Scripting assembly was not loaded");
                }
                t = asm.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptSettings.ScriptClass, StringComparison.InvariantCultureIgnoreCase));
            }

            if (t == null)
            {
                throw new Exception("Script conversion '" + scriptSettings.ScriptClass + "' has no corresponding class in scripting solution");
            }
            // LogMsg reports at Normal level and LogInfo at Conversion level, both under this
            // process id.
            Action<string> lmsg = s =>
            {
                progress.Report(new ProgressMessage(s, processId, ProgressTypes.Normal));
            };
            Action<string> linfo = s =>
            {
                progress.Report(new ProgressMessage(s, processId, ProgressTypes.Conversion));
            };

            // The type must derive from ConversionScriptBase; another exported type with the same
            // name makes the cast throw.
            ConversionScriptBase item = (ConversionScriptBase)Activator.CreateInstance(t);
            item.LogInfo = linfo;
            item.LogMsg = lmsg;
            item.CancellationToken = ct;
            item.Batch = new SCProcess();
            item.Batch.Initialize(docProcess);
            string destFile = Path.Combine(Path.GetDirectoryName(sFileName), Path.GetFileNameWithoutExtension(sFileName) + "_sc" + Path.GetExtension(sFileName));

            string s = item.ConvertFile(sFileName, destFile);
            if (!s.StartsWith("."))
            {
                s = "." + s;
            }
            // The returned extension may come with or without a leading dot. For example, "a.pdf"
            // with a script returning "tif" gives "a_sc.tif".
            return Path.ChangeExtension(destFile, s);
        }

        /// <summary>
        /// Saves each worksheet of an Excel or CSV file as a separate text file, using the
        /// separator string from CsvSettings. CSV input is read as UTF-8. File names follow the
        /// sheet naming of the PDF path when there is more than one sheet. Any failure is wrapped
        /// in AsposeConversionException.
        /// </summary>
        public List<string> ConvertXlsToTxt(string srcFile, string destFile, Settings.ConvertSettings conv, WorkflowDocument wfd, IDocumentProcess docProcess)
        {
            String sSrcExt = Path.GetExtension(srcFile).ToUpper().Replace(".", "");
            Settings.ConvertTypeSettings conv2 = conv.GetConvertTypeSettings((SupportedFileFormats)Enum.Parse(typeof(SupportedFileFormats), sSrcExt));
            try
            {
                List<string> dest = new List<string>();
                Workbook excelDoc = null;
                if (Path.GetExtension(srcFile).ToLower().Equals(".csv"))
                {
                    Aspose.Cells.TxtLoadOptions textLoadOptions = new Aspose.Cells.TxtLoadOptions();
                    textLoadOptions.Encoding = Encoding.UTF8;
                    excelDoc = new Workbook(srcFile, textLoadOptions);
                }
                else
                {
                    excelDoc = new Workbook(srcFile);
                }

                TxtSaveOptions option = new TxtSaveOptions();
                option.SeparatorString = (conv2.ActiveTypeSettings as CsvSettings).ExcelTxtSeparator;

                // Every sheet except the first is hidden before the loop, so that only one sheet
                // is visible at each save.
                for (int x = 1; x < excelDoc.Worksheets.Count; x++)
                {
                    excelDoc.Worksheets[x].SetVisible(false, true);
                }
                for (int i = 0; i < excelDoc.Worksheets.Count; i++)
                {
                    Worksheet sheet = excelDoc.Worksheets[i];
                    string sheetFile = "";
                    if (excelDoc.Worksheets.Count > 1)
                    {
                        sheetFile = destFile.Replace(Path.GetFileName(destFile), Path.GetFileNameWithoutExtension(destFile) + "_" + sheet.Name + "_" + i + Path.GetExtension(destFile));
                    }
                    else
                    {
                        sheetFile = destFile;
                    }

                    // The sheet being saved is made active and is the only visible one. Afterwards
                    // the next sheet is shown before the current one is hidden, so a visible sheet
                    // always remains.
                    excelDoc.Worksheets.ActiveSheetIndex = i;
                    excelDoc.Save(sheetFile, option);
                    if (i < excelDoc.Worksheets.Count - 1)
                    {
                        excelDoc.Worksheets[i + 1].SetVisible(true, false);
                        excelDoc.Worksheets[i].SetVisible(false, false);
                    }
                    dest.Add(sheetFile);
                }
                return dest;
            }
            catch (Exception ex)
            {
                throw new AsposeConversionException(string.Format("Error converting file '{0}' to txt. Message: {1}", srcFile, ex.Message), srcFile);
            }
        }

        /// <summary>
        /// Guesses a file's type from its content. PDF is checked first with PdfFileInfo, then the
        /// Magick.NET format name is matched by prefix: png, bmp, any name starting with "jp"
        /// (reported as ".jpg"), gif and tif. Anything else, or any Magick.NET error, gives ".unk";
        /// only errors from the PDF check propagate.
        /// </summary>
        public string IdentifyUnknownFileType(string sFile)
        {

            using (Aspose.Pdf.Facades.PdfFileInfo pdfInfo = new Aspose.Pdf.Facades.PdfFileInfo(sFile))
            {
                if (pdfInfo.IsPdfFile)
                {
                    return ".pdf";
                }
            }
            try
            {
                ImageMagick.MagickImageInfo info = new ImageMagick.MagickImageInfo(sFile);
                if (info.Format.ToString().ToLower().StartsWith("png"))
                {
                    return ".png";
                }
                else if (info.Format.ToString().ToLower().StartsWith("bmp"))
                {
                    return ".bmp";
                }
                else if (info.Format.ToString().ToLower().StartsWith("jp"))
                {
                    return ".jpg";
                }
                else if (info.Format.ToString().ToLower().StartsWith("gif"))
                {
                    return ".gif";
                }
                else if (info.Format.ToString().ToLower().StartsWith("tif"))
                {
                    return ".tif";
                }
            }
            catch (Exception e)
            {
            }
            return ".unk";
        }

        /// <summary>
        /// Converts one medium and updates its IsGenerated flag; it returns null when the medium
        /// has no file name.
        /// </summary>
        private List<string> ConvertFile(Medium medium, IDocumentProcess docProcess, ConvertSettings settings, WorkflowDocument wfd)
        {
            List<string> dest = new List<string>();
            if (!string.IsNullOrEmpty(medium.FileName))
            {
                (List<string> destFiles, bool hasOrgTiffPage) = ConvertFile(medium.FileName, settings, wfd, docProcess);

                // && binds before ||. The flag is true when a family converter ran, and otherwise
                // stays true only for a PDF that was already generated. ConvertAsposePDFInitial
                // may already have cleared it for every medium of the document before this line
                // reads it.
                medium.IsGenerated = hasOrgTiffPage || medium.IsGenerated && Path.GetExtension(medium.FileName).ToLower().Equals(".pdf");
                return destFiles;
            }
            return null;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Renders a whole PDF into one LZW-compressed TIFF at 200 DPI for the document viewer,
        /// overwriting destFile.
        /// </summary>
        public void GenerateDocViewerTiff(string srcPdf, string destFile)
        {
            using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(srcPdf))
            {
                TiffSettings tiffSettings = new TiffSettings();
                tiffSettings.Compression = Aspose.Pdf.Devices.CompressionType.LZW;
                Resolution resolution = new Resolution(200);

                TiffDevice tiffDevice = new TiffDevice(resolution, tiffSettings);
                tiffDevice.Process(doc, destFile);
            }
        }

        /// <summary>
        /// Produces one viewer JPEG at 200 DPI and quality 50. For PDFs, iPage is Aspose's
        /// one-based page number. For other files it selects frame iPage - 1, clamped at 0, so page
        /// 1 is the first frame.
        /// </summary>
        public void GenerateDocViewerJpeg(string srcFile, string destFile, int iPage)
        {
            if (Path.GetExtension(srcFile).ToLower().Equals(".pdf"))
            {
                using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(srcFile))
                {
                    JpegDevice jpegDevice = new JpegDevice(new Resolution(200), 50);
                    jpegDevice.Process(doc.Pages[iPage], destFile);
                }
            }
            else
            {
                MagickReadSettings mySettings = new MagickReadSettings
                {
                    FrameIndex = (uint)Math.Max(0, iPage - 1),
                    FrameCount = 1
                };
                using (MagickImage image = new MagickImage(srcFile, mySettings))
                {
                    image.Quality = 50;
                    image.Resample(200, 200);
                    image.Settings.Compression = CompressionMethod.JPEG;
                    image.Write(destFile);
                }
            }
        }

        /// <summary>
        /// Opens the PDF only to read its page count, disposing it at once.
        /// </summary>
        public int GetPdfPageCount(string srcFile)
        {
            using (Aspose.Pdf.Document doc = new Aspose.Pdf.Document(srcFile))
            {
                return doc.Pages.Count;
            }
        }
    }
}
