// Stand-in for Aspose.Email: a message whose fields its caller sets, saved as MHTML (an HTML page
// in a multipart/related MIME message written by MimeKit; the header block only with
// MhtFormatOptions.WriteHeader, Sent shown as Date plus TimeZoneOffset). Addresses are kept as
// given, so the WriteComplete*EmailAddress flags change nothing; CheckBodyContentEncoding is kept
// only; GetHtmlBodyText's plain text is the HTML body's text as MimeKit's tokenizer reads it.
using MimeKit;
using MimeKit.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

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

        public string GetHtmlBodyText(bool plain)
        {
            if (!plain || string.IsNullOrEmpty(HtmlBody))
                return HtmlBody ?? "";
            var text = new StringBuilder();
            var tokenizer = new HtmlTokenizer(new StringReader(HtmlBody));
            while (tokenizer.ReadNextToken(out HtmlToken token))
            {
                if (token.Kind == HtmlTokenKind.Data)
                    text.Append(((HtmlDataToken)token).Data);
            }
            return text.ToString();
        }

        public void Save(Stream stream, MhtSaveOptions options)
        {
            var page = new StringBuilder("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"><style>" + options.CssStyles + "</style></head><body>");
            if (options.MhtFormatOptions.HasFlag(MhtFormatOptions.WriteHeader))
            {
                DateTime sent = (Date.Kind == DateTimeKind.Local ? Date.ToUniversalTime() : Date) + TimeZoneOffset;
                page.Append("<table>");
                HeaderRow(page, "From", From?.ToString());
                HeaderRow(page, "Sent", sent.ToString("dd/MM/yyyy HH:mm:ss"));
                HeaderRow(page, "To", string.Join("; ", To));
                HeaderRow(page, "CC", string.Join("; ", CC));
                HeaderRow(page, "Subject", Subject);
                HeaderRow(page, "Attachments", string.Join("; ", Attachments.Where(a => a.ContentDisposition != null).Select(a => a.Name)));
                page.Append("</table><hr>");
            }
            if (IsBodyHtml)
            {
                Match body = Regex.Match(HtmlBody ?? "", "<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                page.Append(body.Success ? body.Groups[1].Value : HtmlBody);
            }
            else
            {
                page.Append(WebUtility.HtmlEncode(Body ?? "").Replace("\r\n", "\n").Replace("\n", "<br>"));
            }
            page.Append("</body></html>");
            var mime = new MimeMessage { Subject = Subject ?? "", Body = new MultipartRelated { new TextPart(TextFormat.Html) { Text = page.ToString() } } };
            mime.WriteTo(stream);
        }

        private static void HeaderRow(StringBuilder page, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                page.Append("<tr><td><b>" + name + ":</b></td><td>" + WebUtility.HtmlEncode(value) + "</td></tr>");
        }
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
}
