/*
 * Options carrying the ordered list of preprocessors that rewrite template HTML.
 */
using Talrenia.Common.Email.Rendering;

namespace Talrenia.Common.Email
{
    public class EmaiClientOptions
    {
        public List<ITemplatePreprocessor> TemplatePreprocessors { get; } = new List<ITemplatePreprocessor>();
    }
}
