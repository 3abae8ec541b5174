/*
 * Fetches suggestions over HTTP from a fixed suggest endpoint and pulls the suggestion strings out
 * of the raw response text without deserializing it. GetSuggestions builds the URL, awaits
 * HttpHelper.HttpGet and passes the body to ParseDataNoThrow through Parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Music;

public sealed class GoogleAutoCompleteProvider : OnlineAutoCompleteProvider
{
    private const string FormatUrl = "https://suggestqueries.google.com/complete/search?client=youtube&oe=utf8&ds=yt&q={0}";

    public static ICollection<string> Parse(string str) => ParseDataNoThrow(str);

    protected override async Task<OperationResult<ICollection<string>>> GetSuggestions(string requestedQuery)
    {
        ICollection<string> results = Array.Empty<string>();
        // EscapeDataString makes the query URL-safe, e.g. "a b" becomes a%20b.
        OperationResult<string?> result = await HttpHelper.HttpGet(string.Format(CultureInfo.InvariantCulture, FormatUrl, Uri.EscapeDataString(requestedQuery)), "OnlineAutoCompleteProvider").ConfigureAwait(false);
        ResultCode code = ResultCode.Error;
        if (result.Code != ResultCode.Success)
        {
            code = result.Code;
        }
        else
        {
            string html = result.Result ?? string.Empty;
            results = GoogleAutoCompleteProvider.Parse(html);
            // A successful HTTP response whose body yields no suggestions still reports Error,
            // together with the empty collection.
            if (results.Count > 0)
            {
                code = ResultCode.Success;
            }
        }

        OperationResult<ICollection<string>> parseResult = new OperationResult<ICollection<string>>(code, results);
        return parseResult;
    }

    private static ICollection<string> ParseDataNoThrow(string rawValue)
    {
        int bracketCount = 0;
        int bracketOpenIndex = 0;
        // Stops on the second '[' from the start; if fewer than two exist, the index ends at
        // rawValue.Length, the increment below pushes it past the end, and the range check returns
        // an empty set.
        for (; bracketOpenIndex < rawValue.Length; bracketOpenIndex++)
        {
            if (rawValue[bracketOpenIndex] == '[')
            {
                if (bracketCount++ == 1)
                {
                    break;
                }
            }
        }

        ++bracketOpenIndex; // skip [

        bracketCount = 0;
        int bracketCloseIndex = rawValue.Length - 1;
        for (; bracketCloseIndex >= 0; bracketCloseIndex--)
        {
            if (rawValue[bracketCloseIndex] == ']')
            {
                if (bracketCount++ == 1)
                {
                    break;
                }
            }
        }

        // For x(["q",[["a b",0],["c",0]],{}]) the slice between the two found brackets is ["a
        // b",0],["c",0]. Splitting it on '[' gives "a b",0], and "c",0]. Unescaping the text
        // between each piece's first and last quote yields a b and c.
        OrdinalIgnoreCaseStringSet ret = new OrdinalIgnoreCaseStringSet();
        if (bracketOpenIndex < bracketCloseIndex)
        {
            string[] list = rawValue.Substring(bracketOpenIndex, bracketCloseIndex - bracketOpenIndex).Split(new char[] { '[' }, StringSplitOptions.RemoveEmptyEntries);
            int count = list.Length;
            for (int i = 0; i < count; i++)
            {
                string source = list[i];
                int valueStartIndex = source.IndexOf('"', StringComparison.OrdinalIgnoreCase) + 1;
                int valueEndIndex = source.LastIndexOf('"');
                if (valueStartIndex < valueEndIndex)
                {
                    ret.Add(Regex.Unescape(source.Substring(valueStartIndex, valueEndIndex - valueStartIndex)));
                }
            }
        }

        return ret;
    }
}
