/*
 * A lookup field type built on CommonLookupField whose values refer to items that act as parents.
 * GetFilterQuery and ToPickerData each take the base result and add a condition that removes the
 * item in the current SPContext, so the edited item is not offered as a candidate.
 * HasChildOrLookupToSelf loads the list's values for this field once, then HasChild follows the
 * parent chain upward to tell whether a chosen id is the edited item or one of its descendants.
 * FieldRenderingControl picks the editing control from the picker and multi-value settings.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Jaldevex.ParentSelectorCommon;
using Jaldevex.ParentSelectorPL;

namespace Jaldevex.ParentSelector
{
	///////////////////////////////////////////////////////////////////
	//
	//	このサイトの新しいフィールドタイプに固有なクラスです。
	//	
	///////////////////////////////////////////////////////////////////
	public sealed class ParentSelectorField : CommonLookupField
	{
		internal const string PARENTSELECTOR_TYPENAME = "Jaldevex.ParentSelector";
		internal const string PARENTSELECTORMULTI_TYPENAME = "Jaldevex.ParentSelectorMulti";
		internal static Guid PRODUCT_Guid = new Guid("670c0771-e11c-49b0-b502-3682180e42e0");
		internal const int PRODUCT_MajorVersion = 2;

		//
		// プロパティ定義
		// Property Definition
		//
		internal const string Property_ValidateHierarchicalIntegrity = "ValidateHierarchicalIntegrity";
		internal const bool Property_ValidateHierarchicalIntegrity_Default = true;

		//
		// コンストラクタ
		// Constructor
		//
		public ParentSelectorField(SPFieldCollection fields, string fieldName) : base(fields, fieldName)
		{
		}
		public ParentSelectorField(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName)
		{
		}

		//
		// リスト内で引用する場合、現在編集中のアイテムを引用候補から除外する
		//
		//
		// Exlude the item which is being edited 
		//
		public override SPQuery GetFilterQuery(SPWeb web, SPList list, SPField field, CommonLookupField.FilterParam param)
		{
			SPQuery query = base.GetFilterQuery(web, list, field, param);

			TryCatch.Run(delegate
			{
				// With no request context or no current list item, the base query is returned
				// unchanged.
				if (SPContext.Current != null)
				{
					SPListItem item = SPContext.Current.ListItem;
					if (item != null)
					{
						SPField idField = Utility.GetFieldByInternalName(item.Fields, "ID");
						// Invariant culture keeps the number free of culture-specific formatting
						// inside the query text.
						string sValue = item.ID.ToString(System.Globalization.CultureInfo.InvariantCulture);
						// Editing item 7 gives a condition "ID not equal to 7", which is appended
						// to the base query's conditions.
						string operandSimple = QueryBuilder.BuildQueryOperand(idField, sValue, QueryBuilder.ArithmeticOperator.NotEq);
						QueryBuilder.AppendQueryOperandToQuery(query, operandSimple, QueryBuilder.ArithmeticOperator.Nop);
					}
				}
			});

			return query;
		}

		[Obsolete("User GetFilterQuery( SPWeb, SPList, SPField, FilterParam) instead.")]
		public override SPQuery GetFilterQuery(SPWeb web, SPList list, SPField field, string viewId)
		{
			// The obsolete overload only wraps the view id in a FilterParam and delegates, so both
			// overloads apply the same exclusion.
			CommonLookupField.FilterParam param = new CommonLookupField.FilterParam();
			param.ViewId = viewId;
			return this.GetFilterQuery(web, list, field, param);
		}

		//
		// 子供判定
		// Does Child
		//
		private static bool HasChild(SPListItem child, SPListItem hostItem, SPListItemCollection items, ParentSelectorField parentSelector, System.Collections.Generic.List<Int32> IDs)
		{
			bool result = false;

			// An item with no parent reference ends the walk with false.
			SPFieldLookupValue lookupValue = child[parentSelector.Id] as SPFieldLookupValue;
			if (lookupValue == null) return result;

			Int32 Id = lookupValue.LookupId;
			// Reaching the host item means the starting item lies below it. Example: host 1, start
			// 5, with 5→3→1, gives true at the second step.
			if (Id == hostItem.ID) return true;

			// A parent id that is missing from the loaded items stops the walk with false.
			SPListItem parent = Utility.GetItemById(items, Id);
			if (parent == null) return result;
			//
			// 循環参照対策
			// Avoid Circular Reference
			//
			if (IDs.Contains(Id)) return false;

			IDs.Add(Id);
			return ParentSelectorField.HasChild(parent, hostItem, items, parentSelector, IDs);
		}

		//
		// 子供、もしくは、自分自身を参照するID?
		// Does child or lookup to self?
		//
		internal static bool HasChildOrLookupToSelf(Int32 lookupId, SPListItem parent, ParentSelectorField parentSelector, SPList list)
		{
			// Stays false for a null list, a non-positive id or a null parent.
			bool result = false;

			TryCatch.Run(delegate
				{
					if (list == null) return;
					if (lookupId <= 0) return;
					if (parent == null) return;

					// Choosing the item itself counts as a violation without any query.
					if (lookupId == parent.ID)
					{
						result = true;
						return;
					}

					// Only this field is requested, so HasChild can follow the chain in memory
					// without another query per step.
					SPQuery query = new SPQuery()
					{
						ViewFields = string.Format("\r\n<FieldRef Name='{0}'/>", parentSelector.InternalName)
					};

					SPListItemCollection items = list.GetItems(query);

					SPListItem lookupItem = Utility.GetItemById(items, lookupId);
					if (lookupItem != null)
						result = ParentSelectorField.HasChild(lookupItem, parent, items, parentSelector, new System.Collections.Generic.List<Int32>());
				});

			return result;
		}


		//
		// 親子関係をフィールドのカスタムプロパティとして保存する
		// 
		//
		// Register Parent-Child relationship to be stored as a custom property of the field
		// 
		protected override void RegisterFieldCustomProperties()
		{
			base.RegisterFieldCustomProperties();

			// The property is stored on the field, with true as its default.
			this.Helper.RegisterFieldProperty(ParentSelectorField.Property_ValidateHierarchicalIntegrity, false, ParentSelectorField.Property_ValidateHierarchicalIntegrity_Default);
		}

		//
		// 現在編集中のアイテムを引用候補から除外する
		//
		//
		// Exlude the item which is being edited 
		//
		public override CommonLookupPickerData ToPickerData()
		{
			CommonLookupPickerData pickerData = base.ToPickerData();

			TryCatch.Run(delegate
			{
				if (SPContext.Current != null)
				{
					SPListItem item = SPContext.Current.ListItem;
					if (item != null)
					{
						string sValue = item.ID.ToString(System.Globalization.CultureInfo.InvariantCulture);
						// Applies the same exclusion of the edited item to the picker dialog's
						// data.
						pickerData.AddFilterCondition_NotEqual("ID", sValue);
					}
				}
			});

			return pickerData;
		}

		//
		// フィールドのレンダリングを行うコントロールを作成する
		//
		//
		// Create a field rendering control
		//
		public override BaseFieldControl FieldRenderingControl
		{
			[SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
			get
			{
				BaseFieldControl fieldControl = null;

				// UsePickerDialog is tested first, so the picker control is used even when
				// multiple values are allowed.
				if (this.UsePickerDialog)
				{
					fieldControl = new ParentSelectorFieldWithPicker();
				}
				else if (this.AllowMultipleValues)
				{
					fieldControl = new ParentMultipleSelectorFieldControl();
				}
				else
				{
					fieldControl = new ParentSelectorFieldControl();
				}

				// The control finds its field through this internal name.
				fieldControl.FieldName = this.InternalName;

				return fieldControl;
			}
		}

		//
		// フィールドタイプの名前を取得する
		//
		// Get a field type name.
		//
		protected override string LookupFieldTypeName
		{
			get
			{
				return PARENTSELECTOR_TYPENAME;
			}
		}
		protected override string LookupMultiFieldTypeName
		{
			get
			{
				return PARENTSELECTORMULTI_TYPENAME;
			}
		}

		//
		// 親子関係の維持
		// Validate Hierarchical Integrity
		//
		public bool ValidateHierarchicalIntegrity
		{
			get
			{
				// When nothing has been stored yet, the getter returns the default, true.
				return (bool)this.Helper.GetPropertyValue(ParentSelectorField.Property_ValidateHierarchicalIntegrity, ParentSelectorField.Property_ValidateHierarchicalIntegrity_Default);
			}
			set
			{
				this.Helper.SetPropertyValue(ParentSelectorField.Property_ValidateHierarchicalIntegrity, value, false);
			}
		}
	}
}
