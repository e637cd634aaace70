/*
 * Column-settings counterpart of LookUpSearchEdit. Registering the pair with the editor settings
 * provider lets grids build a LookUpSearchEdit from these settings, and AssignToEditCore passes
 * IsDefaultEditor on to that editor.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using System.Windows;

namespace ASMS2.UI.Controls

{
	public class LookUpSearchEditSettings : LookUpEditSettings
	{
		public static readonly DependencyProperty IsDefaultEditorProperty;
		static LookUpSearchEditSettings()
		{
			IsDefaultEditorProperty = DependencyProperty.Register("IsDefaultEditor", typeof(bool), typeof(LookUpSearchEditSettings));
			// Both this class and LookUpSearchEdit call RegisterEditor from their static
			// constructors, so the pair is registered whichever type is used first.
			RegisterEditor();
		}
		public static void RegisterEditor()
		{
			EditorSettingsProvider.Default.RegisterUserEditor(typeof(LookUpSearchEdit), typeof(LookUpSearchEditSettings),
				() => { return new LookUpSearchEdit(); }, () => { return new LookUpSearchEditSettings(); });
		}

		public bool IsDefaultEditor
		{
			get { return (bool)GetValue(IsDefaultEditorProperty); }
			set { SetValue(IsDefaultEditorProperty, value); }
		}
		protected override void AssignToEditCore(IBaseEdit edit)
		{
			base.AssignToEditCore(edit);
			var editor = edit as LookUpSearchEdit;
			// Other editor types receive only the base settings.
			if (editor == null) return;

			SetValueFromSettings(IsDefaultEditorProperty, () => editor.IsDefaultEditor = IsDefaultEditor);
		}

		public LookUpSearchEditSettings()
		{
			DisplayMember = "Name";
			ValueMember = "Id";
		}


	}
}
