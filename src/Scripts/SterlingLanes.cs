/*
 * On ready, finds the pin setter inside the lane at ActiveLanePath and the pin setter cover next
 * to that lane, then exposes both read-only.
 */
using Bowling.Scripts.Alleys;
using static Bowling.Scripts.Core.Logger;
using Godot;


namespace Bowling.Scripts
{
	public partial class SterlingLanes : Node3D
	{
		[Export] public NodePath ActiveLanePath = new("Lanes/LanePair4/BowlingLane2");

		private PinSetter? _activePinSetter;
		private PinSetterCover? _activePinSetterCover;

		public PinSetter? ActivePinSetter => _activePinSetter;
		public PinSetterCover? ActivePinSetterCover => _activePinSetterCover;

		public override void _Ready(){
			Core.Logger.Debug("SterlingLanes scene ready");

			// With an empty path, or a lane that can't be found, both properties stay null.
			if (!ActiveLanePath.IsEmpty){
				var activeLane = GetNodeOrNull<Node3D>(ActiveLanePath);

				_activePinSetter = activeLane?.GetNodeOrNull<PinSetter>("PinSetter");
				var parent = activeLane?.GetParent();
				// The cover is looked up on the lane's parent, not on the lane itself.
				_activePinSetterCover = parent?.GetNodeOrNull<PinSetterCover>("PinSetterCover");
			}

			base._Ready();
		}
	}
}
