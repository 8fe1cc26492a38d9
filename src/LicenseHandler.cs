/*
 * Registers the same license file with each of the eight Aspose product libraries the program
 * references, one after another.
 */
using Aspose.Cells;
using Aspose.Pdf;


namespace PelvaDex
{
    public class LicenseHandler
    {
        /// <summary>
        /// Each product keeps its own license, so the file is set separately for each. The relative
        /// file name is passed unchanged. If any SetLicense call throws, the products after it stay
        /// unlicensed.
        /// </summary>
        public void LoadAsposeLicenses()
        {
            var wLic = new Aspose.Words.License();
            wLic.SetLicense(@"Aspose.Total.NET.lic");

            Aspose.BarCode.License license = new Aspose.BarCode.License();
            license.SetLicense(@"Aspose.Total.NET.lic");

            var pdfLic = new Aspose.Pdf.License();
            pdfLic.SetLicense(@"Aspose.Total.NET.lic");


            var imLicense = new Aspose.Imaging.License();
            imLicense.SetLicense(@"Aspose.Total.NET.lic");


            var cellLicense = new Aspose.Cells.License();
            cellLicense.SetLicense(@"Aspose.Total.NET.lic");

            var slidesLicense = new Aspose.Slides.License();
            slidesLicense.SetLicense(@"Aspose.Total.NET.lic");



            var emailLicense = new Aspose.Email.License();
            emailLicense.SetLicense(@"Aspose.Total.NET.lic");


            var cadLicense = new Aspose.CAD.License();
            cadLicense.SetLicense(@"Aspose.Total.NET.lic");


        }
    }
}
