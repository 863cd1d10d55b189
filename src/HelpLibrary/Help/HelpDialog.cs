/*
 * About box: the product, version and description of the assembly it is given.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ElectronicAssyApps.HelpLibrary.Help
{
    public class HelpDialog : Window
    {
        public HelpDialog(Assembly assembly)
        {
            AssemblyName name = assembly.GetName();
            // Falls back to the assembly's simple name when it has no product attribute; a missing
            // description just leaves the last line empty.
            string product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? name.Name;
            string description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description ?? "";

            Title = "About " + product;
            // The window sizes itself to the text block rather than to a default window size.
            SizeToContent = SizeToContent.WidthAndHeight;
            // The version comes from the assembly name, and a blank line separates it from the
            // description.
            Content = new TextBlock
            {
                Margin = new Thickness(12),
                Text = $"{product}\nVersion {name.Version}\n\n{description}"
            };
        }
    }
}
