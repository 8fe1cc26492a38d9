/*
 * Runs FileConverter.Execute over DocumentProcess objects built from small generated images, then
 * checks each document's media, the files on disk, document states and progress messages. Each
 * test works in its own folder from TestHost.NewFolder, so output names such as a_ct.tif can be
 * checked exactly.
 */
using CECommon.Structures;
using CEScripting;
using Example;
using ImageMagick;
using PelvaDex.Settings;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PelvaDex.Tests
{
    public class ActivityTests
    {
        /// <summary>
        /// Writes a 40 x 30 red image to dir/name. Magick.NET picks the format from the extension,
        /// so "a.png" gives a PNG.
        /// </summary>
        private static string Png(string dir, string name)
        {
            string file = Path.Combine(dir, name);
            using (var image = new MagickImage(MagickColors.Red, 40, 30))
                image.Write(file);
            return file;
        }

        [Fact]
        public void ExecuteReplacesMediaAndDeletesReplacedSourcesWhenOptimizing()
        {
            string dir = TestHost.NewFolder();
            string a = Png(dir, "a.png"), b = Png(dir, "b.png");
            // With OptimizeWorkingFolder set, the run is expected to delete each source once its
            // TIF replaces it.
            var process = new DocumentProcess(new[] { a, b }) { OptimizeWorkingFolder = true };

            bool done = new FileConverter(new ConsoleProgress(), 1, CancellationToken.None).Execute(process, TestHost.Settings(ConversionFormats.TIF, SupportedFileFormats.PNG), null);

            Assert.True(done);
            // Each document's single medium now names the converted file: the source name plus
            // "_ct" and the target extension.
            Assert.Equal(new[] { Path.Combine(dir, "a_ct.tif"), Path.Combine(dir, "b_ct.tif") }, process.Documents.Select(d => d.Media.Single().FileName));
            Assert.True(File.Exists(Path.Combine(dir, "a_ct.tif")));
            Assert.False(File.Exists(a) || File.Exists(b));
        }

        [Fact]
        public void FailingDocumentIsMarkedWhenIgnoringErrorsAndOthersRemainElseEndsTheRun()
        {
            string dir = TestHost.NewFolder();
            string bad = Path.Combine(dir, "bad.png");
            // Text under a .png name, so reading the image fails for this document only.
            File.WriteAllText(bad, "not an image");
            string good = Png(dir, "good.png");
            var conv = TestHost.Settings(ConversionFormats.TIF, SupportedFileFormats.PNG);

            var process = new DocumentProcess(new[] { bad, good }) { IgnoreErrorDocuments = true };
            var progress = new ConsoleProgress();
            new FileConverter(progress, 1, CancellationToken.None).Execute(process, conv, null);
            // Because errors are ignored, the bad document stays in the list marked Error, with
            // its file name in the note. An error message reaches the progress, and the good
            // document is still converted.
            Assert.Equal(DocumentState.DocumentStates.Error, process.Documents[0].DocumentState.State);
            Assert.Contains("bad.png", process.Documents[0].DocumentState.Note);
            Assert.Contains(progress.Messages, m => m.Type == ProgressTypes.Error);
            Assert.Equal(Path.Combine(dir, "good_ct.tif"), process.Documents[1].Media.Single().FileName);

            // A run whose only document fails still throws, even though errors are ignored.
            // Without IgnoreErrorDocuments, one bad document ends the whole run.
            var alone = new DocumentProcess(new[] { bad }) { IgnoreErrorDocuments = true };
            Assert.Throws<AsposeConversionException>(() => new FileConverter(progress, 1, CancellationToken.None).Execute(alone, conv, null));
            var notIgnoring = new DocumentProcess(new[] { bad, good });
            Assert.Throws<AsposeConversionException>(() => new FileConverter(progress, 1, CancellationToken.None).Execute(notIgnoring, conv, null));
        }

        [Fact]
        public void CancelledRunStopsBeforeTheNextMedium()
        {
            string dir = TestHost.NewFolder();
            string a = Png(dir, "a.png");
            var process = new DocumentProcess(new[] { a });

            // The token is already cancelled, so Execute returns false, the medium is untouched
            // and no TIF is written.
            bool done = new FileConverter(new ConsoleProgress(), 1, new CancellationToken(true)).Execute(process, TestHost.Settings(ConversionFormats.TIF, SupportedFileFormats.PNG), null);

            Assert.False(done);
            Assert.Equal(a, process.Documents.Single().Media.Single().FileName);
            Assert.False(File.Exists(Path.Combine(dir, "a_ct.tif")));
        }

        [Fact]
        public void SeveralJpegMediaBecomeOneChildEach()
        {
            string dir = TestHost.NewFolder();
            string a = Path.Combine(dir, "a.jpg"), b = Path.Combine(dir, "b.jpg");
            File.Copy(Png(dir, "a.png"), a);
            File.Copy(Png(dir, "b.png"), b);
            var process = new DocumentProcess(new[] { a });
            process.Documents[0].Media.Add(new Medium(b));

            // With format NONE nothing is converted. The parent keeps both media, and each medium
            // becomes a child holding just that file, in the same order.
            new FileConverter(new ConsoleProgress(), 1, CancellationToken.None).Execute(process, TestHost.Settings(ConversionFormats.NONE, SupportedFileFormats.JPG), null);

            WorkflowDocument doc = process.Documents.Single();
            Assert.Equal(new[] { a, b }, doc.Media.Select(m => m.FileName));
            Assert.Equal(new[] { a, b }, doc.Children.Select(c => c.Media.Single().FileName));
        }

        [Fact]
        public void DocumentWhoseMediaAllVanishIsRemoved()
        {
            // SolutionFolder is set on the type, so it stays set for later tests in the same
            // process. The script must sit in its ScriptSettings.FolderName subfolder.
            Scripting.SolutionFolder = TestHost.NewFolder();
            string folder = Directory.CreateDirectory(Path.Combine(Scripting.SolutionFolder, ScriptSettings.FolderName)).FullName;
            // A script whose ConvertFile always throws EmptyDocumentException.
            File.WriteAllText(Path.Combine(folder, "Blank.cs"), "public class Blank : CEScriptObjects.ConversionScriptBase { public override string ConvertFile(string s, string t) { throw new CECommon.Exceptions.EmptyDocumentException(); } }");
            var conv = TestHost.Settings(ConversionFormats.SCRIPT);
            ((ScriptSettings)conv.GeneralSettings.ActiveTypeSettings).ScriptClass = "Blank";

            var (process, progress) = TestHost.Run(conv, Png(TestHost.NewFolder(), "a.png"));

            // The document is removed rather than marked Error, and the progress says why.
            Assert.Empty(process.Documents);
            Assert.Contains(progress.Messages, m => m.Message.Contains("only contained blank pages"));
        }
    }
}
