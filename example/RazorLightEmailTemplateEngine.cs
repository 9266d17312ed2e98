using RazorLight;
using System.Dynamic;
using System.Security.Cryptography;
using System.Text;
using Talrenia.Common.Email;

namespace Talrenia.EmailNote.Example
{
    public class RazorLightEmailTemplateEngine : IEmailTemplateEngine
    {
        private readonly RazorLightEngine engine = new RazorLightEngineBuilder().UseNoProject().UseMemoryCachingProvider().Build();

        public async Task<string> RenderAsync(string template, object model, IDictionary<string, object> viewBag)
        {
            // RazorLight refuses an empty template, and a missing subject arrives as one.
            if (string.IsNullOrEmpty(template))
            {
                return "";
            }
            var bag = viewBag as ExpandoObject ?? new ExpandoObject();
            if (bag != viewBag)
            {
                foreach (var pair in viewBag)
                {
                    ((IDictionary<string, object>)bag).Add(pair);
                }
            }
            // Keyed by the template's hash, so each distinct template compiles once.
            var key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(template)));
            return await engine.CompileRenderStringAsync(key, template, model, bag);
        }
    }
}
