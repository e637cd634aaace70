/*
 * Shows an editor, built by CreateEditor from the rules of the given completion, inside a grid of
 * fixed height 200, and binds the editor to that completion.
 */
using System.Windows;
using System.Windows.Controls;
using Sydevan.Asms2.Reservations;
using Sydevan.Data.Business;

using System.Linq.Expressions;
using Sydevan.UI;
using Sydevan.Asms2.Localization;

namespace ASMS2.UI.Controls
{
    /// <summary>
    /// Shows an editor for a project completion.
    /// </summary>
    public class ProjectCompletionControl : UserControl
    {
        public Grid Grid { get; }
        public Sydevan.UI.BusinessEntityEditor Editor { get; }

        public ProjectCompletionControl(ProjectCompletion completion)
        {
           
            Grid = new Grid();

            Editor = BusinessEntityEditor.CreateEditor(Context.GetRules(completion), false, true);
            
            Content = Grid;
            Grid.Children.Add(Editor);

            Height = 200;
            // Setting DataContext binds the editor to the completion passed in.
            Editor.DataContext = completion;
            
            
        }

       
       
  
    }
}
