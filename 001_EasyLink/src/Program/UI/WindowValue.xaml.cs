using System.Windows;

namespace EasyLink.Program.UI
{
    /// <summary>
    /// Small borderless window that follows the mouse and shows the line, point and value under
    /// the cursor (names in label11..label14, values in label21..label24).
    /// </summary>
    public partial class WindowValue : Window
    {
        public WindowValue()
        {
            InitializeComponent();
        }
    }
}
