/*
 * Window contract: load a file path, show the window, and set its position.
 */
using System.Windows;

namespace EasyLink.Program.UI
{
    interface IEasyLinkWindow
    {
        void LoadData(string filePath);
        void Show();
        void SetPosition();
    }
}
