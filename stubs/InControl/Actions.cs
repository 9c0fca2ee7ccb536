// Stand-in for the InControl Unity asset's actions: PlayerActionSet, PlayerAction (pressed when any of its
// bindings is), PlayerOneAxisAction, key and device binding sources and the binding-listen options.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InControl {
  public interface IInputControl {
    bool IsPressed { get; }
    bool WasPressed { get; }
  }

  public abstract class BindingSource : IEquatable<BindingSource> {
    /// How far the binding is pressed now, 0 to 1.
    public abstract float Value { get; }
    public abstract bool Equals(BindingSource other);
    public override bool Equals(object obj) => Equals(obj as BindingSource);
    public override int GetHashCode() => 0;
    public static bool operator ==(BindingSource a, BindingSource b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
    public static bool operator !=(BindingSource a, BindingSource b) => !(a == b);
  }

  public class KeyBindingSource : BindingSource {
    public readonly Key Control;
    public KeyBindingSource(Key control) { Control = control; }
    public override float Value => Keyboard.held.Contains(Control) ? 1 : 0;
    public override bool Equals(BindingSource other) => other is KeyBindingSource k && k.Control == Control;
    public override int GetHashCode() => Control.GetHashCode();
  }

  /// Reads the control on the active device.
  public class DeviceBindingSource : BindingSource {
    public readonly InputControlType Control;
    public DeviceBindingSource(InputControlType control) { Control = control; }
    public override float Value => InputManager.ActiveDevice.value(Control);
    public override bool Equals(BindingSource other) => other is DeviceBindingSource d && d.Control == Control;
    public override int GetHashCode() => Control.GetHashCode();
  }

  /// <summary>
  /// Nothing in this stub reads these options; InControl reads them when an action listens for a
  /// new binding.
  /// </summary>
  public class BindingListenOptions {
    public bool IncludeUnknownControllers;
    public int MaxAllowedBindings;
    public Func<PlayerAction, BindingSource, bool> OnBindingFound;
  }

  public class PlayerAction : IInputControl {
    public readonly string Name;
    readonly List<BindingSource> bindings = new List<BindingSource>();
    // Read once a frame, on the frame's first read (InControl updates its actions early in each frame).
    int frame = -1;
    float value, lastValue;

    public PlayerAction(string name) { Name = name; }

    public void AddDefaultBinding(Key key) => bindings.Add(new KeyBindingSource(key));
    public void AddDefaultBinding(InputControlType control) => bindings.Add(new DeviceBindingSource(control));

    /// Nothing here starts listening for bindings, so there is nothing to stop.
    public void StopListeningForBinding() {}

    void update() {
      if (frame == Time.frameCount) return;
      frame = Time.frameCount;
      lastValue = value;
      value = bindings.Select(b => b.Value).DefaultIfEmpty(0).Max();
    }

    public float Value { get { update(); return value; } }
    public bool IsPressed => Value != 0;
    public bool WasPressed => IsPressed && lastValue == 0;
    public bool WasReleased => !IsPressed && lastValue != 0;

    public static implicit operator bool(PlayerAction action) => action.IsPressed;
  }

  /// An axis from two actions: the positive one's value less the negative one's.
  public class PlayerOneAxisAction {
    readonly PlayerAction negative, positive;
    public PlayerOneAxisAction(PlayerAction negative, PlayerAction positive) { this.negative = negative; this.positive = positive; }
    public float Value => positive.Value - negative.Value;
  }

  public abstract class PlayerActionSet {
    public readonly BindingListenOptions ListenOptions = new BindingListenOptions();
    protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name);
    protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negative, PlayerAction positive) =>
      new PlayerOneAxisAction(negative, positive);
  }
}
