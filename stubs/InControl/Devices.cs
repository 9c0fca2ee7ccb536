// Stand-in for the InControl Unity asset's devices: InputManager with the attached devices and their events,
// InputDevice (a gamepad whose control values the host sets), the keyboard's held keys, and the control names.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl {
  public enum InputControlType {
    LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight,
    RightStickUp, RightStickDown, RightStickLeft, RightStickRight,
    DPadUp, DPadDown, DPadLeft, DPadRight,
    Action1, Action2, Action3, Action4,
    LeftTrigger, RightTrigger, Start, Pause, Back
  }

  public enum Key { Space, Backspace, Escape, R, X, Z, Key0, Pad4, Pad6, LeftArrow, RightArrow, UpArrow, DownArrow }

  /// A gamepad: each control holds the value the host sets (0 = released, up to 1 = fully pressed).
  public class InputDevice {
    /// What an action set reads when no device is attached: every control at rest.
    public static readonly InputDevice Null = new InputDevice("None");

    public readonly string Name;
    readonly Dictionary<InputControlType, float> values = new Dictionary<InputControlType, float>();

    public InputDevice(string name) { Name = name; }

    public float value(InputControlType control) => values.TryGetValue(control, out var v) ? v : 0;
    public void setValue(InputControlType control, float value) => values[control] = value;
  }

  /// The keys held down now, as the host sets them.
  public static class Keyboard {
    public static readonly HashSet<Key> held = new HashSet<Key>();
  }

  /// The attached devices; the last one attached is the active one.
  public static class InputManager {
    static readonly List<InputDevice> devices = new List<InputDevice>();
    public static readonly ReadOnlyCollection<InputDevice> Devices = devices.AsReadOnly();

    public static event Action<InputDevice> OnDeviceAttached;
    public static event Action<InputDevice> OnDeviceDetached;
    public static event Action<InputDevice> OnActiveDeviceChanged;

    public static InputDevice ActiveDevice => devices.Count == 0 ? InputDevice.Null : devices[devices.Count - 1];

    public static void AttachDevice(InputDevice device) {
      if (devices.Contains(device)) return;
      devices.Add(device);
      OnDeviceAttached?.Invoke(device);
      OnActiveDeviceChanged?.Invoke(ActiveDevice);
    }

    public static void DetachDevice(InputDevice device) {
      var wasActive = ActiveDevice == device;
      if (!devices.Remove(device)) return;
      OnDeviceDetached?.Invoke(device);
      if (wasActive) OnActiveDeviceChanged?.Invoke(ActiveDevice);
    }
  }
}
