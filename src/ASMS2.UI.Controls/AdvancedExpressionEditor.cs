using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Xpf.Editors;
using ASMS2.UI.Forms;

namespace ASMS2.UI.Controls
{
    /// <summary>Edits the expression of a button editor in the expression editor, over the columns its Tag describes.</summary>
    public static class AdvancedExpressionEditor
    {
        /// <summary>True when the editor's value became the expression built (OK).</summary>
        public static bool Edit(ButtonEdit editor, bool forceshowadvanced, bool showunboundexpressions)
        {
            StandAloneExpressionEditor.InitialExpression = editor.EditValue as string;
            using var form = new StandAloneExpressionEditor(editor.Tag as IDataColumnInfo ?? EmptyColumnInfo.Default);
            if (form.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            editor.EditValue = form.Expression;
            return true;
        }
    }
}
