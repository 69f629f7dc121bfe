/*
 * Loads the game settings from the default directory, shows them in the page's controls and builds
 * one editor block per player lane, each with a name entry and a ball-weight slider. Every control
 * handler writes its new value into the shared _settings object and then calls Persist, which
 * clamps and saves the whole object. The _suppress flag lets code set control values without those
 * handlers running. The navigation buttons persist first, and New Game also raises
 * MainPage.PendingNewGame before going back.
 */
using Bowling.Game.Settings;

namespace Bowling;

public partial class SettingsPage : ContentPage
{
    private readonly GameSettings _settings;
    /// <summary>
    /// While true, every change handler returns at once, so values set by code are neither written
    /// back nor saved.
    /// </summary>
    private bool _suppress;
    private readonly List<Entry> _nameEntries = new();
    private readonly List<Slider> _weightSliders = new();
    private readonly List<Label> _weightLabels = new();

    public SettingsPage()
    {
        InitializeComponent();

        _settings = GameSettings.Load(GameSettings.DefaultDirectory());

        // Setting the stepper and the switches raises their change events, and without suppression
        // each one would save during construction.
        _suppress = true;
        PlayerStepper.Value = _settings.PlayerCount;
        PlayerCountLabel.Text = _settings.PlayerCount.ToString();
        SoundSwitch.IsToggled = _settings.SoundEnabled;
        HapticsSwitch.IsToggled = _settings.HapticsEnabled;

        RebuildPlayerEditors();
        _suppress = false;
    }

    private void RebuildPlayerEditors()
    {
        PlayerList.Children.Clear();
        _nameEntries.Clear();
        _weightSliders.Clear();
        _weightLabels.Clear();
        // The loop below indexes Players for every lane up to PlayerCount, and Clamp runs first.
        _settings.Clamp();

        for (var i = 0; i < _settings.PlayerCount; i++)
        {
            // This is a per-iteration copy, so each handler keeps its own lane number; a handler
            // capturing i directly would see the loop's final value.
            var index = i;
            var player = _settings.Players[i];

            var block = new VerticalStackLayout { Spacing = 6 };
            block.Add(new Label
            {
                Text = $"Lane {i + 1}",
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                TextColor = Color.FromArgb("#D4A574"),
            });

            var nameEntry = new Entry
            {
                Text = player.Name,
                Placeholder = $"Player {i + 1}",
                MaxLength = 16,
            };
            nameEntry.TextChanged += (_, e) =>
            {
                if (_suppress) return;
                // A null text is stored as an empty name.
                _settings.Players[index].Name = e.NewTextValue ?? "";
                Persist();
            };
            _nameEntries.Add(nameEntry);
            block.Add(nameEntry);

            var weightRow = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                },
            };
            var weightLabel = new Label
            {
                Text = $"{player.BallWeightLbs} lb",
                FontSize = 16,
                TextColor = Color.FromArgb("#FFD166"),
            };
            Grid.SetColumn(weightLabel, 1);
            weightRow.Add(new Label { Text = "Ball weight", VerticalOptions = LayoutOptions.Center });
            weightRow.Add(weightLabel);
            block.Add(weightRow);

            var weightSlider = new Slider
            {
                Minimum = 6,
                Maximum = 16,
                Value = player.BallWeightLbs,
            };
            weightSlider.ValueChanged += (_, e) =>
            {
                if (_suppress) return;
                // The slider reports a double between 6 and 16 that is rounded to whole pounds, so
                // 11.6 is stored and shown as 12 lb.
                var lbs = (int)Math.Round(e.NewValue);
                _settings.Players[index].BallWeightLbs = lbs;
                weightLabel.Text = $"{lbs} lb";
                Persist();
            };
            _weightSliders.Add(weightSlider);
            _weightLabels.Add(weightLabel);
            block.Add(weightSlider);

            PlayerList.Children.Add(block);
        }
    }

    private void OnPlayerCountChanged(object? sender, ValueChangedEventArgs e)
    {
        if (_suppress) return;
        // The value is saved before the editors are rebuilt, so the rebuild reads the stored
        // count.
        _settings.PlayerCount = (int)Math.Round(e.NewValue);
        PlayerCountLabel.Text = _settings.PlayerCount.ToString();
        Persist();

        // The previous flag is restored rather than forced to false, so the handler leaves
        // suppression as it found it.
        var wasSuppressed = _suppress;
        _suppress = true;
        RebuildPlayerEditors();
        _suppress = wasSuppressed;
    }

    private void OnSoundToggled(object? sender, ToggledEventArgs e)
    {
        if (_suppress) return;
        _settings.SoundEnabled = e.Value;
        Persist();
    }

    private void OnHapticsToggled(object? sender, ToggledEventArgs e)
    {
        if (_suppress) return;
        _settings.HapticsEnabled = e.Value;
        Persist();
    }

    private async void OnUserGuideClicked(object? sender, EventArgs e)
    {
        Persist();
        await Shell.Current.GoToAsync(nameof(UserGuidePage));
    }

    private async void OnBackClicked(object? sender, EventArgs e)
    {
        Persist();
        await Shell.Current.GoToAsync("..");
    }

    private async void OnNewGameClicked(object? sender, EventArgs e)
    {
        Persist();
        // This static flag is raised before navigating back.
        MainPage.PendingNewGame = true;
        await Shell.Current.GoToAsync("..");
    }

    /// <summary>
    /// Every edit and every navigation ends here, so only clamped values are written to disk.
    /// </summary>
    private void Persist()
    {
        _settings.Clamp();
        _settings.Save(GameSettings.DefaultDirectory());
    }
}
