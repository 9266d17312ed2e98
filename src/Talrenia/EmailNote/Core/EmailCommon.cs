/*
 * Provides shared helpers for email notes: address validation and splitting, SHA-1 hex hashing,
 * conversion of nested dictionaries into dynamic objects, per-user settings lookup with fallbacks,
 * and template rendering. RenderTemplate appends markers to the body, passes the parsed HTML
 * through the configured preprocessors in list order, and then hands the body and the subject to
 * the injected template engine. Options come from IOptionsSnapshot, so they are fixed for the
 * lifetime of one scope.
 */
using HtmlAgilityPack;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MimeKit;
using System.Security.Cryptography;
using System.Text;
using Talrenia.Common.EFCore;
using Talrenia.Common.Email;
using Talrenia.Common.Models;
using Talrenia.EmailNote.Data;
using Talrenia.EmailNote.Helpers;
using System.Dynamic;

namespace Talrenia.EmailNote.Core
{
    public class EmailCommon<TKey> : IEmailCommon<TKey> where TKey : struct, IEquatable<TKey>
    {
        protected readonly IEmailNoteDbContext<TKey> db;
        protected readonly EmaiClientOptions options;
        protected readonly IEmailTemplateEngine templateEngine;

        public EmailCommon(IEmailNoteDbContext<TKey> db, IOptionsSnapshot<EmaiClientOptions> options, IEmailTemplateEngine templateEngine)
        {
            this.db = db;
            // The snapshot value is read once here, so option changes take effect only for
            // instances created in a later scope.
            this.options = options.Value;
            this.templateEngine = templateEngine;
        }

        /// <summary>
        /// Lets derived classes resolve all three dependencies from a provider; GetRequiredService
        /// throws if any of them is not registered.
        /// </summary>
        protected EmailCommon(IServiceProvider serviceProvider) : this(
            db: serviceProvider.GetRequiredService<IEmailNoteDbContext<TKey>>(),
            options: serviceProvider.GetRequiredService<IOptionsSnapshot<EmaiClientOptions>>(),
            templateEngine: serviceProvider.GetRequiredService<IEmailTemplateEngine>()
        )
        { }

        public virtual bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        public virtual string HashString(string s)
        {
            // SHA-1 gives 20 bytes, so the result is always 40 lowercase hex characters; "x2" pads
            // each byte, for example 10 becomes "0a".
            using var hashAlgorithm = SHA1.Create();
            byte[] hashBytes = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(s));

            var sb = new StringBuilder(hashBytes.Length * 2);
            foreach (byte b in hashBytes)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        public virtual void SplitEmailAddresses(string addresses, InternetAddressList collection)
        {
            if (!string.IsNullOrWhiteSpace(addresses))
            {
                foreach (string address in addresses.Split([',', ';', '\r', '\n']).Select(a => a.Trim()).Where(a => !string.IsNullOrWhiteSpace(a)).ToList())
                {
                    collection.Add(new MailboxAddress(address, address));
                }
            }
        }

        public virtual List<string> SplitEmailAddresses(string addresses)
        {
            if (string.IsNullOrWhiteSpace(addresses))
            {
                return new List<string>();
            }

            // Uses the same separators and trimming as the overload above, but returns the strings
            // instead of adding mailboxes.
            return addresses.Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => a.Trim())
                .Where(a => !string.IsNullOrWhiteSpace(a))
                .ToList();
        }

        public virtual ExpandoObject DictionaryToViewBag(IDictionary<string, object> ViewBag)
        {
            var viewBag = new ExpandoObject();
            IDictionary<string, object> eo = viewBag;
            if (ViewBag != null)
            {
                foreach (var kvp in ViewBag)
                {
                    var value = kvp.Value;
                    // Nested dictionaries are converted recursively; strings are excluded from the
                    // sequence branch because a string is itself an IEnumerable of characters.
                    if (value is IDictionary<string, object> innerDict)
                    {
                        value = DictionaryToViewBag(innerDict);
                    }
                    else if (value is System.Collections.IEnumerable enumerable && value is not string)
                    {
                        var list = new List<ExpandoObject>();
                        foreach (var item in enumerable)
                        {
                            // A sequence is converted only when all its items are dictionaries;
                            // at the first other item it is kept as given.
                            if (item is not IDictionary<string, object> innerDictItem)
                            {
                                list.Clear();
                                break;
                            }
                            list.Add(DictionaryToViewBag(innerDictItem));
                        }
                        // An empty list means an item was not a dictionary (or the sequence was
                        // empty), so the original value is kept as is.
                        if (list.Count > 0)
                        {
                            value = list;
                        }
                    }
                    eo.Add(kvp.Key, value);
                }
            }
            return viewBag;
        }

        public virtual async Task<IConfigurationSettings<TKey>> GetConfigurationSettings(string userName)
        {
            // A null userName never matches here because of the null check; it falls back to the
            // row marked DefaultUser, and then to a new default settings object.
            IConfigurationSettings<TKey> settings = await db.EmailNoteUserSettings.FirstOrDefaultAsync(a => a.UserName == userName && a.UserName != null);
            settings ??= await db.EmailNoteUserSettings.FirstOrDefaultAsync(a => a.DefaultUser);
            settings ??= new ConfigurationSettings<TKey>();
            return settings;
        }

        public virtual async Task<EmailTemplateRenderResult> RenderTemplate(string body, string subject, TKey RecordID, string MainTableName, IDictionary<string, object> ViewBag = null)
        {
            var result = new EmailTemplateRenderResult();

            subject = subject ?? "";
            body = body ?? "";
            ViewBag = ViewBag ?? new Dictionary<string, object>();

            // Appends an HTML comment that carries the record id, so RecordID 42 adds "<!-- T42
            // -->".
            body += "\r\n<!-- T" + RecordID + " -->";

            if (ViewBag.ContainsKey("LinkUID"))
            {
                // The key only has to be present, whatever its value; the @ViewBag.LinkUID
                // expression is left for the template engine to fill in.
                body += "\r\n<br/><br/>----------------Do not delete below this line--------------------<br/>@ViewBag.LinkUID";
            }

            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(body);

            // Every preprocessor changes the same parsed document, so each one sees the output of
            // the ones before it.
            foreach (var processor in options.TemplatePreprocessors)
            {
                processor.Process(htmlDoc);
            }

            // The body is serialized after preprocessing, so the engine renders the modified HTML,
            // including the appended markers.
            body = htmlDoc.DocumentNode.OuterHtml;
            result.RenderedBody = await templateEngine.RenderAsync(body, null, ViewBag);
            result.RenderedSubject = await templateEngine.RenderAsync(subject, null, ViewBag);
            // HTML entities in the rendered subject are decoded, so "&amp;" becomes "&", because a
            // mail subject is plain text.
            result.RenderedSubject = System.Net.WebUtility.HtmlDecode(result.RenderedSubject);
            return result;
        }
    }
}
