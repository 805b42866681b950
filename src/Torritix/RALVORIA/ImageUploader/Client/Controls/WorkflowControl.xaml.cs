/*
 * Code-behind for the workflow control. It loads its XAML and offers a PageHeaderStyle dependency
 * property of type Style, registered the same way as the one on EULAControl.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling;
using Torritix.RALVORIA.ImageUploader.Client.ViewModels;

namespace Torritix.RALVORIA.ImageUploader.Client.Controls
{
    /// <summary>
    /// Interaction logic for WorkflowControl.
    /// </summary>
    public partial class WorkflowControl
    {
        #region Public Properties

        /// <summary>
        /// There is no metadata or default value, so the property reads null until a Style is set
        /// or bound.
        /// </summary>
        public static DependencyProperty PageHeaderStyleProperty =
           DependencyProperty.Register("PageHeaderStyle",
           typeof(Style), typeof(WorkflowControl));
        public Style PageHeaderStyle
        {
            get { return (Style)GetValue(PageHeaderStyleProperty); }
            set { SetValue(PageHeaderStyleProperty, value); }
        }
        #endregion

        #region Constructors and Destructors

        public WorkflowControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
