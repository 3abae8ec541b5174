/*
 * Downloads a page as text through HttpHelper and parses it with HtmlAgilityPack. It also offers a
 * depth-first search of the parsed tree for elements with a given name and attribute value.
 */
using HtmlAgilityPack;

namespace Music
{
    public static class HtmlHelper
    {
        public static async Task<OperationResult<HtmlDocument>> DownloadHtmlDocument(string url)
        {
            var result = await HttpHelper.HttpGet(url, nameof(HtmlHelper)).ConfigureAwait(false);
            // A failed download passes its code on with no document, so callers test Code before
            // they use Result.
            if (result.Code != ResultCode.Success)
            {
                return new OperationResult<HtmlDocument>(result.Code);
            }

            var document = new HtmlDocument();
            document.LoadHtml(result.Result);
            return new OperationResult<HtmlDocument>(ResultCode.Success, document);
        }

        /// <summary>
        /// Walks the tree depth first and calls onFound for each element named nodeName whose attribute
        /// has the given value; without traverseAll it stops at the first. Returns whether one was found.
        /// </summary>
        public static bool TraverseToFindNodeNameWithAttributes(HtmlNode node, string nodeName, string attributeName, string attributeValue, Action<HtmlNode> onFound, bool traverseAll = false)
        {
            var found = false;
            // A missing attribute reads as null through the default argument, so the node is
            // compared as if it had no value.
            if (node.Name.EqualsIgnoreCase(nodeName) && node.GetAttributeValue(attributeName, null).EqualsIgnoreCase(attributeValue))
            {
                onFound(node);
                found = true;
                if (!traverseAll)
                {
                    return true;
                }
            }

            // Children are visited in document order, so without traverseAll the first match in
            // pre-order wins and ends the walk at every level.
            foreach (var child in node.ChildNodes)
            {
                if (TraverseToFindNodeNameWithAttributes(child, nodeName, attributeName, attributeValue, onFound, traverseAll))
                {
                    found = true;
                    if (!traverseAll)
                    {
                        return true;
                    }
                }
            }

            // With traverseAll, this is true if the node or any node under it matched.
            return found;
        }
    }
}
