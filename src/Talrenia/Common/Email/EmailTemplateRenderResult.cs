/*
 * Holds the rendered body and subject from one template render.
 */
namespace Talrenia.Common.Email
{
    public class EmailTemplateRenderResult
    {
        public string RenderedBody { get; set; }
        public string RenderedSubject { get; set; }
    }
}
