/*
 * Parses a free-text search string into a tree of And, Or and keyword nodes, then uses that tree
 * to test a string, build an SQL LIKE condition, or build a regular expression. ContructSearchTree
 * trims the text and hands it to SplitQueryString, which cuts it into top-level tokens: words,
 * quoted phrases, and whole parenthesised or bracketed groups. BuildSearchList then turns each
 * token into a node, re-splitting group contents recursively, so that parentheses become And nodes
 * and brackets become Or nodes. Children hang off FirstChild as a singly linked list through
 * NextSybling. Malformed input throws a plain Exception, while null or blank input yields a null
 * tree that the public helpers map to false or an empty string.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Text;


namespace LJ_Sec
{
    /// <summary>
    /// This structure holds the search criteria
    /// </summary>
    public class SearchTreeNode
    {
        /// <summary>
        /// NodeType decides which fields matter: And and Or nodes use only the FirstChild list, and
        /// Keyword nodes use only Keyword and never get children.
        /// </summary>
        private SearchTreeNodeType NodeType;     // Type of the node
        private SearchTreeNode FirstChild;       // Pointer to the first child of the node
        /// <summary>
        /// Children are appended in the order the query was typed, so matching, SQL and regex
        /// output all follow that order.
        /// </summary>
        private SearchTreeNode NextSybling;      // Pointer to the next sybling of the node
        private string Keyword;                  // Keyword (valid for KeywordNode only)

        /// <summary>
        /// Checks the search criteria against the text
        /// </summary>
        public bool MatchesString(string query, SearchTreeNode root)
        {
            // A null root comes from null or blank search text and is treated as matching nothing.
            if (root == null)
            {
                return false;
            }
            return root.MatchString(ref query);
        }

        /// <summary>
        /// Creates an SQL Query text from the search criteria
        /// </summary>
        public static string BuildSQLQuery(string FieldName, SearchTreeNode root)
        {
            // No criteria gives an empty condition string rather than an SQL fragment.
            if (root == null)
            {
                return "";
            }
            return root.CreateSQLQuery(FieldName);
        }

        /// <summary>
        /// Creates a Regular Expression from the search criteria
        /// </summary>
        public static string BuildRegEx(SearchTreeNode root)
        {
            if (root == null)
            {
                return "";
            }
            return root.CreateRegEx();
        }


        /// <summary>
        /// Converts the search text to search criteria
        /// </summary>
        /// <remarks>
        /// Following syntax is supported:
        ///     (a) "Quoted text separates words" 
        ///     (b) text-without-spaces-would-be-treated-as-one-word 
        ///     (c) [Bracketed words] of which any one may match
        ///     (d) Paranthesis (e.g. (sentence with) paranthesis) of which all must match
        /// </remarks>
        public static SearchTreeNode ContructSearchTree(string keywords)
        {
            // Null and whitespace-only input both give a null tree, while unbalanced quotes,
            // parentheses or brackets make SplitQueryString throw instead.
            if (keywords == null)
            {
                return null;
            }
            // trim the query
            keywords = keywords.Trim();

            // check if empty
            if (keywords == "")
            {
                return null;
            }

            // split words. The out put is an array of strings
            // there are two kind of output:
            // (a) (sentence within paranethesis) 
            // (b) or indvidual words

			ArrayList q = SplitQueryString(keywords);

            // Recursively build the search tree.
            // the return value is the root of the tree 
            return BuildSearchList(q, SearchTreeNodeType.And_Node);
        }

        /// <summary>
        /// Dumps the search criteria in output window (for debugging purposes only)
        /// </summary>
        public void Dump()
        {
            // Each node prints its own kind and then its children one indent level deeper, so the
            // trace output mirrors the tree shape and siblings share an indent.
            if (NodeType == SearchTreeNodeType.And_Node)
            {
                Trace.WriteLine("Node type: AND");
            }
            else if (NodeType == SearchTreeNodeType.Keyword_Node)
            {
                Trace.WriteLine("Node type: Keyword Text: " + this.Keyword);
            }
            else if (NodeType == SearchTreeNodeType.Or_Node)
            {
                Trace.WriteLine("Node type: OR");
            }
       
            Trace.Indent();
            for (SearchTreeNode n = FirstChild; n != null; n = n.NextSybling)
            {
                n.Dump();
            }
            Trace.Unindent();
        }

        /// <summary>
        /// Checks wether a text matches this criteria
        /// </summary>
        private bool MatchString(ref string query)
        {
			// And stops at the first child that fails and Or at the first that succeeds; for
			// AND(cat, OR(red, blue)) and the text "red cat", cat matches, then red matches, and
			// blue is never tested.
			if (NodeType == SearchTreeNodeType.And_Node)
			{
				for (SearchTreeNode n = FirstChild; n != null; n = n.NextSybling)
				{
					if (!n.MatchString(ref query))
						return false;
				}
				return true;
			}
            else if (NodeType == SearchTreeNodeType.Or_Node)
            {
                for (SearchTreeNode n = FirstChild; n != null; n = n.NextSybling)
                {
                    if (n.MatchString(ref query))
                        return true;
                }
                return false;
            }
            else if (NodeType == SearchTreeNodeType.Keyword_Node)
            {
                // IndexOf(string) is a case-sensitive, culture-sensitive substring test, so the
                // keyword cat does not match "Cat".
                return (query.IndexOf(this.Keyword) > -1);
            }
            else
            { 
                throw new System.Exception("Unknow SearchTreeNode type!");
            }
        }

        /// <summary>
        /// Creates the SQL query
        /// </summary>
        private string CreateSQLQuery(string fieldName)
        {
            if (NodeType == SearchTreeNodeType.And_Node)
            {
                // BuildSearchList throws before it could produce a childless group, and a single
                // child is returned bare so no needless parentheses are added.
                if (FirstChild == null)
                {
                    throw new System.Exception("Illegal SearchTreeNode!");
                }

                if (FirstChild.NextSybling == null)
                {
                    return FirstChild.CreateSQLQuery(fieldName);
                }
                
                StringBuilder sb = new StringBuilder();
                for (SearchTreeNode n = FirstChild; n != null; n = n.NextSybling)
                {
                    // The separator goes before every child but the first, and the outer
                    // parentheses let the group nest correctly inside a surrounding AND or OR.
                    if (sb.Length > 0)
                        sb.Append(" AND ");
                    sb.Append(n.CreateSQLQuery(fieldName));
                }
                return "(" + sb.ToString() + ")";
            }
            else if (NodeType == SearchTreeNodeType.Or_Node)
            {
                if (FirstChild == null)
                {
                    throw new System.Exception("Illegal SearchTreeNode!");
                }

                if (FirstChild.NextSybling == null)
                {
                    return FirstChild.CreateSQLQuery(fieldName);
                }
                
                StringBuilder sb = new StringBuilder();
                for (SearchTreeNode n = FirstChild; n != null; n = n.NextSybling)
                {
                    if (sb.Length > 0)
                        sb.Append(" OR ");
                    sb.Append(n.CreateSQLQuery(fieldName));
                }
                return "(" + sb.ToString() + ")";
            }
            else if (NodeType == SearchTreeNodeType.Keyword_Node)
            {
                // Backslash is escaped first so the backslashes added for the quote, % and _ are
                // not doubled again; % and _ are escaped so they match literally instead of acting
                // as LIKE wildcards, and the outer % pair makes it a contains test. For field Body
                // and keyword 5%_"x" this gives (Body LIKE "%5\%\_\"x\"%"). fieldName is inserted
                // unchanged.
                return "(" + fieldName + " LIKE \"%" + this.Keyword.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("%", "\\%").Replace("_", "\\_") + "%\")";
            }
            else
            {
                throw new System.Exception("Unknow SearchTreeNode type!");
            }
        }

        /// <summary>
        /// Creates Regular Expression
        /// </summary>
        private string CreateRegEx()
        {
            if (NodeType == SearchTreeNodeType.And_Node)
            {
                if (FirstChild == null)
                {
                    throw new System.Exception("Illegal SearchTreeNode!");
                }

                // One child needs no lookahead wrapper, so its pattern is used as is.
                if (FirstChild.NextSybling == null)
                {
                    return FirstChild.CreateRegEx();
                }

                StringBuilder sb = new StringBuilder();
                // Each part is a lookahead from the same place, so the parts may come in any order
                for (SearchTreeNode n = FirstChild; n != null; n = n.NextSybling)
                {
                    sb.Append("(?=" + n.CreateRegEx() + ")");
                }
                // For example, AND(cat, dog) becomes (?=.*cat.*)(?=.*dog.*), which matches text
                // holding both words in either order.
                return sb.ToString();
            }
            else if (NodeType == SearchTreeNodeType.Or_Node)
            {
                if (FirstChild == null)
                {
                    throw new System.Exception("Illegal SearchTreeNode!");
                }

                if (FirstChild.NextSybling == null)
                {
                    return FirstChild.CreateRegEx();
                }

                StringBuilder sb = new StringBuilder();
                for (SearchTreeNode n = FirstChild; n != null; n = n.NextSybling)
                {
                    if (sb.Length > 0)
                        sb.Append("|");
                    sb.Append(n.CreateRegEx());
                }
                // The alternatives share one group so that an enclosing lookahead or alternation
                // applies to the whole set; for example, OR(red, blue) gives (.*red.*|.*blue.*).
                return "(" + sb.ToString() + ")";
            }
            else if (NodeType == SearchTreeNodeType.Keyword_Node)
            {
                string t = this.Keyword;
                // Backslash must be escaped before the other characters, otherwise the backslashes
                // added for them would be escaped a second time.
                t = t.Replace("\\", "\\\\");
                t = t.Replace("|", "\\|");
                t = t.Replace("(", "\\(");
                t = t.Replace(")", "\\)");
                t = t.Replace("[", "\\[");
                t = t.Replace("]", "\\]");
                t = t.Replace("{", "\\{");
                t = t.Replace("}", "\\}");
                t = t.Replace("^", "\\^");
                t = t.Replace("$", "\\$");
                t = t.Replace("*", "\\*");
                t = t.Replace("+", "\\+");
                t = t.Replace("?", "\\?");
                t = t.Replace(".", "\\.");
                // The leading and trailing .* let the keyword appear anywhere; the keyword a.b
                // yields .*a\.b.*.
                return ".*" + t + ".*";
            }
            else
            {
                throw new System.Exception("Unknow SearchTreeNode type!");
            }
        }

        /// <summary>
        /// Splits the search string into constituent words
        /// </summary>
        private static ArrayList SplitQueryString(string keywords)
        {
            // quoteOpened marks an unclosed quote, and paranOpened and bracketOpened count nesting
            // depth, with brackets inside quotes not counted; a token ends only when all three are
            // back at rest.
            StringBuilder sb = new System.Text.StringBuilder();
            bool quoteOpened = false;
            int paranOpened = 0;
            int bracketOpened = 0;
            ArrayList wordlist = new ArrayList();

            for (int i = 0; i < keywords.Length; i++)
            {
                // Group characters are always kept in the token so BuildSearchList can tell a
                // group from a word by its first character.
                if (keywords[i] == '(')
                {
                    sb.Append("(");
                    if (!quoteOpened)
                        paranOpened++;
                }
                else if (keywords[i] == ')')
                {
                    sb.Append(")");
                    if (!quoteOpened)
                        paranOpened--;
                    if (paranOpened < 0)
                    {
                        throw new System.Exception("Closing ) without opened");
                    }
                    // Closing the outermost group ends the token even without a following space,
                    // and an empty pair () is dropped; (a b)c yields "(a b)" and then "c".
                    if (!quoteOpened & paranOpened == 0 & bracketOpened == 0)
                    {
                        if (sb.Length > 0 & sb.ToString() != "()")
                        {
                            wordlist.Add(sb.ToString().Trim());
                        }
                        sb.Length = 0;
                    }
                }
                else if (keywords[i] == '[')
                {
                    sb.Append("[");
                    if (!quoteOpened)
                        bracketOpened++;
                }
                else if (keywords[i] == ']')
                {
                    sb.Append("]");
                    if (!quoteOpened)
                        bracketOpened--;
                    if (bracketOpened < 0)
                    {
                        throw new System.Exception("Closing ] without opened");
                    }
                    if (!quoteOpened & paranOpened == 0 & bracketOpened == 0)
                    {
                        // Same rule for brackets: the outermost ] ends the token and an empty []
                        // is dropped.
                        if (sb.Length > 0 & sb.ToString() != "[]")
                        {
                            wordlist.Add(sb.ToString().Trim());
                        }
                        sb.Length = 0;
                    }
                }
                else if (keywords[i] == '\"')
                {
                    bool doubleQuote = false;
                    // A doubled quote "" stands for one literal quote character and neither opens
                    // nor closes a phrase.
                    if (i < keywords.Length - 1 && keywords[i + 1] == '\"')
                    {
                        doubleQuote = true;
                    }
                    if (doubleQuote)
                    {
                        // Within a group the quotes stay as written, for the group's own split
                        sb.Append(paranOpened > 0 | bracketOpened > 0 ? "\"\"" : "\"");
                        i++;
                    }
                    else
                    {
                        quoteOpened = !quoteOpened;
                        // Inside a group the quote is kept for the later re-split of that group;
                        // at top level a closing quote ends the phrase, which becomes one token
                        // with its inner spaces kept, so "big dog" gives the token big dog.
                        if (paranOpened > 0 | bracketOpened > 0)
                            sb.Append("\"");
                        else if (!quoteOpened)
                        {
                            if (sb.Length > 0 & sb.ToString() != "[]")
                            {
                                wordlist.Add(sb.ToString().Trim());
                            }
                            sb.Length = 0;
                        }
                    }
                }
                else if (Char.IsSeparator(keywords[i]))
                {
                    // Char.IsSeparator covers only Unicode space, line and paragraph separators;
                    // tabs and newlines are control characters and stay inside a word.
                    if (quoteOpened | paranOpened > 0 | bracketOpened > 0)
                    {
                        sb.Append(keywords[i]);
                    }
                    else
                    {
                        // Runs of spaces produce no empty tokens because only a non-empty buffer
                        // is flushed.
                        if (sb.Length > 0)
                        {
                            wordlist.Add(sb.ToString());
                            sb.Length = 0;
                        }
                    }
                }
                else
                {
                    sb.Append(keywords[i]);
                }
            }
            // A quote or group still open at the end, as in (a b or "cat, makes the whole search
            // fail with an exception.
            if (!quoteOpened & paranOpened == 0 & bracketOpened == 0)
            {
                if (sb.Length > 0)
                {
                    wordlist.Add(sb.ToString().Trim());
                }
                sb.Length = 0;
            }
            else
            {
                throw new Exception("Error in the query string. Possible paranthesis or quote mismatch");
            }
            // For cat "big dog" [red blue] (a b) the list is cat, big dog, [red blue], (a b).
            return wordlist;
        }

        /// <summary>
        /// Recursive function that build the search criteria
        /// </summary>
        private static SearchTreeNode BuildSearchList(ArrayList keywords, SearchTreeNodeType ParentKind)
        {

            SearchTreeNode x = new SearchTreeNode();

            // An empty list arises from a group holding only spaces, such as ( ), and is reported
            // as an error.
            if (keywords.Count == 0)
            {
                throw new Exception("Unknown error during building the query tree");
            }


            // if the array contains only one element and that element does not start with a paranthesis or bracket
            // this is a keyword. 
            // Keywords cannot start with paranthesis or bracket character as they are already extracted during query splite operation
            if (keywords.Count == 1 & !((string)keywords[0])[0].Equals('(') & !((string)keywords[0])[0].Equals('['))
            {
				// Create a Kwyword Node and return it
                x.NodeType = SearchTreeNodeType.Keyword_Node;
                // A lone word or quoted phrase becomes a leaf at once, so ParentKind matters only
                // when there are several elements or a group.
                x.Keyword = (string)keywords[0];
				return x;
            }
            
            // If we are here it means there are multiple elements in the array. 
            // Combine those with the kind given by the parent.
            x.NodeType = ParentKind;


			// Create parent-child realtions.
			SearchTreeNode LastChild = null;

            foreach (string s in keywords)
            {
				// A token starting with ( has its first and last characters dropped as the outer
				// pair, and the inside is re-split into an And node, meaning all its parts must
				// match.
				if (s.Length > 2 && s[0] == '(')
				{
					ArrayList q = SplitQueryString(s.Substring(1, s.Length - 2));
					SearchTreeNode y = BuildSearchList(q, SearchTreeNodeType.And_Node);

					if (LastChild == null)
					{
						x.FirstChild = y;
						LastChild = y;
					}
					else
					{
						LastChild.NextSybling = y;
						LastChild = y;
					}
					continue;
				}

                // A bracketed token becomes an Or node, so [red blue] yields OR(red, blue) and
                // either word is enough.
                if (s.Length > 2 && s[0] == '[')
                {
                    ArrayList q = SplitQueryString(s.Substring(1, s.Length -2));
                    SearchTreeNode y = BuildSearchList(q, SearchTreeNodeType.Or_Node);

                    if (LastChild == null)
                    {
                        x.FirstChild = y;
                        LastChild = y;
                    }
                    else
                    {
                        LastChild.NextSybling = y;
                        LastChild = y;
                    }
                    continue;
                }

				// Any other element is one keyword: a word, or a quoted phrase kept whole
                SearchTreeNode y1 = new SearchTreeNode();
                y1.NodeType = SearchTreeNodeType.Keyword_Node;
                y1.Keyword = s;

				// Appending at LastChild keeps siblings in token order without walking the list
				// each time.
				if (LastChild == null)
				{
					x.FirstChild = y1;
					LastChild = y1;
				}
				else
				{
					LastChild.NextSybling = y1;
					LastChild = y1;
				}
			}
			if (x.FirstChild == null)
				throw new Exception("Unknown error during building the query tree");

			// A group with one child is replaced by that child, so [cat] yields the keyword node
			// cat itself rather than an And holding an Or holding cat.
			if (x.FirstChild.NextSybling == null)
				return x.FirstChild;

            return x;
        }



    }
}
