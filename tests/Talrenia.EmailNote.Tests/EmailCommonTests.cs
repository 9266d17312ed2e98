/*
 * Exercises IEmailCommon<int> through the example's registrations, with each test on a fresh
 * in-memory SQLite database. The tests cover address checks and splitting, hashing, ViewBag
 * conversion, the settings fallback order and the rendered output, including markers, footer and
 * preprocessors.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using Talrenia.Common.EFCore;
using Talrenia.Common.Email;
using Talrenia.EmailNote.Example;
using Xunit;

namespace Talrenia.EmailNote.Tests
{
    public class EmailCommonTests : IDisposable
    {
        private readonly SqliteConnection connection = new SqliteConnection("DataSource=:memory:");
        private readonly IServiceScope scope;
        private readonly ExampleDbContext db;
        private readonly IEmailCommon<int> email;

        public EmailCommonTests()
        {
            // Opened before anything uses it, because EF Core would otherwise open and close the
            // connection per operation and lose the in-memory database each time.
            connection.Open();
            scope = new ServiceCollection().AddExampleServices(connection).BuildServiceProvider().CreateScope();
            db = scope.ServiceProvider.GetRequiredService<ExampleDbContext>();
            db.Database.EnsureCreated();
            email = scope.ServiceProvider.GetRequiredService<IEmailCommon<int>>();
        }

        public void Dispose()
        {
            scope.Dispose();
            connection.Dispose();
        }

        [Fact]
        public void IsValidEmail_AcceptsOnlyABareAddress()
        {
            Assert.True(email.IsValidEmail("ana@example.com"));
            Assert.False(email.IsValidEmail("not an address"));
            // A display-name form is rejected even though it contains a valid address.
            Assert.False(email.IsValidEmail("Ana <ana@example.com>"));
            Assert.False(email.IsValidEmail(""));
        }

        [Fact]
        public void HashString_IsLowercaseHexSha1()
        {
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", email.HashString("abc"));
        }

        [Fact]
        public void SplitEmailAddresses_SplitsOnSeparatorsAndDropsBlanks()
        {
            // Commas, semicolons and line breaks all separate entries, and the lone space between
            // the semicolons gives a blank entry that must be dropped.
            const string addresses = "a@x.com, b@x.com;\r\n ;c@x.com";
            Assert.Equal(["a@x.com", "b@x.com", "c@x.com"], email.SplitEmailAddresses(addresses));
            var list = new InternetAddressList();
            email.SplitEmailAddresses(addresses, list);
            email.SplitEmailAddresses(" ", list);
            Assert.Equal(["a@x.com", "b@x.com", "c@x.com"], list.Mailboxes.Select(m => m.Address));
            Assert.Empty(email.SplitEmailAddresses(" "));
        }

        [Fact]
        public void DictionaryToViewBag_ConvertsDictionariesAndKeepsMixedLists()
        {
            var mixed = new List<object> { new Dictionary<string, object>(), "x" };
            dynamic bag = email.DictionaryToViewBag(new Dictionary<string, object>
            {
                ["Order"] = new Dictionary<string, object> { ["Id"] = 7 },
                ["Items"] = new[] { new Dictionary<string, object> { ["Sku"] = "A-1" } },
                ["Mixed"] = mixed,
            });
            Assert.Equal(7, bag.Order.Id);
            // Elements of the all-dictionary array gain member access, so Items[0].Sku reads
            // "A-1".
            Assert.Equal("A-1", bag.Items[0].Sku);
            // A list mixing a dictionary with a string comes back as the same object, unconverted.
            Assert.Same(mixed, bag.Mixed);
        }

        [Fact]
        public async Task GetConfigurationSettings_FallsBackToDefaultUserThenEmpty()
        {
            // With no rows the lookup returns an empty settings object rather than null, so
            // UserName reads null.
            Assert.Null((await email.GetConfigurationSettings("nobody")).UserName);
            db.EmailNoteUserSettings.AddRange(
                new ConfigurationSettings<int> { UserName = "ana" },
                new ConfigurationSettings<int>(),
                new ConfigurationSettings<int> { UserName = "boss", DefaultUser = true });
            await db.SaveChangesAsync();
            Assert.Equal("ana", (await email.GetConfigurationSettings("ana")).UserName);
            Assert.Equal("boss", (await email.GetConfigurationSettings("nobody")).UserName);
            // A null name returns the default row, not the unnamed row whose UserName is also
            // null.
            Assert.Equal("boss", (await email.GetConfigurationSettings(null)).UserName);
        }

        [Fact]
        public async Task RenderTemplate_AddsMarkerAndFooterAndDecodesSubject()
        {
            var result = await email.RenderTemplate("<p>Hi @ViewBag.Name</p>", "@ViewBag.Name &amp; Co", 42, "Orders",
                new Dictionary<string, object> { ["Name"] = "Ana", ["LinkUID"] = "L-1" });
            // The &amp; in the subject template comes out as a literal &.
            Assert.Equal("Ana & Co", result.RenderedSubject);
            // After the rendered HTML come a line break and an HTML comment of "T" plus the record
            // ID, here <!-- T42 -->.
            Assert.StartsWith("<p>Hi Ana</p>\r\n<!-- T42 -->", result.RenderedBody);
            // The footer ends with a dashed line, a <br> and the LinkUID value.
            Assert.EndsWith("line--------------------<br>L-1", result.RenderedBody);
            // A null subject with no ViewBag yields an empty string, not null.
            Assert.Equal("", (await email.RenderTemplate("<p>Hi</p>", null, 1, "Orders")).RenderedSubject);
        }

        [Fact]
        public async Task RenderTemplate_ShowsIfAndRepeatsSubtableRows()
        {
            async Task<string> Render(int total, params string[] skus) => (await email.RenderTemplate(
                "<p data-show-if=\"ViewBag.Total &gt; 5\">big</p><table><tr data-subtable=\"Items\"><td>@item.Sku</td></tr></table>", "", 1, "Orders",
                email.DictionaryToViewBag(new Dictionary<string, object>
                {
                    ["Total"] = total,
                    ["Items"] = skus.Select(sku => new Dictionary<string, object> { ["Sku"] = sku }).ToList(),
                }))).RenderedBody;
            // Total 9 passes the > 5 test, so the paragraph stays without its attribute and the
            // row repeats once per SKU.
            Assert.StartsWith("<p>big</p><table><tr><td>A-1</td></tr><tr><td>B-2</td></tr></table>", await Render(9, "A-1", "B-2"));
            // Total 1 removes the paragraph, and an empty list leaves the table with no rows.
            Assert.StartsWith("<table></table>", await Render(1));
        }
    }
}
