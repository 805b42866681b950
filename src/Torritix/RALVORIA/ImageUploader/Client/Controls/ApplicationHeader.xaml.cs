/*
 * Header control whose HeaderText is a dependency property registered as "HeaderText". Assigning
 * it through the CLR property also writes the text into the DocumentTitle element.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Controls
{
    /// <summary>
    /// Interaction logic for ApplicationHeader.xaml
    /// </summary>
    public partial class ApplicationHeader
    {
        public static DependencyProperty HeaderTextDependencyProperty =
            DependencyProperty.Register("HeaderText", typeof(string), typeof(ApplicationHeader));

        public string HeaderText
        {
            get { return GetValue(HeaderTextDependencyProperty) as string; }
            // Bindings and animations change the value through the property system without calling
            // this setter, so DocumentTitle follows only assignments made through HeaderText in
            // code.
            set
            {
                SetValue(HeaderTextDependencyProperty, value);
                DocumentTitle.Text = value;
            }
        }

        public ApplicationHeader()
        {
            InitializeComponent();
        }
    }
}
