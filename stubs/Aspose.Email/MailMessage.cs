// Stand-in for Aspose.Email, declared so that the project builds; the Word/HTML issue writes its
// MHTML with MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Aspose.Email
{
    public class MailMessage
    {
        public MailAddress From { get; set; }
        public MailAddressCollection To { get; set; } = new MailAddressCollection();
        public MailAddressCollection CC { get; set; } = new MailAddressCollection();
        public string Subject { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan TimeZoneOffset { get; set; }
        public string Body { get; set; }
        public string HtmlBody { get; set; }
        public bool IsBodyHtml { get; set; }
        public List<Attachment> Attachments { get; } = new List<Attachment>();

        public string GetHtmlBodyText(bool plain) { throw new NotImplementedException("Word-family, TXT, XML, HTML and email body to PDF"); }
        public void Save(Stream stream, MhtSaveOptions options) { throw new NotImplementedException("Word-family, TXT, XML, HTML and email body to PDF"); }
    }

    public class MailAddress
    {
        public MailAddress(string address) { Address = address; }
        public string Address { get; }
        public override string ToString() { return Address; }
    }

    public class MailAddressCollection : List<MailAddress>
    {
    }

    public class Attachment
    {
        public string Name { get; set; }
        public string ContentDisposition { get; set; }
    }

    [Flags]
    public enum MhtFormatOptions
    {
        None = 0,
        WriteHeader = 1,
        WriteCompleteEmailAddress = 2,
        WriteCompleteToEmailAddress = 4,
        WriteCompleteFromEmailAddress = 8,
        WriteCompleteCcEmailAddress = 16,
        WriteCompleteBccEmailAddress = 32
    }

    public class MhtSaveOptions
    {
        public MhtFormatOptions MhtFormatOptions { get; set; }
        public string CssStyles { get; set; } = "";
        public bool CheckBodyContentEncoding { get; set; }
    }

    public class LoadOptions
    {
        public Encoding PrefferedTextEncoding { get; set; }
    }

    public class MsgLoadOptions : LoadOptions
    {
    }
}
