/*
 * Declares the game's InControl actions: face buttons, menu buttons, four directions,
 * arrow-key-only up and down, and both triggers. It also combines the directions into horizontal
 * and vertical axes. createWithDefaultBindings builds a set, gives each action its keyboard and
 * controller bindings, and sets the listen options used when a player rebinds controls.
 */
using InControl;

namespace com.beltelor.LORVARELGame.Components.Controller {
  public class PlayerActions : PlayerActionSet {
    public readonly PlayerAction back;
    public readonly PlayerAction start;
    public readonly PlayerAction reset;
    public readonly PlayerAction a;
    public readonly PlayerAction b;
    public readonly PlayerAction x;
    public readonly PlayerAction y;
    public readonly PlayerAction zeroKey;
    public readonly PlayerAction left;
    public readonly PlayerAction right;
    public readonly PlayerAction up;
    public readonly PlayerAction down;
    public readonly PlayerAction upKey;
    public readonly PlayerAction downKey;
    public readonly PlayerOneAxisAction horizontal;
    public readonly PlayerOneAxisAction vertical;
    public readonly PlayerAction leftTrigger;
    public readonly PlayerAction rightTrigger;

    public PlayerActions() {
      reset = CreatePlayerAction("Reset");
      back = CreatePlayerAction("Cancel");
      start = CreatePlayerAction("Start");
      a = CreatePlayerAction("Action1");
      b = CreatePlayerAction("Action2");
      x = CreatePlayerAction("Action3");
      y = CreatePlayerAction("Action4");
      zeroKey = CreatePlayerAction("Zero Key");
      left = CreatePlayerAction("Move Left");
      right = CreatePlayerAction("Move Right");
      up = CreatePlayerAction("Move Up");
      down = CreatePlayerAction("Move Down");
      upKey = CreatePlayerAction("Move Up Key");
      downKey = CreatePlayerAction("Move Down Key");
      // InControl takes the negative action first, so left and down give negative axis values and
      // right and up give positive ones. The axes must be created after the actions they read.
      horizontal = CreateOneAxisPlayerAction(left, right);
      vertical = CreateOneAxisPlayerAction(down, up);
      leftTrigger  = CreatePlayerAction("LeftTrigger");
      rightTrigger = CreatePlayerAction("RightTrigger");
    }

    public static PlayerActions createWithDefaultBindings() {
      var inputs = new PlayerActions();

      // Reset has only a keyboard binding (R), so no controller button triggers it.
      inputs.reset.AddDefaultBinding(Key.R);
      inputs.start.AddDefaultBinding(InputControlType.Start);
      inputs.start.AddDefaultBinding(InputControlType.Pause);
      inputs.back.AddDefaultBinding(InputControlType.Back);
      // Each face action gets one controller button and one key, for example Action3 and Z for x.
      inputs.a.AddDefaultBinding(Key.Space);
      inputs.a.AddDefaultBinding(InputControlType.Action1);
      inputs.b.AddDefaultBinding(InputControlType.Action2);
      inputs.b.AddDefaultBinding(Key.Backspace);
      inputs.x.AddDefaultBinding(InputControlType.Action3);
      inputs.x.AddDefaultBinding(Key.Z);
      inputs.y.AddDefaultBinding(InputControlType.Action4);
      inputs.y.AddDefaultBinding(Key.X);
      inputs.zeroKey.AddDefaultBinding(Key.Key0);

      // Each direction listens to the left stick, the D-pad, the right stick and an arrow key.
      // Only left and right also get numpad keys (4 and 6).
      inputs.left.AddDefaultBinding(InputControlType.LeftStickLeft);
      inputs.left.AddDefaultBinding(InputControlType.DPadLeft);
      inputs.left.AddDefaultBinding(InputControlType.RightStickLeft);
      inputs.left.AddDefaultBinding(Key.LeftArrow);
      inputs.left.AddDefaultBinding(Key.Pad4);

      inputs.right.AddDefaultBinding(InputControlType.LeftStickRight);
      inputs.right.AddDefaultBinding(InputControlType.DPadRight);
      inputs.right.AddDefaultBinding(InputControlType.RightStickRight);
      inputs.right.AddDefaultBinding(Key.RightArrow);
      inputs.right.AddDefaultBinding(Key.Pad6);

      inputs.up.AddDefaultBinding(InputControlType.LeftStickUp);
      inputs.up.AddDefaultBinding(InputControlType.DPadUp);
      inputs.up.AddDefaultBinding(InputControlType.RightStickUp);
      inputs.up.AddDefaultBinding(Key.UpArrow);

      inputs.down.AddDefaultBinding(InputControlType.LeftStickDown);
      inputs.down.AddDefaultBinding(InputControlType.DPadDown);
      inputs.down.AddDefaultBinding(InputControlType.RightStickDown);
      inputs.down.AddDefaultBinding(Key.DownArrow);
      
      inputs.leftTrigger.AddDefaultBinding(InputControlType.LeftTrigger);
      inputs.rightTrigger.AddDefaultBinding(InputControlType.RightTrigger);

      // These use the same arrow keys as up and down, so one arrow press sets both actions.
      inputs.downKey.AddDefaultBinding(Key.DownArrow);
      inputs.upKey.AddDefaultBinding(Key.UpArrow);

      // These options apply only while listening for a new binding: unknown controllers are
      // accepted and each action keeps at most 4 bindings.
      inputs.ListenOptions.IncludeUnknownControllers = true;
      inputs.ListenOptions.MaxAllowedBindings = 4;
      // Pressing Escape while listening stops the listen and rejects that binding; any other input
      // is accepted.
      inputs.ListenOptions.OnBindingFound = (action, binding)
        => {
          if (binding == new KeyBindingSource(Key.Escape)) {
            action.StopListeningForBinding();
            return false;
          }
          return true;
        };

      return inputs;
    }
  }
}
