/*
 * Code-behind for the EULA control. It loads its XAML and exposes a PageHeaderStyle dependency
 * property, holding a Style, that markup can set or bind.
 */
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling;
using Torritix.RALVORIA.ImageUploader.Client.Core.Logging;
using Torritix.RALVORIA.ImageUploader.Client.ViewModels;
using Environment = System.Environment;

namespace Torritix.RALVORIA.ImageUploader.Client.Controls
{
    /// <summary>
    /// Interaction logic for EULAControl.
    /// </summary>
    public partial class EULAControl
    {
        #region Public Properties

        /// <summary>
        /// Registered with no metadata, so PageHeaderStyle reads null until markup or a binding
        /// supplies a Style.
        /// </summary>
        public static DependencyProperty PageHeaderStyleProperty =
           DependencyProperty.Register("PageHeaderStyle",
           typeof(Style), typeof(EULAControl));
        public Style PageHeaderStyle
        {
            get { return (Style)GetValue(PageHeaderStyleProperty); }
            set { SetValue(PageHeaderStyleProperty, value); }
        }

        #endregion

        #region Constructors and Destructors

        public EULAControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
