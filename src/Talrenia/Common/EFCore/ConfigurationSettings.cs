/*
 * Entity row of per-user email settings keyed by TKey, where DefaultUser marks the fallback row.
 */
using Talrenia.Common.Models;

namespace Talrenia.Common.EFCore
{
    public class ConfigurationSettings<TKey> : IConfigurationSettings<TKey>
    {
        public TKey Id { get; set; }
        public string UserName { get; set; }
        public bool DefaultUser { get; set; }
    }
}
