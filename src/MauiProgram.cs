/*
 * Builds the MAUI app: the builder takes App as its application class and has SkiaSharp added
 * before Build runs.
 */
using SkiaSharp.Views.Maui.Controls.Hosting;

namespace Bowling;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseSkiaSharp();
        return builder.Build();
    }
}
