/*
 * Builds CAML query text for SharePoint lists as plain strings: comparison elements for a field
 * and value, null checks, current-user filters, FieldRef lists and document-library scopes. Single
 * operands come from the BuildQueryOperand overloads, and UnionOperands merges several of them
 * into a balanced tree of binary And or Or elements. AppendQueryOperandToQuery splices the result
 * into the Where element of an SPQuery and keeps any text before or after it. AppendQueryOrder
 * appends OrderBy after the existing text, so conditions added later still land inside Where,
 * ahead of it. All methods are static and no state is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Web;
using System.DirectoryServices;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;

namespace Jaldevex.ParentSelectorCommon
{
    #region class QueryBuilder
    public class QueryBuilder
    {
        #region Constants
        private const int MaximumSearchWords = 3;
        /// <summary>
        /// The placeholders are the operator tag, the field's internal name, the value type and the
        /// already escaped value.
        /// </summary>
        private const string QueryElementFormat = "<{0}><FieldRef Name='{1}'/><Value Type='{2}'>{3}</Value></{0}>";

        /// <summary>
        /// This array is indexed by the integer value of ArithmeticOperator, so its order must
        /// match the enum's members; NotEq shares Neq's value and so maps to "Neq".
        /// </summary>
        public static readonly string[] ArithmeticOperatorStrings = new string[15] {
            "And",
            "BeginsWith",
            "Contains",
            "DateRangesOverlap",
            "Eq",
            "Geq",
            "Gt",
            "IsNotNull",
            "IsNull",
            "Leq",
            "Lt",
            "Membership",
            "Neq",
            "Or",
            "And" // Nop: no operator is named, so an existing condition is kept with And
            };

        public static readonly Char[] SeparateWordsSymbols = new Char[] { ' ', ',', ';' };
        #endregion Constants

        // https://msdn.microsoft.com/en-us/library/azure/office/dn549222.aspx#bk_Operator
        #region enum ArithmeticOperator
        public enum ArithmeticOperator
        {
            /// <summary>
            /// Each member serves as an index into ArithmeticOperatorStrings.
            /// BuildLookupQueryOperand and the generic branch of the object overload also write the
            /// member's name directly as the element tag.
            /// </summary>
            And,
            BeginsWith,
            Contains,
            DateRangesOverlap,
            Eq,
            Geq,
            Gt,
            IsNotNull,
            IsNull,
            Leq,
            Lt,
            Membership,
            Neq,
            Or,
            Nop,
            /// <summary>
            /// This alias has the same value as Neq, so it indexes ArithmeticOperatorStrings as
            /// Neq.
            /// </summary>
            NotEq = Neq
        }
        #endregion enum ArithmeticOperator

        #region Public methods
        /// <summary>
        /// Объединяет в нужном порядке логических операций операнд запроса и текущую строку запроса
        /// </summary>
        /// <param name="query">
        /// запрос, добавляемый операнд может быть как полным запросом, так и условием (Where)
        /// </param>
        /// <param name="operand">
        /// любой операнд запроса (их объединение между собой должно быть уже выполнено или он сам целиком запрос)
        /// </param>
        /// <param name="arithmeticOperator">
        /// тип применяемой операции
        /// NOTE: При последовательном объединении должны правильно расставляться скобки операторов
        /// <And>
        ///    <Or>
        ///       <Eq>…</Eq>
        ///       <Eq>…</Eq>
        ///    </Or>
        ///    <Or>
        ///       <Eq>…</Eq>
        ///       <Eq>…</Eq>
        ///    </Or>
        /// </And> 
        /// - допустимо
        /// </param>
        public static void AppendQueryOperandToQuery(SPQuery query, string operand, ArithmeticOperator arithmeticOperator)
        {
            string whereTagBeg = "<Where>";
            string whereTagEnd = "</Where>";
            string queryPrev = query.Query;
            string qPartBeg = "";
            string qPartEnd = "";
            string qPartWhere = "";

            // With no previous query, all three parts stay empty and the result is just the new
            // Where element.
            if (!String.IsNullOrEmpty(queryPrev))
            {
                int begWhere = queryPrev.IndexOf(whereTagBeg, System.StringComparison.InvariantCultureIgnoreCase);
                // When the closing tag is absent, IndexOf returns -1, so endWhere is -1 + 8 = 7
                // and never -1. A query with "<Where>" but no "</Where>" therefore still takes the
                // first branch.
                int endWhere = queryPrev.IndexOf(whereTagEnd, System.StringComparison.InvariantCultureIgnoreCase) + whereTagEnd.Length;
                if (-1 != begWhere &&
                    -1 != endWhere)
                {
                    qPartBeg = queryPrev.Substring(0, begWhere);
                    qPartEnd = queryPrev.Substring(endWhere);
                    // This is the length between the tags. For "<Where>X</Where>": begWhere=0,
                    // endWhere=16, and the length is 16-8-0-7=1, which gives "X".
                    qPartWhere = queryPrev.Substring(begWhere + whereTagBeg.Length, endWhere - whereTagEnd.Length - begWhere - whereTagBeg.Length);
                }
                else if (-1 == begWhere)
                {
                    // A query without a Where element, for example one holding only an OrderBy, is
                    // kept whole as the suffix, so the new Where element is placed in front of it.
                    qPartEnd = queryPrev;
                }
            }

            // An empty or blank Where body takes the operand alone, with no operator around it, so
            // arithmeticOperator only matters from the second condition on.
            qPartWhere = qPartWhere.Trim();
            if (String.IsNullOrEmpty(qPartWhere))
            {
                qPartWhere = operand;
            }
            else
            {
                string arithOperTag = QueryBuilder.ArithmeticOperatorStrings[(int)arithmeticOperator];
                // The existing body comes first: with And, body X and operand Y give
                // <And>XY</And>. An empty operand leaves X unchanged, because UnionOperands drops
                // empty strings.
                qPartWhere = QueryBuilder.UnionOperands(arithOperTag, qPartWhere, operand);
            }
            // Text around the original Where, such as an OrderBy or ViewFields element, is put
            // back unchanged on both sides.
            query.Query = qPartBeg + whereTagBeg + qPartWhere + whereTagEnd + qPartEnd;
        }

        /// <summary>
        /// Объединяет в нужном порядке логических операций операнд сортировки и текущую строку запроса
        /// </summary>
        /// <param name="query">запрос</param>
        /// <param name="field">поле, по которму выполняется сортировка</param>
        /// <param name="ascending">порядок сортировки: True - по возрастанию</param>
        public static void AppendQueryOrder(SPQuery query, SPField field, Boolean ascending)
        {
            // A null field leaves the query unchanged.
            if (null != field)
            {
                string queryPrev = query.Query;
                // The OrderBy element is appended to the end of the query text as it stands, with
                // Ascending written as TRUE or FALSE; calling this twice yields two OrderBy
                // elements.
                query.Query = queryPrev + string.Format("<OrderBy><FieldRef Name='{0}' Ascending='{1}' /></OrderBy>", field.InternalName, ascending.ToString().ToUpperInvariant());
            }
        }

        public static SPQuery BuildDocumentQuery(SPList list, SPFolder parentFolder, LookupDocumentViewMode viewMode)
        {
            SPQuery query = new SPQuery();
            SPViewScope viewScope = SPViewScope.Default;

            // A list that is not a document library gets an empty query with the default scope,
            // and parentFolder is ignored for it.
            if (SPBaseType.DocumentLibrary == list.BaseType)
            {
                // область просмотра выбирается в зависимости от режима отображения
                switch (viewMode) {

                    // View.Scope по умолчанию
                    // вывод файлов и фолдеров текущего фолдера
                    case LookupDocumentViewMode.ItemsAndFolders:
                        viewScope = SPViewScope.Default;
                        break;

                    // View.Scope="RecursiveAll"
                    // вывод всех файлов и фолдеров (рекурсивно)
                    case LookupDocumentViewMode.ItemsAndFoldersRecursively:
                        viewScope = SPViewScope.RecursiveAll;
                        break;

                    // View.Scope="FilesOnly"
                    // вывод всех файлов только в текущем фолдере (не рекурсивно)
                    case LookupDocumentViewMode.ItemsOnly:
                        viewScope = SPViewScope.FilesOnly;
                        break;

                    // View.Scope="Recursive"
                    // вывод всех файлов из всех фолдеров (рекурсивно) - но без вывода фолдеров
                    case LookupDocumentViewMode.ItemsOnlyRecursively:
                        viewScope = SPViewScope.Recursive;
                        break;

                    // View.Scope по умолчанию and Query -> Where:
                    // вывод всех фолдеров в текущем фолдере (не рекурсивно)
                    case LookupDocumentViewMode.FoldersOnly:
                        viewScope = SPViewScope.Default;
                        break;

                    // View.Scope="RecursiveAll" and Query -> Where:
                    // вывод всех фолдеров из всех фолдеров (рекурсивно)
                    case LookupDocumentViewMode.FoldersOnlyRecursively:
                        viewScope = SPViewScope.RecursiveAll;
                        break;
                }

                // для режимов вывода фолдеров добавляется условие по типу контента "Folder"
                if (LookupDocumentViewMode.FoldersOnly == viewMode || LookupDocumentViewMode.FoldersOnlyRecursively == viewMode)
                {
                    SPField contentType = Utility.GetFieldById(list.Fields, FieldUtility.FieldID_contentType);
                    if (null != contentType)
                    {
                        string operand = BuildQueryOperand(contentType, "Folder", ArithmeticOperator.Eq);
                        QueryBuilder.AppendQueryOperandToQuery(query, operand, QueryBuilder.ArithmeticOperator.And);
                    }
                }

                if (null != parentFolder)
                {
                    // query.Folder limits the query to that folder, and the recursive scopes
                    // descend from it.
                    query.Folder = parentFolder;
                }
            }

            // A scope is written only when it is not the default, for example Scope="RecursiveAll"
            // for ItemsAndFoldersRecursively.
            if (SPViewScope.Default != viewScope)
            {
                query.ViewAttributes = string.Format("Scope=\"{0}\"", viewScope);
            }
            return query;
        }

        /// <summary>
        /// Matches a lookup by the target item's id rather than its display text, using
        /// LookupId='TRUE'. The operator tag is the enum member's name rather than an entry of
        /// ArithmeticOperatorStrings.
        /// </summary>
        private static string BuildLookupQueryOperand(SPField fieldLookup, int idVal, ArithmeticOperator arithmeticOperator)
        {
            return string.Format(
                "\r\n<{0}>\r\n    <FieldRef Name='{1}' LookupId='TRUE'/>\r\n    <Value Type='Lookup'>{2}</Value>\r\n</{0}>",
                arithmeticOperator,
                fieldLookup.InternalName,
                idVal);
        }

        public static string BuildQueryOperand(SPField field, string fieldValue, ArithmeticOperator arithmeticOperator)
        {
            string queryStr = "";
            string opTag = QueryBuilder.ArithmeticOperatorStrings[(int)arithmeticOperator];

            // A null field gives an empty string, which UnionOperands later drops.
            if (null == field)
            {
                return queryStr;
            }
            if (String.IsNullOrEmpty(fieldValue))
            {
                // An empty value yields a condition only for Eq, written with an empty Value
                // element; any other operator returns an empty string.
                if (ArithmeticOperator.Eq == arithmeticOperator)
                {
                    queryStr = string.Format(
                        QueryElementFormat,
                        opTag,
                        field.InternalName,
                        field.Type.ToString(),
                        "");
                }
                return queryStr;
            }

            return string.Format(
                QueryElementFormat,
                opTag,
                field.InternalName,
                field.Type.ToString(),
                SecurityElement.Escape(fieldValue));
        }

        /// <summary>
        /// Takes the operator tag as raw text and puts it unchecked into the element name. A null
        /// field or an empty value gives an empty string, with no special case for Eq.
        /// </summary>
        public static string BuildQueryOperand(SPField field, string fieldValue, string arithmeticOperator)
        {
            string queryStr = "";

            if (null != field && !String.IsNullOrEmpty(fieldValue))
            {
                queryStr = string.Format(
                    QueryElementFormat,
                    arithmeticOperator,
                    field.InternalName,
                    field.Type.ToString(),
                    SecurityElement.Escape(fieldValue));
            }
            return queryStr;
        }

        /// <summary>
        /// Dispatches on the runtime type of fieldValue. Lookup collections and multi-choice values
        /// become one clause per entry, merged by UnionOperands; a single lookup value becomes one
        /// clause; anything else becomes one element with the value as text. bUnionWhenMultiple
        /// joins the entries with Or, otherwise they are joined with And.
        /// </summary>
        public static string BuildQueryOperand(SPField field, object fieldValue, ArithmeticOperator arithmeticOperator, Boolean bUnionWhenMultiple)
        {
            String queryStr = "";

            if (null != field)
            {
                bool bFormatValue = false;
                if (null != fieldValue)
                {
                    // fieldLookup is null when the field is not a lookup field; lookup values are
                    // then compared by their display text instead of their id.
                    SPFieldLookup fieldLookup = field as SPFieldLookup;

                    // поле lookup с несколькими значениями
                    if (fieldValue is SPFieldLookupValueCollection)
                    {
                        SPFieldLookupValueCollection lkpVals = (fieldValue as SPFieldLookupValueCollection);
                        if (null != lkpVals && 0 < lkpVals.Count)
                        {
                            List<string> listClauses = new List<string>();
                            for (int i = 0; i < lkpVals.Count; i++)
                            {
                                SPFieldLookupValue lkpVal = lkpVals[i];
                                string clause = null == fieldLookup ?
                                    BuildQueryOperand(
                                        field,
                                        lkpVal.LookupValue,
                                        arithmeticOperator)
                                    :
                                    BuildLookupQueryOperand(fieldLookup, lkpVal.LookupId, arithmeticOperator);
                                listClauses.Add(clause);
                            }
                            queryStr = QueryBuilder.UnionOperands(listClauses, bUnionWhenMultiple ? "Or" : "And");
                        }
                        else
                        {
                            // An empty collection counts as no value and ends up as an IsNull or
                            // IsNotNull check below.
                            fieldValue = null;
                            bFormatValue = true;
                        }
                    }
                    // поле lookup с одним значением
                    else if (fieldValue is SPFieldLookupValue)
                    {
                        SPFieldLookupValue lkpVal = (fieldValue as SPFieldLookupValue);
                        if (null != lkpVal)
                        {
                            queryStr = null == fieldLookup ?
                                BuildQueryOperand(
                                    field,
                                    lkpVal.LookupValue,
                                    arithmeticOperator)
                                :
                                BuildLookupQueryOperand(fieldLookup, lkpVal.LookupId, arithmeticOperator);
                        }
                        else
                        {
                            bFormatValue = true;
                        }
                    }
                    // поле множественный выбор
                    else if (fieldValue is SPFieldMultiChoiceValue)
                    {
                        SPFieldMultiChoiceValue cVals = (fieldValue as SPFieldMultiChoiceValue);
                        if (null != cVals && 0 < cVals.Count)
                        {
                            List<string> listClauses = new List<string>();
                            for (int i = 0; i < cVals.Count; i++)
                            {
                                string v = cVals[i];
                                // Each choice becomes its own clause through the string-value
                                // overload.
                                string clause = BuildQueryOperand(
                                    field,
                                    v,
                                    arithmeticOperator);
                                listClauses.Add(clause);
                            }
                            queryStr = QueryBuilder.UnionOperands(listClauses, bUnionWhenMultiple ? "Or" : "And");
                        }
                        else
                        {
                            fieldValue = null;
                            bFormatValue = true;
                        }
                    }
                    else if (fieldValue is bool) {
                        // Booleans are written as "1"/"0". bFormatValue marks that the value still
                        // has to be formatted by the generic branch below.
                        fieldValue = ((bool)fieldValue) ? "1" : "0";
                        bFormatValue = true;
                    }
                    else
                    {
                        bFormatValue = true;
                    }
                }
                // Если значение поля не задано парсим и добавляем запрос
                // на выборку пустых значений
                // query: + "<IsNull><FieldRef Name='{0}'/></IsNull>";
                if (null == fieldValue || (fieldValue is string && String.IsNullOrEmpty((string)fieldValue)))
                {
                    string nullOperator = "IsNull";
                    switch (arithmeticOperator)
                    {
                        case ArithmeticOperator.Eq:
                        case ArithmeticOperator.IsNull:
                            break;
                        default:
                            nullOperator = "IsNotNull";
                            break;
                    }
                    queryStr = string.Format(
                        "\r\n<{0}>\r\n    <FieldRef Name='{1}'/>\r\n</{0}>",
                        nullOperator,
                        field.InternalName);
                }
                // Иначе парсим объект значения для поля и добавляем запрос
                else if (bFormatValue)
                {
                    // Fields of type Invalid are compared as Text. The tag here is the enum
                    // member's name rather than an entry of ArithmeticOperatorStrings.
                    string valueType = (field.Type == SPFieldType.Invalid ? "Text" : field.Type.ToString());
                    queryStr = string.Format(
                        QueryElementFormat,
                        arithmeticOperator,
                        field.InternalName,
                        valueType,
                        SecurityElement.Escape(fieldValue.ToString()));
                }
            }
            return queryStr;
        }

        /// <summary>
        /// Compares the field with the current user's id through the CAML UserID element, typed as
        /// Integer. That element is inserted as markup and is not escaped. A null field gives an
        /// empty string.
        /// </summary>
        public static string BuildQueryOperandCurrentUser(SPField field, ArithmeticOperator arithmeticOperator)
        {
            // https://msdn.microsoft.com/en-us/library/azure/jj246328.aspx := Metadata and lookup field considerations for CAML queries
            const string queryElementFormatCurrentUser = "<{0}><FieldRef Name='{1}'/><Value Type='{2}'>{3}</Value></{0}>";
            String queryStr = "";
            if (null != field)
            {
                string opTag = QueryBuilder.ArithmeticOperatorStrings[(int)arithmeticOperator];
                queryStr = string.Format(
                    queryElementFormatCurrentUser,
                    opTag,
                    field.InternalName,
                    "Integer",
                    "<UserID Type=\"Integer\"/>");
            }
            return queryStr;
        }

        /// <summary>
        /// Null fields are skipped and the remaining internal names go to the string overload.
        /// </summary>
        public static string BuildViewFieldsPart(params SPField[] fields)
        {
            List<string> fieldNames = new List<string>();
            for (int i = 0; i < fields.Length; i++)
            {
                SPField f = fields[i];
                if (null != f)
                {
                    fieldNames.Add(f.InternalName);
                }
            }
            return BuildViewFieldsPart(fieldNames.ToArray());
        }

        /// <summary>
        /// Concatenates one FieldRef element per non-empty name, with no ViewFields wrapper around
        /// them; no names give an empty string.
        /// </summary>
        public static string BuildViewFieldsPart(params string[] fieldInternalNames)
        {
            string strFields = "";
            if (0 < fieldInternalNames.Length)
            {
                const string queryElementFormatField = "<FieldRef Name='{0}'/>";
                for (int i = 0; i < fieldInternalNames.Length; i++) {
                    String fieldStr = fieldInternalNames[i];
                    if (!String.IsNullOrEmpty(fieldStr))
                    {
                        strFields += string.Format(queryElementFormatField, fieldStr);
                    }
                }
            }
            return strFields;
        }
        #endregion Public methods


        /// <summary>
        /// Drops null and empty operands before merging, so one real operand passed with an empty
        /// one is returned unchanged.
        /// </summary>
        public static string UnionOperands(string operandTag, params string[] operands)
        {
            string resultString = "";
            if (null == operands)
            {
                return resultString;
            }
            List<string> queries = new List<string>();
            for (int i = 0; i < operands.Length; i++)
            {
                String query = operands[i];
                if (!String.IsNullOrEmpty(query))
                {
                    queries.Add(query);
                }
            }
            return (QueryBuilder.UnionOperands(queries, operandTag));
        }

        /// <summary>
        /// Each pass pairs neighbouring operands into binary operandTag elements and recurses until
        /// one string is left, since CAML And and Or take exactly two children. With A, B, C and
        /// Or, the first pass gives &lt;Or&gt;AB&lt;/Or&gt; and C, and the second gives
        /// &lt;Or&gt;&lt;Or&gt;AB&lt;/Or&gt;C&lt;/Or&gt;.
        /// </summary>
        public static string UnionOperands(List<string> listOperands, string operandTag)
        {
            string resultString = "";
            // An empty list gives an empty string, and a single operand is returned as is, with no
            // wrapper.
            if (0 >= listOperands.Count)
            {
                return resultString;
            }
            if (1 == listOperands.Count)
            {
                return listOperands[0];
            }

            List<string> queries = new List<string>();
            for (int i = 0; i < listOperands.Count; i += 2)
            {
                string qry1 = listOperands[i];
                // An odd operand at the end is carried to the next pass unwrapped.
                if (listOperands.Count == i + 1)
                {
                    queries.Add(qry1);
                }
                else
                {
                    string qry2 = listOperands[i + 1];
                    string query = string.Format("<{0}>{1}{2}</{0}>", operandTag, qry1, qry2);
                    queries.Add(query);
                }
            }
            return (QueryBuilder.UnionOperands(queries, operandTag));
        }
    }
    #endregion
}
