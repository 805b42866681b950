/*
 * Status bar user control with no logic of its own; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Controls
{
    /// <summary>
    /// Interaction logic for CustomStatusBar.xaml
    /// </summary>
    public partial class CustomStatusBar : UserControl
    {
        public CustomStatusBar()
        {
            InitializeComponent();
        }
    }
}
