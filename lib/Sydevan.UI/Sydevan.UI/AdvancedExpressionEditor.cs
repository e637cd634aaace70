using System.Windows.Forms;
using DevExpress.Xpf.Editors;
using DevExpress.XtraEditors.Design;

namespace Sydevan.UI
{
    /// <summary>Edits the expression of a button editor in the expression editor.</summary>
    public static class AdvancedExpressionEditor
    {
        /// <summary>
        /// Opens the expression editor over the columns of the editor's Tag (an IDataColumnInfo), starting from its
        /// UnboundExpression; OK makes the expression the editor's value and gives true.
        /// </summary>
        public static bool Edit(ButtonEdit editor, bool forceshowadvanced, bool showunboundexpressions)
        {
            using (var form = new ExpressionEditorFormEx(editor.Tag, null))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                editor.EditValue = form.Expression;
                return true;
            }
        }
    }
}
