/*
 * Shape of per-user settings: key, user name and default-user flag.
 */
namespace Talrenia.Common.Models
{
    public interface IConfigurationSettings<TKey>
    {
        TKey Id { get; set; }
        string UserName { get; set; }
        bool DefaultUser { get; set; }
    }
}
