// Stand-in for the document repository server: the Lucene subset the library sends.
// PATH:"/a:b/c:d" (exact), "/*" children, "//" any depth (also leading), ".../member" (nodes filed under a category);
// TEXT:"x" (text content), ALL:"x" (any property), @cm\:name:"x" (one property);
// "*" wildcards, AND, OR and parentheses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Alfresco;
using Alfresco.WebServices;

namespace RepositoryServer
{
    public partial class Server
    {
        static readonly Regex Token = new Regex(@"\G\s*(?:(?<op>\(|\)|AND\b|OR\b)|(?<field>@?[\w\-]+(?:\\:[\w\-]+)?):""(?<text>[^""]*)"")\s*");

        public List<RepoNode> RunQuery(Store store, Query query)
        {
            if (query.language != Constants.QUERY_LANG_LUCENE) throw new NotSupportedException("Query language not supported: " + query.language);
            List<Match> tokens = new List<Match>();
            for (Match m = Token.Match(query.statement); m.Success && m.Length > 0; m = m.NextMatch()) tokens.Add(m);
            if (tokens.Sum(t => t.Length) != query.statement.Length) throw new FormatException("Cannot parse query: " + query.statement);
            int position = 0;
            Func<RepoNode, bool> predicate = Or(tokens, ref position);
            if (position != tokens.Count) throw new FormatException("Cannot parse query: " + query.statement);
            string address = store == null || store.address == null ? "SpacesStore" : store.address;
            return nodes.Values.Where(n => n.Store == address && predicate(n)).ToList();
        }

        static bool Is(List<Match> tokens, int position, string op)
        {
            return position < tokens.Count && tokens[position].Groups["op"].Value == op;
        }

        /// <summary>
        /// AND binds tighter than OR here; the Lucene query parser has no such precedence and turns
        /// the operators into required and optional clauses.
        /// </summary>
        Func<RepoNode, bool> Or(List<Match> tokens, ref int position)
        {
            Func<RepoNode, bool> left = And(tokens, ref position);
            while (Is(tokens, position, "OR"))
            {
                position++;
                Func<RepoNode, bool> a = left, b = And(tokens, ref position);
                left = n => a(n) || b(n);
            }
            return left;
        }

        Func<RepoNode, bool> And(List<Match> tokens, ref int position)
        {
            Func<RepoNode, bool> left = Term(tokens, ref position);
            while (Is(tokens, position, "AND"))
            {
                position++;
                Func<RepoNode, bool> a = left, b = Term(tokens, ref position);
                left = n => a(n) && b(n);
            }
            return left;
        }

        Func<RepoNode, bool> Term(List<Match> tokens, ref int position)
        {
            if (Is(tokens, position, "("))
            {
                position++;
                Func<RepoNode, bool> inner = Or(tokens, ref position);
                if (!Is(tokens, position++, ")")) throw new FormatException("Missing ) in query");
                return inner;
            }
            // Only field:"text" terms are parsed; a bare word, NOT, + or - fails here, though
            // Lucene accepts them.
            if (position >= tokens.Count || !tokens[position].Groups["field"].Success) throw new FormatException("Query term expected");
            string field = tokens[position].Groups["field"].Value, text = tokens[position].Groups["text"].Value;
            position++;
            if (field == "PATH") return PathMatcher(text);
            if (field == "TEXT") return n => n.Content != null && TextMatch(Encoding.UTF8.GetString(n.Content), text);
            if (field == "ALL") return n => n.Properties.Any(p => (p.values ?? new[] { p.value }).Any(v => v != null && TextMatch(v, text)));
            if (!field.StartsWith("@")) throw new NotSupportedException("Query field not supported: " + field);
            string name = Q(field.Substring(1).Replace("\\:", ":"));
            return n => n.Prop(name) != null && (n.Prop(name).values ?? new[] { n.Prop(name).value }).Any(v => v != null && TextMatch(v, text));
        }

        /// <summary>With wildcards the whole value matches the pattern; without, the value holds the words of the phrase.</summary>
        static bool TextMatch(string value, string pattern)
        {
            // A pattern with * must match the whole value, not single words as in a tokenized
            // Lucene field.
            if (pattern.Contains("*"))
                return Regex.IsMatch(value, "^" + Regex.Escape(pattern).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string[] words = Words(value), phrase = Words(pattern);
            for (int i = 0; phrase.Length > 0 && i + phrase.Length <= words.Length; i++)
                if (phrase.SequenceEqual(words.Skip(i).Take(phrase.Length))) return true;
            return false;
        }

        static string[] Words(string text)
        {
            return Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(w => w != "").ToArray();
        }

        /// <summary>Tests a node's path against a PATH pattern (steps with "/" or "//" before them).</summary>
        public Func<RepoNode, bool> PathMatcher(string path)
        {
            List<KeyValuePair<bool, string>> steps = new List<KeyValuePair<bool, string>>();
            bool anyDepth = false;
            foreach (string part in path.Split('/').Skip(1))
            {
                if (part == "") { anyDepth = true; continue; }
                steps.Add(new KeyValuePair<bool, string>(anyDepth, part));
                anyDepth = false;
            }
            if (steps.Count > 0 && steps[steps.Count - 1].Value == "member")
            {
                steps.RemoveAt(steps.Count - 1);
                return n =>
                {
                    NamedValue categories = n.Prop(Q("cm:categories"));
                    return categories != null && categories.values != null && categories.values
                        .Select(Find)
                        .Any(c => c != null && MatchSteps(Segments(c), 0, steps, 0));
                };
            }
            return n => MatchSteps(Segments(n), 0, steps, 0);
        }

        static bool MatchSteps(List<string> segments, int s, List<KeyValuePair<bool, string>> steps, int t)
        {
            if (t == steps.Count) return s == segments.Count;
            for (int i = s; i < segments.Count; i++)
            {
                if (StepMatches(segments[i], steps[t].Value) && MatchSteps(segments, i + 1, steps, t + 1)) return true;
                if (!steps[t].Key) break;
            }
            return false;
        }

        static bool StepMatches(string segment, string step)
        {
            if (step == "*") return true;
            int i = step.IndexOf(':');
            return i > 0 && segment == step.Substring(0, i + 1) + XmlConvert.DecodeName(step.Substring(i + 1));
        }
    }
}
