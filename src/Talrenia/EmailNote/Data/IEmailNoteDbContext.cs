/*
 * What the library needs from a caller's DbContext: the per-user settings set.
 */
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.EFCore;

namespace Talrenia.EmailNote.Data
{
    public interface IEmailNoteDbContext<TKey>
    {
        DbSet<ConfigurationSettings<TKey>> EmailNoteUserSettings { get; }
    }
}
