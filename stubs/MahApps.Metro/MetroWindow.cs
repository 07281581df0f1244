/*
 * Stand-in for MahApps.Metro (no package registry here serves it): a plain WPF window with the
 * members the Portal uses. It draws the standard window chrome, not the Metro style; its
 * background and a one-pixel accent border come from the theme dictionary's brushes.
 */
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/controls", "mah")]

namespace MahApps.Metro.Controls;

/// <summary>
/// How a window picks a frame of a multi-frame icon.
/// </summary>
public enum MultiFrameImageMode
{
    ScaleDownLargerFrame,
    NoScaleSmallerFrame
}

public class MetroWindow : Window
{
    public MetroWindow()
    {
        SetResourceReference(BackgroundProperty, "MahApps.Brushes.ThemeBackground");
        SetResourceReference(BorderBrushProperty, "MahApps.Brushes.Accent");
        BorderThickness = new Thickness(1);
    }

    public MultiFrameImageMode IconScalingMode { get; set; }
}
