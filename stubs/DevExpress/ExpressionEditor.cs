// Stand-in for DevExpress's expression editor (DevExpress.Data, DevExpress.Data.ExpressionEditor, DevExpress.XtraEditors.Design):
// a Windows Forms dialog that lists the columns of its context and the registered functions beside the expression text.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Data.ExpressionEditor;
using DevExpress.Data.Filtering;

namespace DevExpress.Data.Filtering
{
    public enum FunctionCategory
    {
        Conversion,
        Custom,
        DateTime,
        Math
    }

    /// <summary>A registered function that the expression editor lists, with its description and operand counts.</summary>
    public interface ICustomFunctionOperatorBrowsable : ICustomFunctionOperator
    {
        FunctionCategory Category { get; }

        string Description { get; }

        int MaxOperandCount { get; }

        int MinOperandCount { get; }

        bool IsValidOperandCount(int count);

        bool IsValidOperandType(int operandIndex, int operandCount, Type type);
    }
}

namespace DevExpress.Data
{
    /// <summary>
    /// Empty in this stub, unlike DevExpress, whose DataControllerBase carries the data
    /// controller's members.
    /// </summary>
    public abstract class DataControllerBase
    {
    }

    /// <summary>A column (or a list of columns) that expressions can name.</summary>
    public interface IDataColumnInfo
    {
        string Caption { get; }

        List<IDataColumnInfo> Columns { get; }

        DataControllerBase Controller { get; }

        string FieldName { get; }

        Type FieldType { get; }

        string Name { get; }

        string UnboundExpression { get; }
    }
}

namespace DevExpress.Data.ExpressionEditor
{
    public interface IExpressionEditor
    {
        string Expression { get; set; }
    }

    /// <summary>What the editor offers for a context: its columns, the registered functions and the starting text.</summary>
    public class ExpressionEditorLogic
    {
        private readonly IExpressionEditor mEditor;

        public ExpressionEditorLogic(IExpressionEditor editor, IDataColumnInfo columnInfo)
        {
            mEditor = editor;
            ColumnInfo = columnInfo;
        }

        public IDataColumnInfo ColumnInfo { get; }

        public IEnumerable<IDataColumnInfo> GetColumns()
        {
            return ColumnInfo?.Columns ?? Enumerable.Empty<IDataColumnInfo>();
        }

        public IEnumerable<ICustomFunctionOperator> GetFunctions()
        {
            // Only the registered custom functions are listed here, sorted by name, unlike the
            // DevExpress editor, which also offers its built-in functions.
            return CriteriaOperator.GetCustomFunctions().OrderBy(x => x.Name);
        }

        public void Initialize()
        {
            mEditor.Expression = GetExpressionMemoEditText();
        }

        protected virtual string GetExpressionMemoEditText()
        {
            return ColumnInfo?.UnboundExpression ?? "";
        }
    }

    public class ExpressionEditorLogicEx : ExpressionEditorLogic
    {
        public ExpressionEditorLogicEx(IExpressionEditor editor, IDataColumnInfo columnInfo) : base(editor, columnInfo)
        {
        }
    }
}

namespace DevExpress.XtraEditors.Design
{
    /// <summary>
    /// The expression editor dialog: double-clicking a column or a function inserts it at the caret;
    /// after OK, Expression holds the text that was built.
    /// </summary>
    public class ExpressionEditorFormEx : Form, IExpressionEditor
    {
        private readonly TextBox mExpressionEdit = new TextBox { Name = "expressionEdit", Multiline = true, Dock = DockStyle.Fill };

        public ExpressionEditorFormEx(object contextInstance, IDesignerHost designerHost)
        {
            ContextInstance = contextInstance;
            Text = "Expression Editor";
            Width = 700;
            Height = 500;
            StartPosition = FormStartPosition.CenterParent;
            ExpressionEditorLogic logic = CreateExpressionEditorLogic();
            var columns = new ListBox { Dock = DockStyle.Left, Width = 200, DisplayMember = nameof(IDataColumnInfo.Caption) };
            columns.Items.AddRange(logic.GetColumns().ToArray());
            columns.DoubleClick += (sender, e) => Insert("[" + (columns.SelectedItem as IDataColumnInfo)?.FieldName + "]");
            var functions = new ListBox { Dock = DockStyle.Right, Width = 200, DisplayMember = nameof(ICustomFunctionOperator.Name) };
            functions.Items.AddRange(logic.GetFunctions().ToArray());
            functions.DoubleClick += (sender, e) => Insert((functions.SelectedItem as ICustomFunctionOperator)?.Name + "(");
            var description = new Label { Dock = DockStyle.Bottom, Height = 40 };
            functions.SelectedIndexChanged += (sender, e) => description.Text = (functions.SelectedItem as ICustomFunctionOperatorBrowsable)?.Description;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { mExpressionEdit, columns, functions, description, buttons });
            logic.Initialize();
        }

        public object ContextInstance { get; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Expression
        {
            get { return mExpressionEdit.Text; }
            set { mExpressionEdit.Text = value; }
        }

        protected virtual ExpressionEditorLogic CreateExpressionEditorLogic()
        {
            return new ExpressionEditorLogicEx(this, ContextInstance as IDataColumnInfo);
        }

        private void Insert(string text)
        {
            mExpressionEdit.SelectedText = text;
            mExpressionEdit.Focus();
        }
    }
}
