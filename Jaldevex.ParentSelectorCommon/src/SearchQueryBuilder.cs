using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web.UI;
using Microsoft.SharePoint;


namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// SearchQueryBuilder
    /// </summary>
    public class SearchQueryBuilder
    {
        /// <summary>
        /// Each entry maps a list of field names to one search text; entries are joined with And.
        /// </summary>
        private Dictionary<List<string>, string> hashSearchCriteries;
        private SPList list;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchQueryBuilder"/> class.
        /// </summary>
        /// <param name="criteries">The record of search field and search value.</param>
        /// <param name="list">target lookup list</param>
        public SearchQueryBuilder(Dictionary<List<string>, string> criteries, SPList list)
        {
            if (criteries == null)
            {
                throw new ArgumentNullException("criteries");
            }
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            hashSearchCriteries = criteries;
            this.list = list;
        }

        /// <summary>
        /// Build search query.
        /// </summary>
        /// <returns>Search query string</returns>
        public string BuildQuery()
        {
            string searchQuery = BuildQueryWhereContent();
            if (!string.IsNullOrEmpty(searchQuery))
            {
                searchQuery = string.Format("<Query><Where>{0}</Where></Query>", searchQuery);
            }
            return searchQuery;
        }

        /// <summary>
        /// Build the string content of &lt;Where&gt; tag in a query xml string.
        /// </summary>
        /// <returns>The string content of &lt;Where&gt; tag</returns>
        public string BuildQueryWhereContent()
        {
            List<string> mergedFilters = new List<string>();
            foreach (KeyValuePair<List<string>, string> filter in hashSearchCriteries)
            {
                List<string> keys = filter.Key;
                // Leading and trailing spaces, commas and semicolons are removed; an entry that
                // becomes empty adds no condition.
                string fieldValue = filter.Value.Trim(SearchQueryOperand.SeparateWordsSymbols);
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    List<SPField> searchFields = new List<SPField>();
                    for (int i = 0; i < keys.Count; i++)
                    {
                        string fieldName = keys[i];
                        SPField searchField = Utility.GetFieldByName(list.Fields, fieldName);
                        searchFields.Add(searchField);
                    }

                    string queryOperand = SearchQueryOperand.GetSearchQueryOperand(searchFields, fieldValue);
                    mergedFilters.Add(queryOperand);
                }
            }
            // With no usable entries BuildQuery returns this result unwrapped instead of a Query
            // element.
            return QueryBuilder.UnionOperands(mergedFilters, "And");
        }

        /// <summary>
        /// Determines whether search is supported for field based on its type.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns>
        ///   <c>true</c> if search is supported for field; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFieldSupportSearch(SPField field)
        {
            return SearchQueryOperand.IsFieldSupportSearch(field);
        }

        private class SearchQueryOperand
        {
            /// <summary>
            /// The maximum search words count.
            /// </summary>
            private const int MaximumSearchWords = 3;
            #region string operand builder

            /// <summary>
            /// Separate words symbols.
            /// </summary>
            public static readonly char[] SeparateWordsSymbols = { ' ', ',', ';' };

            /// <summary>
            /// Compares two string by their length.
            /// </summary>
            /// <param name="s1">The first, string compared.</param>
            /// <param name="s2">The second, string compared.</param>
            /// <returns>0, if the strings are equal length, -1, if s1 is longer, 1 otherwise.</returns>
            private static int CompareStringLength(string s1, string s2)
            {
                int result = 0;
                if (s1.Length != s2.Length)
                {
                    // Sorts longer strings first; for "ab" and "abc" this returns 1, putting "abc"
                    // ahead.
                    result = (s1.Length < s2.Length) ? 1 : -1;
                }

                return result;
            }

            /// <summary>
            /// Gets the exact field.
            /// </summary>
            /// <param name="field">The field.</param>
            /// <returns></returns>
            private static SPField FixSearchField(SPField field)
            {
                SPField fixedField = field;
                // Title link columns are searched through the list's Title field so the operator
                // matches its text type.
                if (field.InternalName == "LinkTitle" || field.InternalName == "LinkTitleNoMenu")
                {
                    SPList parentList = field.ParentList;
                    if (parentList != null)
                    {
                        SPField newField = Utility.GetFieldByInternalName(parentList.Fields, "Title");
                        if (newField != null)
                        {
                            fixedField = newField;
                        }
                    }
                }
                return fixedField;
            }

            /// <summary>
            /// Gets int binary string.
            /// </summary>
            /// <param name="n"></param>
            /// <param name="count"></param>
            /// <returns></returns>
            private static char[] GetIntBinaryString(int n, int count)
            {
                // Bits are written least significant at the right; for n 2 and count 3 the result
                // is "010".
                var chars = new char[count];
                var iter = count - 1;

                for (int i = 0; i < count; i++)
                {
                    if (((n >> i) & 1) != 0)
                    {
                        chars[iter] = '1';
                    }
                    else
                    {
                        chars[iter] = '0';
                    }

                    --iter;
                }

                return chars;
            }

            /// <summary>
            /// Gets the SPQuery operator based on the field type.
            /// Currency field doesn't support search, number field only supports non-percentage search.
            /// </summary>
            /// <param name="field">The field will be queried.</param>
            /// <returns>Operator for the field</returns>
            private static string GetSearchArithmeticOperator(SPField field)
            {
                return GetSearchArithmeticOperator(field, true);
            }

            private static string GetSearchArithmeticOperator(SPField field, bool bThrowException)
            {
                var searchOperator = "";
                switch (FixSearchField(field).Type)
                {
                    case SPFieldType.Integer:
                    case SPFieldType.Counter:
                    case SPFieldType.Choice:
                        searchOperator = "Eq";
                        break;

                    case SPFieldType.Text:
                    case SPFieldType.Note:
                        searchOperator = "Contains";
                        break;

                    case SPFieldType.Number:
                        var numberField = field as SPFieldNumber;
                        // The number type is tested on the field as passed, not the field mapped
                        // by FixSearchField; percentage numbers get no operator.
                        if (numberField != null && (numberField.ShowAsPercentage == false))
                        {
                            searchOperator = "Eq";
                        }

                        break;

                    case SPFieldType.Currency:
                        searchOperator = "";
                        break;
                }

                // An empty operator throws unless the caller asked for no exception, as
                // IsFieldSupportSearch does.
                if (string.IsNullOrEmpty(searchOperator) && bThrowException)
                {
                    throw new ArgumentException(string.Format("Search is not supported for '{0}' field", field.Title));
                }

                return searchOperator;
            }

            /// <summary>
            /// Create complex query operand to search multiple fields for a single searching key. 
            /// </summary>
            /// <param name="fields">The fields will be queried.</param>
            /// <param name="searchValue">The query value</param>
            /// <returns>Complex query operand</returns>
            public static string GetSearchQueryOperand(List<SPField> fields, string searchValue)
            {
                string searchQueryOperand = "";
                int fieldsCount = fields.Count;
                if (fieldsCount <= 0)
                {
                    return searchQueryOperand;
                }

                if (fieldsCount == 1)
                {
                    var field = fields[0];
                    return QueryBuilder.BuildQueryOperand(field, searchValue, GetSearchArithmeticOperator(field));
                }

                string[] searchWords = GetSearchWords(searchValue);
                int searchWordCount = searchWords.Length;
                if (searchWordCount <= 0)
                {
                    return searchQueryOperand;
                }

                var queryOperands = new List<string>();

                // One search word over several fields gives one operand per field joined with Or,
                // using the whole value.
                if (searchWordCount == 1)//if there is only one search words, merged mode is OR, means query1 OR query2 OR ...
                {
                    foreach (var field in fields)
                    {
                        string operand = QueryBuilder.BuildQueryOperand(field, searchValue, GetSearchArithmeticOperator(field));
                        queryOperands.Add(operand);
                    }
                    return QueryBuilder.UnionOperands(queryOperands, "Or");
                }
                else if (fieldsCount == 2)
                {
                    // x1: Title, x2: Email
                    // x1 a1 and x2 a1, ...
                    // x1 a1 and x2 a2 , ...
                    // x1 a2 and x2 a1 , ...
                    // x1 a2 and x2 a2 , ...
                    int count = searchWords.Length;
                    // Every way of giving each word to one of the two fields: for 2 words that is
                    // 4 combinations. This is count squared, not 2 to the count, so for 3 words
                    // only 9 of the 8 needed masks are produced and masks 8 refers to bit 3,
                    // beyond the three read.
                    int itemCount = count * count;

                    for (int i = 0; i < itemCount; ++i)
                    {
                        char[] chars = GetIntBinaryString(i, count);
                        var oneItemQueries = new List<string>();

                        for (int j = 0; j < count; ++j)
                        {
                            // Each mask digit selects field 0 or 1 for the word in that position.
                            int idx = int.Parse(chars[j].ToString());
                            var field = fields[idx];

                            string operand = QueryBuilder.BuildQueryOperand(field,
                                                                searchWords[j],
                                                                GetSearchArithmeticOperator(field));
                            oneItemQueries.Add(operand);
                        }

                        string mergedQuery = QueryBuilder.UnionOperands(oneItemQueries, "And");
                        queryOperands.Add(mergedQuery);
                    }

                    return QueryBuilder.UnionOperands(queryOperands, "Or");
                }

                // More than two fields with several words gives an empty operand, so that entry
                // adds no condition.
                return searchQueryOperand;
            }

            /// <summary>
            /// Gets search words based on search field value.
            /// </summary>
            /// <param name="searchValue">The search field value.</param>
            /// <returns>Search words</returns>
            private static string[] GetSearchWords(string searchValue)
            {
                string[] result = null;
                // Runs of spaces collapse to one; a comma or semicolon next to a space gives no
                // empty word.
                searchValue = Regex.Replace(searchValue, "( )+", " ");
                string[] words = searchValue.Split(SeparateWordsSymbols, StringSplitOptions.RemoveEmptyEntries);
                // Above three words only the three longest are kept; the sort is unstable, so ties
                // may come back in any order.
                if (words.Length > MaximumSearchWords)
                {
                    System.Array.Sort(words, CompareStringLength);
                    result = new string[MaximumSearchWords];

                    for (int i = 0; i < MaximumSearchWords; i++)
                    {
                        result[i] = words[i];
                    }

                    return result;
                }
                return words;
            }
            #endregion string operand builder

            /// <summary>
            /// Determines whether search is supported for field based on its type.
            /// </summary>
            /// <param name="field">The field.</param>
            /// <returns>
            ///   <c>true</c> if search is supported for field; otherwise, <c>false</c>.
            /// </returns>
            public static bool IsFieldSupportSearch(SPField field)
            {
                return !string.IsNullOrEmpty(GetSearchArithmeticOperator(field, false));
            }
        }
    }
}
