/*
 * View model (data context) of the main window.
 */
namespace Portal.Models;

public class MainWindowViewModel(bool techMode)
{
    public bool TechMode { get; } = techMode;
}
