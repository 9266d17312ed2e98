/*
 * EF Core context for the example that exposes the per-user email settings table the library reads
 * through IEmailNoteDbContext<int>.
 */
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.EFCore;
using Talrenia.EmailNote.Data;

namespace Talrenia.EmailNote.Example
{
    public class ExampleDbContext : DbContext, IEmailNoteDbContext<int>
    {
        public ExampleDbContext(DbContextOptions<ExampleDbContext> options) : base(options)
        {
        }

        public DbSet<ConfigurationSettings<int>> EmailNoteUserSettings { get; set; }
    }
}
