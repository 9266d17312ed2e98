/*
 * Checks how AddEmailNoteCore fills a service collection. It demands earlier registrations and
 * leaves an existing IEmailCommon<int> in place. It also adds the default template preprocessors
 * once however often it runs, ahead of any the caller adds.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Talrenia.Common.Email;
using Talrenia.EmailNote.Core;
using Talrenia.EmailNote.Example;
using Talrenia.EmailNote.Helpers;
using Xunit;

namespace Talrenia.EmailNote.Tests
{
    public class RegistrationTests
    {
        private readonly SqliteConnection connection = new SqliteConnection("DataSource=:memory:");

        [Fact]
        public void AddEmailNoteCore_NeedsAnEngine_ThenResolvesEmailCommon()
        {
            Assert.Throws<InvalidOperationException>(() => new ServiceCollection().AddEmailNoteCore<int>());
            using var scope = new ServiceCollection().AddExampleServices(connection).BuildServiceProvider().CreateScope();
            Assert.IsType<EmailCommon<int>>(scope.ServiceProvider.GetRequiredService<IEmailCommon<int>>());
        }

        [Fact]
        public void AddEmailNoteCore_KeepsAnEarlierEmailCommon()
        {
            IServiceCollection services = new ServiceCollection();
            // The factory returns null, so the test only compares descriptors and never resolves
            // the service.
            var earlier = ServiceDescriptor.Scoped<IEmailCommon<int>>(provider => null);
            services.Add(earlier);
            // Single also proves that no second IEmailCommon<int> descriptor was added.
            Assert.Same(earlier, services.AddExampleServices(connection).Single(d => d.ServiceType == typeof(IEmailCommon<int>)));
        }

        [Fact]
        public void Preprocessors_DefaultsOnceEvenWhenAddedTwice_ThenTheCallersOwn()
        {
            var own = new DataShowIf();
            // AddEmailNoteCore runs twice here, once inside AddExampleServices and once directly.
            var preprocessors = new ServiceCollection().AddExampleServices(connection).AddEmailNoteCore<int>()
                .ConfigureEmailNoteCore(options => options.TemplatePreprocessors.Add(own))
                .BuildServiceProvider().GetRequiredService<IOptions<EmaiClientOptions>>().Value.TemplatePreprocessors;
            // The defaults DataShowIf and DataSubtable appear once despite the double call,
            // followed by the caller's own instance.
            Assert.Equal([typeof(DataShowIf), typeof(DataSubtable), typeof(DataShowIf)], preprocessors.Select(p => p.GetType()));
            Assert.Same(own, preprocessors[2]);
        }
    }
}
