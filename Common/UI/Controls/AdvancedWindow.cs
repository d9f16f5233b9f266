using System.Windows;

namespace Common.UI.Controls
{
    /// <summary>
    /// Base window of the maker's programs
    /// </summary>
    public class AdvancedWindow : Window
    {
    }
}
