/*
 * Registers the email-note core services in a dependency injection container. It first checks that
 * a template engine is already registered. It then adds a scoped IEmailCommon<TKey> implementation
 * and configures the client options so that two default template preprocessors are present.
 * ConfigureEmailNoteCore lets callers adjust those same options.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using Talrenia.EmailNote.Data;
using Talrenia.EmailNote.Helpers;
using Talrenia.Common.Email;
using Talrenia.Common.Email.Rendering;
using Microsoft.Extensions.Options;
using System.Linq;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class EmailCoreExtensions
    {
        public static IServiceCollection AddEmailNoteCore<TKey>(this IServiceCollection services)
             where TKey : struct, IEquatable<TKey>
        {
            // The check looks only at descriptors already added, so a template engine registered
            // after this call still causes the exception; registration order matters.
            if (services.FirstOrDefault(d => d.ServiceType == typeof(IEmailTemplateEngine)) == null)
            {
                throw new InvalidOperationException("IEmailTemplateEngine must be registered before calling AddEmailNoteCore. Please register a template engine (e.g., AddRazorLightEmailTemplates or AddHandlebarsEmailTemplates) first.");
            }

            // TryAddScoped leaves any IEmailCommon<TKey> registered earlier in place.
            services.TryAddScoped<IEmailCommon<TKey>, Talrenia.EmailNote.Core.EmailCommon<TKey>>();

            services.Configure<EmaiClientOptions>(options =>
            {
                // Add default preprocessors if not already present
                if (!options.TemplatePreprocessors.Any(p => p.GetType() == typeof(DataShowIf)))
                {
                    options.TemplatePreprocessors.Add(new DataShowIf());
                }
                if (!options.TemplatePreprocessors.Any(p => p.GetType() == typeof(DataSubtable)))
                {
                    options.TemplatePreprocessors.Add(new DataSubtable());
                }
            });

            return services;
        }

        public static IServiceCollection ConfigureEmailNoteCore(this IServiceCollection services, Action<EmaiClientOptions> configureOptions)
        {
            // Configure actions run in the order they were registered, so one registered after
            // AddEmailNoteCore sees the default preprocessors and can reorder or remove them.
            services.Configure(configureOptions);
            return services;
        }
    }
}
