/*
 * Turns each element carrying data-show-if into Razor conditional markup: the attribute is removed
 * and the element is wrapped in an @if block holding its decoded condition, so later rendering
 * shows it only when true.
 */
using HtmlAgilityPack;
using Talrenia.Common.Email.Rendering;

namespace Talrenia.EmailNote.Helpers
{
    public class DataShowIf : ITemplatePreprocessor
    {
        public void Process(HtmlDocument document)
        {
            // ToList takes the matches up front, so the text nodes inserted below don't change the
            // sequence being walked.
            foreach (var node in document.DocumentNode.Descendants().Where(n => n.Attributes.Contains("data-show-if")).ToList())
            {
                // The condition is C# code, so entities such as &gt; are decoded back to operators.
                var condition = HtmlEntity.DeEntitize(node.Attributes["data-show-if"].Value);
                node.Attributes.Remove("data-show-if");
                // For example, "Model.Count &gt; 0" becomes "@if (Model.Count > 0) {", then the
                // element, then "}".
                node.ParentNode.InsertBefore(document.CreateTextNode("@if (" + condition + ") {"), node);
                node.ParentNode.InsertAfter(document.CreateTextNode("}"), node);
            }
        }
    }
}
