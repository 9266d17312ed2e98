/*
 * Wires the email-note library into a service container over an in-memory SQLite database and runs
 * it once end to end. AddExampleServices registers the caller's pieces before the library. Main
 * creates the schema, seeds one settings row, reads it back and renders a sample order email, then
 * prints the user name, subject and body.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Talrenia.Common.EFCore;
using Talrenia.Common.Email;
using Talrenia.EmailNote.Data;

namespace Talrenia.EmailNote.Example
{
    public static class Program
    {
        // What a caller registers: its engine and DbContext first, then the library.
        public static IServiceCollection AddExampleServices(this IServiceCollection services, SqliteConnection connection)
        {
            // One instance keeps one RazorLight engine, and with it one compiled-template cache,
            // for the container's life.
            services.AddSingleton<IEmailTemplateEngine, RazorLightEmailTemplateEngine>();
            // Every context shares the caller's open connection, since a new connection would see
            // its own empty in-memory database.
            services.AddDbContext<ExampleDbContext>(options => options.UseSqlite(connection));
            // Within a scope the library's interface resolves to the same ExampleDbContext
            // instance the caller gets, so both see the same tracked entities.
            services.AddScoped<IEmailNoteDbContext<int>>(provider => provider.GetRequiredService<ExampleDbContext>());
            // Comes last: on a collection lacking these registrations it throws
            // InvalidOperationException.
            return services.AddEmailNoteCore<int>();
        }

        public static async Task Main()
        {
            // An in-memory SQLite database lives as long as its connection stays open.
            using var connection = new SqliteConnection("DataSource=:memory:");
            connection.Open();
            using var scope = new ServiceCollection().AddExampleServices(connection).BuildServiceProvider().CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<ExampleDbContext>();
            db.Database.EnsureCreated();
            db.EmailNoteUserSettings.Add(new ConfigurationSettings<int> { UserName = "ana@example.com" });
            await db.SaveChangesAsync();

            var email = scope.ServiceProvider.GetRequiredService<IEmailCommon<int>>();
            var settings = await email.GetConfigurationSettings("ana@example.com");
            var viewBag = email.DictionaryToViewBag(new Dictionary<string, object>
            {
                ["Name"] = "Ana",
                ["Total"] = 12,
                ["LinkUID"] = "L-42",
                ["Items"] = new[]
                {
                    new Dictionary<string, object> { ["Sku"] = "A-1" },
                    new Dictionary<string, object> { ["Sku"] = "B-2" },
                },
            });
            // With Total 12 the first data-show-if paragraph stays and the second goes, the Items
            // row repeats for A-1 and B-2, and the subject comes out as "Order for Ana & Co".
            var result = await email.RenderTemplate(
                "<p>Hello @ViewBag.Name</p><p data-show-if=\"ViewBag.Total &gt; 5\">Free shipping</p><p data-show-if=\"ViewBag.Total &gt; 50\">Gift</p>"
                + "<table><tr data-subtable=\"Items\"><td>@item.Sku</td></tr></table>",
                "Order for @ViewBag.Name &amp; Co", 42, "Orders", viewBag);
            Console.WriteLine(settings.UserName);
            Console.WriteLine(result.RenderedSubject);
            Console.WriteLine(result.RenderedBody);
        }
    }
}
