/*
 * Each frame, moves this node (not the Camera child) between the two markers and turns it toward a
 * look-at point. Elapsed time sets the position, and the Camera only has to be present.
 */
using Godot;

namespace Bowling.Scripts.Camera;

/// <summary>
/// Animates the camera along a path between two markers for the 3D main menu.
/// </summary>
public partial class MenuPathCamera : Node3D
{
	[Export]
	public Camera3D Camera;

	[Export]
	public Marker3D StartMarker;
	[Export]
	public Marker3D EndMarker;

	[Export]
	public Marker3D LookAtMarker;

	[Export]
	public float CycleDuration = 12f;

	[Export]
	public bool PingPong = true;

	private float _elapsed;

	public override void _Ready()
	{
		if (Camera == null)
		{
			Camera = GetNodeOrNull<Camera3D>("Camera3D");
		}
	}
	public override void _Process(double delta)
	{
		if (Camera == null || StartMarker == null || EndMarker == null)
		{
			return;
		}
	
		_elapsed += (float)delta;
		// With CycleDuration 12 and 15 seconds elapsed, phase is 0.25. A duration of zero or less
		// keeps the node at StartMarker.
		var phase = CycleDuration > 0f ? (_elapsed % CycleDuration) / CycleDuration : 0f;
		if (PingPong)
		{
			// Triangle wave 0→1→0
			phase = phase < 0.5f ? phase * 2f : 2f - phase * 2f;
		}
	
		GlobalPosition = StartMarker.GlobalPosition.Lerp(EndMarker.GlobalPosition, phase);
	
		// Without a LookAtMarker, the node faces the midpoint between the markers.
		var lookAt = LookAtMarker != null
			? LookAtMarker.GlobalPosition
			: StartMarker.GlobalPosition.Lerp(EndMarker.GlobalPosition, 0.5f);
		LookAt(lookAt);
	}
}
