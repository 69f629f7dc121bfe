using Godot;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Camera;

/// <summary>
/// Camera state that follows the ball using offset-based positioning.
/// Camera position is calculated as: ball position + offset based on movement direction.
/// </summary>
public partial class BallActionCameraState : CameraState
{
	// === Follow Target ===

	[ExportCategory("Follow Target")]
	[Export] public Node3D FollowTarget;

	// === Follow Settings ===

	[ExportCategory("Follow Settings")]
	[Export] public float FollowDistance = 3.0f;      // Distance behind ball along travel axis
	[Export] public float SideOffset = 0.0f;          // Lateral offset from ball
	[Export] public float HeightOffset = 1.5f;        // Height above ball

	// === Lane Limits ===

	[ExportCategory("Lane Limits")]
	[Export] public float MaxCameraZ = -7.0f;         // Camera cannot go past this Z position
	[Export] public float MinVelocityThreshold = 0.5f; // Ignore very slow movements for direction calc

	// === Transition ===

	[ExportCategory("Transition")]
	[Export] public bool SlideIntoPosition = true;    // Use smooth transition when entering state
	[Export] public float SlideInDuration = 0.5f;     // Duration of the initial slide
	[Export] public float PositionSmoothing = 5.0f;   // How quickly camera moves to target position
	[Export] public float RotationSmoothing = 8.0f;   // How quickly camera looks at target

	// === Follow Behavior ===

	[ExportCategory("Follow Behavior")]
	[Export] public bool UseVelocityDirection = true; // Calculate position from ball's velocity direction
	[Export] public Vector3 FixedFollowDirection = Vector3.Forward; // Direction to follow from if not using velocity

	// === Headpin Transition ===

	[Export] public Node3D LookAtTarget;              // Fixed target for camera to watch (e.g., pin area)
	[Export] public Node3D HeadpinLookAt;             // Headpin node to look at when ball leaves
	[Export] public float PinAreaZ;                   // Z position where camera switches from ball-follow to headpin
	[Export] public float HeadpinViewDistance = 2.0f; // Distance in front of headpin to position camera
	[Export] public float HeadpinViewHeight = 0.5f;   // Height above headpin for camera

	// State tracking
	private Vector3 _currentFollowDirection;
	private bool _isInitialTransition = true;
	private bool _switchedToHeadpin = false;
	private float _transitionTimer = 0.0f;

	/// <summary>
	/// Enter this camera state.
	/// </summary>
	public override void EnterState()
	{
		Logger.Info($"{StateOwner?.Name ?? "Unknown"} entering {GetType().Name} state");

		// Without a slide, the camera snaps into place once below and then goes straight to normal
		// smoothing.
		_isInitialTransition = SlideIntoPosition;
		_transitionTimer = 0.0f;
		_switchedToHeadpin = false;

		// Initialize follow direction from fixed direction
		_currentFollowDirection = FixedFollowDirection.Normalized();

		// Check if we have a follow target
		if (FollowTarget == null)
		{
			Logger.Warning("BallActionCameraState: No follow target assigned!");
			return;
		}

		// If using velocity, check the ball's current velocity
		if (UseVelocityDirection)
		{
			var rigidBody = FollowTarget as RigidBody3D;
			if (rigidBody != null)
			{
				var velocity = rigidBody.LinearVelocity;
				if (velocity.LengthSquared() > MinVelocityThreshold * MinVelocityThreshold)
				{
					var horizontalVelocity = new Vector3(velocity.X, 0, velocity.Z);
					// This skips mostly vertical motion, where the horizontal part is too small to
					// give a stable direction.
					if (horizontalVelocity.LengthSquared() > 0.01f)
					{
						_currentFollowDirection = horizontalVelocity.Normalized();
					}
				}
			}
		}

		// If not doing slide transition, snap to position immediately
		if (!SlideIntoPosition && CameraController != null)
		{
			SnapToFollowPosition();
			_isInitialTransition = false;
		}
	}
	
	public override void ExitState()
	{
		base.ExitState();
	}

	/// <summary>
	/// Update camera position to follow the ball.
	/// Switches to headpin view when ball is in pin area.
	/// </summary>
	public override void _Process(double delta)
	{
		if (CameraController == null)
		{
			return;
		}

		// Check for ball becoming invalid (knocked off lane) - immediate switch
		if (!_switchedToHeadpin)
		{
			// A ball that has been freed, or that was never assigned, drops straight into the
			// headpin view instead of freezing the camera.
			if (FollowTarget == null || !GodotObject.IsInstanceValid(FollowTarget))
			{
				SwitchToHeadpinView();
			}
		}

		// Periodic check for pin area based on Z position (backup check)
		if (!_switchedToHeadpin && FollowTarget != null && GodotObject.IsInstanceValid(FollowTarget))
		{
			float ballZ = FollowTarget.GlobalPosition.Z;
			// The lane runs toward negative Z, so the pin area is reached when Z is at or below
			// PinAreaZ. PinAreaZ has no default and is 0 unless it is set.
			if (ballZ <= PinAreaZ)
			{
				SwitchToHeadpinView();
			}
		}

		// Headpin view mode
		if (_switchedToHeadpin)
		{
			if (HeadpinLookAt != null && GodotObject.IsInstanceValid(HeadpinLookAt))
			{
				float fDelta = (float)delta;
				Vector3 headpinPos = HeadpinLookAt.GlobalPosition;

				// Camera positioned in front of headpin (toward ball)
				Vector3 targetCameraPos = new(
					headpinPos.X,
					headpinPos.Y + HeadpinViewHeight,
					headpinPos.Z + HeadpinViewDistance
				);

				// Calculate rotation to look at headpin
				float factor = 1.0f - Mathf.Exp(-PositionSmoothing * fDelta);
				float rotationFactor = 1.0f - Mathf.Exp(-RotationSmoothing * fDelta);
				CameraController.GlobalPosition = CameraController.GlobalPosition.Lerp(targetCameraPos, factor);
				// The look rotation is taken from the camera's current smoothed position, not from
				// the target position, so the view stays on the headpin while the camera is still
				// moving.
				Vector3 targetRotation = CalculateLookRotationFromPosition(CameraController.GlobalPosition, headpinPos);
				CameraController.GlobalRotation = LerpRotation(CameraController.GlobalRotation, targetRotation, rotationFactor);
			}

			return;
		}

		if (FollowTarget == null || !GodotObject.IsInstanceValid(FollowTarget))
		{
			return;
		}

		float delta_f = (float)delta;

		// Update follow direction based on ball velocity
		UpdateFollowDirection(delta_f);

		// Calculate target camera position
		Vector3 targetPosition = CalculateTargetPosition();

		// Calculate target rotation (look at ball)
		Vector3 targetRotation_euler = CalculateLookRotation(targetPosition);

		// Handle initial transition slide
		if (_isInitialTransition)
		{
			_transitionTimer += delta_f;
			// Progress is measured from the camera's pose on each frame, not from where it began
			// the slide, so the ease curve compounds with the per-frame lerp. With SlideInDuration
			// 0.5, the slide ends once 0.5 s have passed and the eased value reaches 1.
			float transitionProgress = Mathf.Clamp(_transitionTimer / SlideInDuration, 0.0f, 1.0f);

			// Ease out the transition
			float easedProgress = EaseOutCubic(transitionProgress);

			// Lerp position and rotation based on progress
			CameraController.GlobalPosition = CameraController.GlobalPosition.Lerp(targetPosition, easedProgress);
			CameraController.GlobalRotation = LerpRotation(
				CameraController.GlobalRotation,
				targetRotation_euler,
				easedProgress
			);

			// The slide ends only when the clamped progress reaches exactly 1, so the camera sits
			// on the target on the frame it hands over to normal smoothing.
			if (easedProgress >= 1.0f)
			{
				_isInitialTransition = false;
			}
		}
		else
		{
			// Normal smooth follow using lerp with exponential smoothing
			float positionFactor = 1.0f - Mathf.Exp(-PositionSmoothing * delta_f);
			float rotationFactor = 1.0f - Mathf.Exp(-RotationSmoothing * delta_f);

			CameraController.GlobalPosition = CameraController.GlobalPosition.Lerp(targetPosition, positionFactor);
			CameraController.GlobalRotation = LerpRotation(
				CameraController.GlobalRotation,
				targetRotation_euler,
				rotationFactor
			);
		}
	}

	/// <summary>
	/// Switch from ball-follow to headpin-fixed view.
	/// Called when ball is approaching pins.
	/// </summary>
	private void SwitchToHeadpinView()
	{
		// Every check in _Process is guarded by this flag, so the switch happens once per entry.
		// Only EnterState clears it again.
		_switchedToHeadpin = true;
		// Clear follow target so other states can use the ball
		FollowTarget = null;
		// Update LookAtTarget to be the headpin (for compatibility)
		LookAtTarget = HeadpinLookAt;
	}

	/// <summary>
	/// Update the follow direction based on ball velocity.
	/// </summary>
	private void UpdateFollowDirection(float delta)
	{
		if (!UseVelocityDirection || FollowTarget == null || !GodotObject.IsInstanceValid(FollowTarget))
		{
			return;
		}

		var rigidBody = FollowTarget as RigidBody3D;
		if (rigidBody == null)
		{
			return;
		}

		var velocity = rigidBody.LinearVelocity;
		var horizontalVelocity = new Vector3(velocity.X, 0, velocity.Z);

		// Only update direction if moving fast enough
		if (horizontalVelocity.LengthSquared() > MinVelocityThreshold * MinVelocityThreshold)
		{
			var targetDirection = horizontalVelocity.Normalized();
			// Smoothly lerp to new direction to avoid jerky movements
			float directionSmoothing = 1.0f - Mathf.Exp(-5.0f * delta);
			// The direction is normalized again after the lerp, because a lerp between two unit
			// vectors comes out shorter than unit length. The follow distance would otherwise
			// shrink while the ball turns.
			_currentFollowDirection = _currentFollowDirection.Lerp(targetDirection, directionSmoothing).Normalized();
		}
	}

	/// <summary>
	/// Calculate the target camera position based on ball position and follow direction.
	/// </summary>
	private Vector3 CalculateTargetPosition()
	{
		var ballPosition = FollowTarget.GlobalPosition;

		// Camera should be behind the ball (opposite to follow direction)
		var backwardOffset = -_currentFollowDirection * FollowDistance;

		// Add side offset (perpendicular to follow direction)
		var rightDirection = _currentFollowDirection.Cross(Vector3.Up).Normalized();
		var sideOffsetVector = rightDirection * SideOffset;

		// Add height offset
		var heightOffsetVector = Vector3.Up * HeightOffset;

		// Combine all offsets
		var targetPosition = ballPosition + backwardOffset + sideOffsetVector + heightOffsetVector;

		// Clamp camera position to not go past the lane limit
		// Camera should not go closer to pins than MaxCameraZ
		if (targetPosition.Z < MaxCameraZ)
		{
			targetPosition = new Vector3(targetPosition.X, targetPosition.Y, MaxCameraZ);
		}

		return targetPosition;
	}

	/// <summary>
	/// Calculate the rotation needed to look at the target.
	/// </summary>
	private Vector3 CalculateLookRotation(Vector3 cameraPosition)
	{
		Vector3 lookTarget;

		// LookAtTarget takes priority over the ball. After the headpin switch it points at the
		// headpin.
		if (LookAtTarget != null && GodotObject.IsInstanceValid(LookAtTarget))
		{
			// Look at the designated target
			lookTarget = LookAtTarget.GlobalPosition;
		}
		else if (FollowTarget != null && GodotObject.IsInstanceValid(FollowTarget))
		{
			// Otherwise look at the follow target
			lookTarget = FollowTarget.GlobalPosition;
		}
		else
		{
			// No target to look at, keep current rotation
			return CameraController.GlobalRotation;
		}

		return CalculateLookRotationFromPosition(cameraPosition, lookTarget);
	}

	/// <summary>
	/// Calculate the rotation needed to look at a target from a given position.
	/// </summary>
	private static Vector3 CalculateLookRotationFromPosition(Vector3 cameraPosition, Vector3 lookTarget)
	{
		var direction = (lookTarget - cameraPosition).Normalized();

		// A camera sitting on its target gives a zero direction, and LookingAt cannot build a
		// basis from it. A zero rotation is returned instead.
		if (direction.LengthSquared() < 0.0001f)
		{
			return Vector3.Zero;
		}

		// Use Basis.LookingAt to compute proper rotation, then convert to Euler
		var basis = Basis.LookingAt(direction, Vector3.Up);
		// YXZ order keeps yaw in Y, which LerpRotation wraps, and pitch in X.
		return basis.GetEuler(EulerOrder.Yxz);
	}

	/// <summary>
	/// Lerp between two Euler rotations, handling angle wraparound.
	/// </summary>
	private Vector3 LerpRotation(Vector3 from, Vector3 to, float t)
	{
		// Use LerpAngle for proper rotation interpolation
		float x = Mathf.Lerp(from.X, to.X, t);
		// Only yaw wraps. Pitch and roll are lerped linearly, which assumes they stay within a
		// small range.
		float y = Mathf.LerpAngle(from.Y, to.Y, t);
		float z = Mathf.Lerp(from.Z, to.Z, t);
		return new Vector3(x, y, z);
	}

	/// <summary>
	/// Snap immediately to the follow position without smoothing.
	/// </summary>
	private void SnapToFollowPosition()
	{
		Vector3 targetPosition = CalculateTargetPosition();
		Vector3 targetRotation = CalculateLookRotation(targetPosition);

		CameraController.GlobalPosition = targetPosition;
		CameraController.GlobalRotation = targetRotation;
	}

	/// <summary>
	/// Ease out cubic function for smooth deceleration.
	/// </summary>
	private static float EaseOutCubic(float t)
	{
		// The curve eases out quickly, so about 88% of the way is covered at half the duration: 1
		// - 0.5³ = 0.875.
		return 1.0f - Mathf.Pow(1.0f - t, 3.0f);
	}

	/// <summary>
	/// Set a new follow target at runtime.
	/// </summary>
	public void SetFollowTarget(Node3D target)
	{
		FollowTarget = target;
	}

	/// <summary>
	/// Set a new look-at target at runtime (for watching pins after ball exits).
	/// </summary>
	public void SetLookAtTarget(Node3D target)
	{
		LookAtTarget = target;
	}
}
