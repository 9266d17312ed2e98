/*
 * A step that edits a parsed HTML template document in place.
 */
using HtmlAgilityPack;

namespace Talrenia.Common.Email.Rendering
{
    public interface ITemplatePreprocessor
    {
        void Process(HtmlDocument document);
    }
}
