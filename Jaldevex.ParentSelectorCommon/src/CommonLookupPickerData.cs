using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// What the picker dialog of a lookup column needs: the list, its display column, the columns
    /// shown, and the conditions and view filter that the items offered must meet. It travels
    /// serialised as the picker's custom property.
    /// </summary>
    [Serializable]
    public class CommonLookupPickerData
    {
        public class FilterCondition
        {
            public string FieldName { get; set; }
            public string Value { get; set; }
            public QueryBuilder.ArithmeticOperator Operator { get; set; }
        }

        public CommonLookupPickerData()
        {
            ShowFields = new List<string>();
            FilterConditions = new List<FilterCondition>();
        }

        public string FieldName { get; set; }
        public List<string> ShowFields { get; set; }
        public Guid WebId { get; set; }
        public Guid ListId { get; set; }
        public int RowLimit { get; set; }
        public string ViewId { get; set; }
        public List<FilterCondition> FilterConditions { get; set; }

        /// <summary>
        /// Offers only the items whose column is not that value.
        /// </summary>
        public void AddFilterCondition_NotEqual(string fieldName, string value)
        {
            FilterCondition condition = new FilterCondition();
            condition.FieldName = fieldName;
            condition.Value = value;
            condition.Operator = QueryBuilder.ArithmeticOperator.Neq;
            FilterConditions.Add(condition);
        }

        internal void AppendFilterConditions(SPQuery query, SPList list)
        {
            foreach (FilterCondition condition in FilterConditions)
            {
                SPField field = Utility.GetFieldByInternalName(list.Fields, condition.FieldName);
                QueryBuilder.AppendQueryOperandToQuery(query, QueryBuilder.BuildQueryOperand(field, condition.Value, condition.Operator), QueryBuilder.ArithmeticOperator.And);
            }
            CommonLookupField.AppendViewFilter(query, list, ViewId);
        }
    }
}
