/*
 * Keeps a reactive count of InControl input devices and a derived flag that is true while the
 * count is above zero. The static constructor reads the count once, then refreshes it whenever a
 * device is attached or detached, or the active device changes.
 */
using System;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using InControl;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Components.Controller {
  public static class ControllerIsConnected {
    static readonly IRxRef<int> _devicesCount;
    public static IRxVal<int> devicesCount => _devicesCount;
    public static readonly IRxVal<bool> isConnected;

    static ControllerIsConnected() {
      _devicesCount = RxRef.a(InputManager.Devices.Count);
      isConnected = _devicesCount.map(a => a > 0);

      // The handler ignores the device it is given and rereads the whole count, so each event
      // leaves the value matching InputManager.Devices.
      Action<InputDevice> countReset = _ => _devicesCount.value = InputManager.Devices.Count;
      InputManager.OnDeviceAttached += countReset;
      InputManager.OnDeviceDetached += countReset;
      InputManager.OnActiveDeviceChanged += countReset;
    }
  }
}
