using Godot;
using System;

namespace Bowling.Scripts.Alleys
{
    /// <summary>
    /// Controls two roll indicator lights on the foul line.
    /// By default only the first roll light is lit.
    /// Set CurrentRoll = 2 in the editor to light both lights.
    /// </summary>
    [Tool]
    public partial class RollIndicatorLight : Node3D
    {
        private const string LitMatPath   = "res://assets/materials/lights/RollLightLitMat.tres";
        private const string UnlitMatPath = "res://assets/materials/lights/RollLightUnlitMat.tres";

        private MeshInstance3D _firstRollLight;
        private MeshInstance3D _secondRollLight;
        private Material _litMat;
        private Material _unlitMat;
        private int _currentRoll = 1;

        /// <summary>1 = first roll active, 2 = both lights active.</summary>
        [Export(PropertyHint.Range, "1,2")]
        public int CurrentRoll
        {
            get => _currentRoll;
            set
            {
                // Clamped so a scripted or out-of-range value (0, 3, -1) still maps to a valid
                // roll; the inspector range hint alone does not stop code from setting it.
                _currentRoll = Mathf.Clamp(value, 1, 2);
                // The setter can run before _Ready, when the lights are still null; UpdateLights
                // skips them and _Ready repaints later.
                UpdateLights();
            }
        }

        public override void _Ready()
        {
            _firstRollLight  = GetNodeOrNull<MeshInstance3D>("FirstRollLight");
            _secondRollLight = GetNodeOrNull<MeshInstance3D>("SecondRollLight");
            _litMat          = GD.Load<Material>(LitMatPath);
            _unlitMat        = GD.Load<Material>(UnlitMatPath);
            // Repaint after loading, since any CurrentRoll set before the scene tree was ready
            // found no nodes.
            UpdateLights();
        }

        private void UpdateLights()
        {
            // The first light is always lit whatever the roll, so only the second light reflects
            // CurrentRoll.
            if (_firstRollLight != null)
                _firstRollLight.SetSurfaceOverrideMaterial(0, _litMat);

            if (_secondRollLight != null)
                _secondRollLight.SetSurfaceOverrideMaterial(0, _currentRoll == 2 ? _litMat : _unlitMat);
        }
    }
}
