/*
 * Rewrites an element with data-subtable="Items" as @foreach (var item in ViewBag.Items) { element
 * }, so Razor repeats it once per list item.
 */
using HtmlAgilityPack;
using Talrenia.Common.Email.Rendering;

namespace Talrenia.EmailNote.Helpers
{
    public class DataSubtable : ITemplatePreprocessor
    {
        public void Process(HtmlDocument document)
        {
            // ToList takes a snapshot of the matches first, because the loop inserts sibling nodes
            // into the tree it walks.
            foreach (var node in document.DocumentNode.Descendants().Where(n => n.Attributes.Contains("data-subtable")).ToList())
            {
                var list = node.Attributes["data-subtable"].Value;
                node.Attributes.Remove("data-subtable");
                node.ParentNode.InsertBefore(document.CreateTextNode("@foreach (var item in ViewBag." + list + ") {"), node);
                node.ParentNode.InsertAfter(document.CreateTextNode("}"), node);
            }
        }
    }
}
