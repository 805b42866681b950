/*
 * Code-behind for the partition control; the constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Controls
{
    /// <summary>
    /// Interaction logic for PartitionControl.
    /// </summary>
    public partial class PartitionControl
    {
        #region Constructors and Destructors

        public PartitionControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
