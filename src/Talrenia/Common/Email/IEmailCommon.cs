/*
 * Contract for the library's email helpers: validating and splitting addresses, hashing strings,
 * turning dictionaries into a dynamic ViewBag, looking up per-user settings by name, and rendering
 * a body and subject for one record of a named table.
 */
using MimeKit;
using System.Dynamic;
using Talrenia.Common.Models;

namespace Talrenia.Common.Email
{
    public interface IEmailCommon<TKey> where TKey : struct, IEquatable<TKey>
    {
        bool IsValidEmail(string email);
        string HashString(string s);
        void SplitEmailAddresses(string addresses, InternetAddressList collection);
        List<string> SplitEmailAddresses(string addresses);
        ExpandoObject DictionaryToViewBag(IDictionary<string, object> ViewBag);
        Task<IConfigurationSettings<TKey>> GetConfigurationSettings(string userName);
        Task<EmailTemplateRenderResult> RenderTemplate(string body, string subject, TKey RecordID, string MainTableName, IDictionary<string, object> ViewBag = null);
    }
}
