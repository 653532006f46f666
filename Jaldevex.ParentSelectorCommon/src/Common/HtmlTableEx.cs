/*
 * Builds an HTML table already filled with a grid of empty cells, the same number in each row.
 */
using System.Web.UI.HtmlControls;

namespace Jaldevex.ParentSelectorCommon.Common
{
    /// <summary>
    /// A table made with its rows and cells.
    /// </summary>
    public class HtmlTableEx : HtmlTable
    {
        /// <summary>
        /// Rows 2 and cells 3 give six cells; a count of zero or less adds none.
        /// </summary>
        public HtmlTableEx(int rows, int cells)
        {
            for (int i = 0; i < rows; i++)
            {
                HtmlTableRow row = new HtmlTableRow();
                for (int j = 0; j < cells; j++)
                {
                    row.Cells.Add(new HtmlTableCell());
                }
                Rows.Add(row);
            }
        }
    }
}
