/*
 * A DevExpress WinForms expression editor form cut down to its expression box and a few buttons,
 * and seeded with the text held in the static InitialExpression through a custom logic class. The
 * other classes implement IDataColumnInfo to describe columns to the editor. They cover a single
 * property, a property set, a named list of properties, and an empty placeholder. The set and list
 * wrappers collect PropertyColumnInfo children through AddColumn.
 */
using DevExpress.Data;
using DevExpress.Data.ExpressionEditor;
using DevExpress.XtraEditors.Design;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace ASMS2.UI.Forms
{
    public class StandAloneExpressionEditor : ExpressionEditorFormEx
    {
        /// <summary>
        /// Static, so it is shared by every instance. It is read when CreateExpressionEditorLogic
        /// builds the logic, so set it before the editor is created.
        /// </summary>
        public static string InitialExpression;
        /// <summary>
        /// Named top-level controls that stay visible; every other top-level control with a
        /// non-blank name is hidden.
        /// </summary>
        private string[] namesToShow = new string[] { "expressionEdit", "layoutItemButton1", "layoutItemButton2", "layoutItemButton3", "plusItemButton", "layoutItemButton4" };

        /// <summary>
        /// Only the form's direct Controls are checked, not nested ones. Width is kept, while the
        /// height starts at 500 and cannot shrink below 450.
        /// </summary>
        public StandAloneExpressionEditor(DevExpress.Data.IDataColumnInfo contextInstance) : base(contextInstance, null)
        {
            // Hide stuff
            foreach (object ctrl in this.Controls)
            {
                if (ctrl != null)
                {
                    CheckIfControlIsVisible(ctrl);
                }
            }
            // Make the size smaller and start it smaller...
            MinimumSize = new System.Drawing.Size(this.Width, 450);
            this.Size = new System.Drawing.Size(this.Width, 500);
        }

        /// <summary>
        /// Same trimming as the other constructor, but only Windows Forms controls are passed to
        /// the check.
        /// </summary>
        public StandAloneExpressionEditor(object contextInstance, IDesignerHost designerHost) : base(contextInstance, designerHost)
        {
            // Hide stuff
            foreach (var ctrl in this.Controls)
            {
                if (ctrl is System.Windows.Forms.Control c)
                {
                    CheckIfControlIsVisible(c);
                }
            }
            // Make the size smaller and start it smaller...
            MinimumSize = new System.Drawing.Size(this.Width, 450);
            this.Size = new System.Drawing.Size(this.Width, 500);
        }

        protected override ExpressionEditorLogic CreateExpressionEditorLogic()
        {
            // The cast yields null if the context instance is not an IDataColumnInfo.
            return new StandAloneExpressionEditorLogic(this, this.ContextInstance as DevExpress.Data.IDataColumnInfo, InitialExpression);
        }

        /// <summary>
        /// Uses reflection so any object exposing Name and Visible can be handled. Objects lacking
        /// either property, or with a blank name, are left untouched. For example, a control named
        /// "expressionEdit" is made visible, while one named "cancelButton" is hidden.
        /// </summary>
        private void CheckIfControlIsVisible(object c)
        {
            Type type = c.GetType();
            PropertyInfo nameProperty = type.GetProperty("Name");
            PropertyInfo visibilityProperty = type.GetProperty("Visible");
            if (nameProperty != null && !string.IsNullOrWhiteSpace(nameProperty.GetValue(c, null) as string) && visibilityProperty != null)
            {
                visibilityProperty.SetValue(c, namesToShow.Contains(nameProperty.GetValue(c, null) as string), null);
            }
        }
    }

    // *********************************************************************
    // Mostly from older StandAloneExpressionEditor from 2007, simplified a bit.
    // *********************************************************************
    public class PropertyColumnInfo : IDataColumnInfo
    {
        private ASMS2.BO.Property prop;
        /// <summary>
        /// Has no setter, so UnboundExpression is always empty for a single property.
        /// </summary>
        private string expression = string.Empty;

        public PropertyColumnInfo(ASMS2.BO.Property prop)
        {
            if (prop == null)
            {
                throw new ArgumentNullException("prop");
            }
            this.prop = prop;
        }

        public override string ToString()
        {
            return prop.ToString();
        }

        public string Caption
        {
            get
            {
                return prop.GetDisplayName();
            }
        }

        public List<IDataColumnInfo> Columns
        {
            // A single property has no child columns.
            get { return null; }
        }

        public DataControllerBase Controller
        {
            get { return null; }
        }

        public string FieldName
        {
            // The editor field name is the database column name, while Name is the property name.
            get { return prop.DBColumnName; }
        }

        public Type FieldType
        {
            get { return prop.NetType; }
        }

        public string Name
        {
            get { return prop.Name; }
        }

        public string UnboundExpression
        {
            get { return expression; }
        }
    }
    // *********************************************************************
    // Ref: http://supportcenter.devexpress.com/ticket/details/t293467/nullreferenceexception
    // *********************************************************************
    public class EmptyColumnInfo : IDataColumnInfo
    {
        /// <summary>
        /// Shared instance, so callers need not allocate their own placeholder.
        /// </summary>
        public static readonly IDataColumnInfo Default = new EmptyColumnInfo();

        public string Caption
        {
            get { return "Empty"; }
        }

        public List<IDataColumnInfo> Columns
        {
            // Returns a new empty list on each call rather than null.
            get { return Enumerable.Empty<IDataColumnInfo>().ToList(); }
        }

        public DataControllerBase Controller
        {
            get { return null; }
        }

        public string FieldName
        {
            get { return "Empty"; }
        }

        public Type FieldType
        {
            get { return typeof(object); }
        }

        public string Name
        {
            get { return "Empty"; }
        }

        public string UnboundExpression
        {
            get { return string.Empty; }
        }
    }

    // *********************************************************************
    // This is wrapping the property set
    public class PropertySetColumnInfo : IDataColumnInfo
    {
        private ASMS2.BO.PropertySet pset;
        private string expression = string.Empty;
        /// <summary>
        /// Filled only through AddColumn and returned as-is by Columns, so callers can also change
        /// it through that getter.
        /// </summary>
        private List<IDataColumnInfo> columns = new List<IDataColumnInfo>();

        public PropertySetColumnInfo(ASMS2.BO.PropertySet pset)
        {
            if (pset == null)
            {
                throw new ArgumentNullException("pset");
            }
            this.pset = pset;
        }

        public override string ToString()
        {
            return pset.ToString();
        }

        // This method adds a column for the property to the
        // collection that is returned from the Columns property.
        public void AddColumn(ASMS2.BO.Property prop)
        {
            // Null properties are ignored instead of raising an error.
            if (prop == null)
            {
                return;
            }
            columns.Add(new PropertyColumnInfo(prop));
        }

        public string Caption
        {
            get
            {
                // Caption, FieldName and Name all return the set's name.
                return pset.Name;
            }
        }

        public List<IDataColumnInfo> Columns
        {
            get { return columns; }
        }

        public DataControllerBase Controller
        {
            get { return null; }
        }

        public string FieldName
        {
            get { return pset.Name; }
        }

        public Type FieldType
        {
            get { return typeof(object); }
        }

        public string Name
        {
            get { return pset.Name; }
        }

        public string UnboundExpression
        {
            get { return expression; }
        }
    }

    // *********************************************************************
    // This class represents a list of property columns.
    public class PropertyListColumnInfo : IDataColumnInfo
    {
        private string caption;
        private List<IDataColumnInfo> columns = new List<IDataColumnInfo>();
        private string expression = string.Empty;

        // The name is provided as a parameter in the constructor.
        public PropertyListColumnInfo(string caption)
        {
            // The caption doubles as FieldName, Name and ToString.
            this.caption = caption;
        }

        public override string ToString()
        {
            return caption;
        }

        public string Caption
        {
            get
            {
                return caption;
            }
        }

        // This method adds a column for the property to the
        // collection that is returned from the Columns property.
        public void AddColumn(ASMS2.BO.Property prop)
        {
            if (prop == null)
            {
                return;
            }
            columns.Add(new PropertyColumnInfo(prop));
        }

        //An implementation of the List of columns within a collection.
        public List<IDataColumnInfo> Columns
        {
            get
            {
                return columns;
            }
        }

        // Provides the link to the data contoller. For internal collections
        // it should return null.
        public DataControllerBase Controller
        {
            get { return null; }
        }

        public string FieldName
        {
            get { return caption; }
        }

        // The data type of the field.
        public Type FieldType
        {
            get { return typeof(object); }
        }

        // The name of the field.
        public string Name
        {
            get { return caption; }
        }

        // Unbound expression for the field (in the unbound column).
        public string UnboundExpression
        {
            get { return expression; }
            // Unlike the other wrappers, this class lets its expression be set.
            set { expression = value; }
        }
    }
    // *********************************************************************

    internal class StandAloneExpressionEditorLogic : ExpressionEditorLogicEx
    {
        private string InitialExpression = string.Empty;

        public StandAloneExpressionEditorLogic(IExpressionEditor editor, IDataColumnInfo columnInfo, string InitialExpression) : base(editor, columnInfo)
        {
            // The parameter shares the field's name, so this. is needed to assign the field.
            this.InitialExpression = InitialExpression;
        }

        /// <summary>
        /// Supplies the stored expression as the editor's starting text, in place of whatever the
        /// base logic would produce.
        /// </summary>
        protected override string GetExpressionMemoEditText()
        {
            return InitialExpression;
        }
    }
}
