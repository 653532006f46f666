/*
 * Multiple-value field control that inherits all its behavior from
 * CommonMultipleLookupFieldControl.
 */
using Microsoft.SharePoint;
using Jaldevex.ParentSelectorCommon;

namespace Jaldevex.ParentSelector
{
	public class ParentMultipleSelectorFieldControl : CommonMultipleLookupFieldControl
	{
	}
}
