/*
 * Code-behind for the user guide page, whose constructor only calls InitializeComponent to build
 * the XAML-defined content.
 */
namespace Bowling;

public partial class UserGuidePage : ContentPage
{
    public UserGuidePage()
    {
        InitializeComponent();
    }
}
