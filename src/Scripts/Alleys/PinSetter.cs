/*
 * Turns physics contacts into bowling events. When a ball enters the BallDetector area,
 * BallDetected is emitted and a two-second countdown runs in _Process; when it expires, the pins
 * under the Pins node that are still upright are counted and RollCompleted carries that count.
 * Rigid bodies that stay inside the Recycler area for one second are freed. Reset requests go to a
 * child StateMachine and are accepted only in IdleState, with IsFullReset recording whether the
 * sweeper or only the rack is used.
 */
using System;
using System.Collections.Generic;
using Godot;
using Bowling.Scripts.Util;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Alleys
{
    [Tool]
    public partial class PinSetter : Node3D
    {
        // ----- signals -----
        [Signal]
        public delegate void RollCompletedEventHandler(int standingCount);

        [Signal]
        public delegate void BallDetectedEventHandler(Node3D ballBody);

        // ----- exports -----
        [Export(PropertyHint.Range, "0,1")]
        public float MinStandingUpDot { get; set; } = 0.9f;

        /// <summary>
        /// When false, any body entering the detector starts a settle, not just members of the
        /// "ball" group.
        /// </summary>
        [Export]
        public bool OnlyDetectBallGroup { get; set; } = true;

        // ----- state -----
        private StateMachine? _stateMachine;
        private Area3D? _ballDetector;
        private Area3D? _recycler;
        private Node? _pinsContainer;
        /// <summary>
        /// While true, further detector entries are ignored, so several entries during one roll
        /// start only one countdown and one RollCompleted.
        /// </summary>
        private bool _rollSettlePending;
        private double _settleTimer;

        /// <summary>
        /// Seconds each rigid body has spent inside the recycler so far; leaving the area removes
        /// its entry.
        /// </summary>
        private readonly Dictionary<Node, double> _recyclerPending = new();

        public bool IsFullReset { get; private set; } = true;

        // ----- constants -----
        private const string BallDetectorPath = "BallDetector";
        private const string PinsContainerPath = "Pins";
        private const string RecyclerPath = "Recycler";
        private const float SettleDelaySeconds = 2.0f;
        private const float RecyclerDelaySeconds = 1.0f;

        // ----- lifecycle -----
        public override void _Ready()
        {
            // Any of these lookups may return null, which turns the matching feature into a no-op
            // instead of an exception.
            _stateMachine = GetNodeOrNull<StateMachine>("StateMachine");
            _ballDetector = GetNodeOrNull<Area3D>(BallDetectorPath);
            _recycler = GetNodeOrNull<Area3D>(RecyclerPath);
            _pinsContainer = GetNodeOrNull<Node>(PinsContainerPath);

            if (_ballDetector != null)
            {
                _ballDetector.BodyEntered += OnBallDetectorBodyEntered;
            }

            if (_recycler != null)
            {
                _recycler.BodyEntered += OnRecyclerBodyEntered;
                _recycler.BodyExited += OnRecyclerBodyExited;
            }
        }

        public override void _Process(double delta)
        {
            if (_rollSettlePending)
            {
                _settleTimer -= delta;
                if (_settleTimer <= 0.0)
                {
                    _rollSettlePending = false;
                    int standing = CountStandingPins();
                    Logger.Debug("PinSetter: roll settle complete", $"standing={standing}");
                    EmitSignal(SignalName.RollCompleted, standing);
                }
            }

            if (_recyclerPending.Count > 0)
            {
                // Removals are gathered first because the dictionary cannot be changed while it is
                // being enumerated.
                List<Node> toFree = new();
                foreach (var kv in _recyclerPending)
                {
                    Node body = kv.Key;
                    // Elapsed time plus this frame's delta is tested, so at 60 fps a body with
                    // 0.9833 s stored is freed on the frame that brings it to 1.0 s; entries whose
                    // node was already freed elsewhere are dropped as well.
                    if (kv.Value + delta >= RecyclerDelaySeconds || !GodotObject.IsInstanceValid(body))
                    {
                        toFree.Add(body);
                    }
                }
                foreach (Node body in toFree)
                {
                    _recyclerPending.Remove(body);
                    if (GodotObject.IsInstanceValid(body))
                    {
                        body.QueueFree();
                    }
                }
                // The keys are copied because writing through the indexer during enumeration would
                // invalidate the enumerator; only the surviving bodies get this frame's delta.
                foreach (Node body in new List<Node>(_recyclerPending.Keys))
                {
                    _recyclerPending[body] += delta;
                }
            }
        }

        // ----- helpers -----
        private void OnBallDetectorBodyEntered(Node3D body)
        {
            if (body == null)
            {
                return;
            }

            if (OnlyDetectBallGroup && !body.IsInGroup("ball"))
            {
                return;
            }

            if (_rollSettlePending)
            {
                return;
            }

            EmitSignal(SignalName.BallDetected, body);

            _rollSettlePending = true;
            _settleTimer = SettleDelaySeconds;
            Logger.Debug("PinSetter: ball detected, starting settle delay", $"{SettleDelaySeconds}s");
        }

        private void OnRecyclerBodyEntered(Node3D body)
        {
            if (body == null)
            {
                return;
            }
            // Only rigid bodies are recycled; static geometry overlapping the area is ignored.
            if (!(body is RigidBody3D))
            {
                return;
            }
            // A repeated enter keeps the existing timer instead of restarting it.
            if (_recyclerPending.ContainsKey(body))
            {
                return;
            }
            _recyclerPending[body] = 0.0;
        }

        private void OnRecyclerBodyExited(Node3D body)
        {
            if (body != null)
            {
                // Leaving before the delay ends cancels the free, and re-entering starts again
                // from zero.
                _recyclerPending.Remove(body);
            }
        }

        public bool IsPinStanding(RigidBody3D pin)
        {
            if (pin == null)
            {
                return false;
            }
            var t = pin.GlobalTransform;
            // The dot of the pin's up axis with world up is the cosine of its tilt, so the default
            // 0.9 accepts tilts up to about 25.8 degrees.
            return t.Basis.Y.Dot(Vector3.Up) >= MinStandingUpDot;
        }

        private int CountStandingPins()
        {
            if (_pinsContainer == null)
            {
                return 0;
            }
            int count = 0;
            foreach (Node child in _pinsContainer.GetChildren())
            {
                // Only direct RigidBody3D children are counted; any other node under Pins is
                // skipped.
                if (child is RigidBody3D pin && IsPinStanding(pin))
                {
                    count++;
                }
            }
            return count;
        }

        public void RequestReset()
        {
            Logger.Debug("RequestReset called, current state: " + (_stateMachine?.GetCurrentStateName() ?? "null"));
            if (_stateMachine == null)
            {
                Logger.Warning("RequestReset ignored: StateMachine is null");
                return;
            }
            // State names are compared as strings, so they must match the names the state machine
            // reports.
            if (_stateMachine.GetCurrentStateName() != "IdleState")
            {
                Logger.Debug("RequestReset ignored: not in IdleState (current: " + _stateMachine.GetCurrentStateName() + ")");
                return;
            }
            // The flag is set before ChangeState, so it already holds the new value when the
            // transition runs.
            IsFullReset = true;
            Logger.Debug("RequestReset: transitioning to LowerSweeperState");
            _stateMachine.ChangeState("LowerSweeperState");
        }

        public void RequestSetPinsOnly()
        {
            Logger.Debug("RequestSetPinsOnly called, current state: " + (_stateMachine?.GetCurrentStateName() ?? "null"));
            if (_stateMachine == null)
            {
                Logger.Warning("RequestSetPinsOnly ignored: StateMachine is null");
                return;
            }
            if (_stateMachine.GetCurrentStateName() != "IdleState")
            {
                Logger.Debug("RequestSetPinsOnly ignored: not in IdleState (current: " + _stateMachine.GetCurrentStateName() + ")");
                return;
            }
            IsFullReset = false;
            Logger.Debug("RequestSetPinsOnly: transitioning to LowerRackState");
            // A pins-only set starts at lowering the rack and does not go through the sweeper
            // state that a full reset uses.
            _stateMachine.ChangeState("LowerRackState");
        }

        public void DebugForceState(string stateName)
        {
            if (_stateMachine == null)
            {
                Logger.Warning("DebugForceState ignored: StateMachine is null");
                return;
            }
            if (string.IsNullOrEmpty(stateName))
            {
                Logger.Warning("DebugForceState ignored: stateName is empty");
                return;
            }
            Logger.Debug("DebugForceState: forcing transition to " + stateName);
            // No IdleState check is made here, so any name is passed straight to the state
            // machine.
            _stateMachine.ChangeState(stateName);
        }
    }
}
