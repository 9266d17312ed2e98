/*
 * Pluggable engine that turns a template, model and ViewBag into text.
 */
namespace Talrenia.Common.Email
{
    public interface IEmailTemplateEngine
    {
        Task<string> RenderAsync(string template, object model, IDictionary<string, object> viewBag);
    }
}
