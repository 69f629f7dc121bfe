using Godot;

namespace Bowling.Scripts.Camera;

/// <summary>
/// Perspective state for viewing scores. Optionally returns to another state
/// after a specified duration.
/// </summary>
public partial class ScoreViewCameraState : CameraState
{
	/// <summary>
	/// Duration in seconds to stay in this state before auto-returning.
	/// Set to 0 to disable auto-return (manual exit only).
	/// </summary>
	[Export]
	public float AutoReturnDelay = 0f;

	/// <summary>
	/// State name to return to after AutoReturnDelay expires. If empty, stays in state until manually changed.
	/// </summary>
	[Export]
	public string ReturnToState = "";

	private float _timeInState = 0f;

	public override void EnterState()
	{
		base.EnterState();
		// Resetting here gives each entry a full AutoReturnDelay, even after an earlier visit.
		_timeInState = 0f;
	}

	public override void _Process(double delta)
	{
		if (CameraController == null) return;

		// Handle auto-return timer
		if (AutoReturnDelay > 0f && !string.IsNullOrEmpty(ReturnToState))
		{
			_timeInState += (float)delta;
			// Waiting for IsTransitioning to clear means the switch happens on a later frame
			// rather than cutting into a running transition. The timer keeps counting meanwhile.
			if (_timeInState >= AutoReturnDelay && !CameraController.IsTransitioning)
			{
				StateMachine?.ChangeState(ReturnToState);
			}
		}
	}
}
