using UnityEngine;
using InputIOManager;

public partial class MainManager : MonoBehaviour
{
    #region Input
    /// <summary>
    /// Whether key id (0 up, 1 down, 2 left, 3 right, 4 confirm, 5 cancel, 6 switch, 7 EXP toggle,
    /// 8 pause) is pressed this frame, or with hold, is held. Negative ids ask for a group: -3
    /// either action key (confirm or cancel, the guard in battle) and -4 any key at all (a wrong
    /// press during an action command). The key is read from its keyboard binding in
    /// InputIO.keys and, while the controller is in use, from its controller button, or for a
    /// direction from the stick and d-pad, where a push counts as a press only when the stick was
    /// at rest the frame before (stickholdx, stickholdy).
    /// </summary>
    public static bool GetKey(int id, bool hold = false)
    {
        if (id == -3)
        {
            return GetKey(4, hold) || GetKey(5, hold);
        }
        if (id == -4)
        {
            return MultipleKeys(hold) > 0;
        }
        if (hold ? Input.GetKey(InputIO.keys[id]) : Input.GetKeyDown(InputIO.keys[id]))
        {
            return true;
        }
        if (joystick)
        {
            KeyCode button = InputIO.joybuttons[id];
            if (button != KeyCode.None && (hold ? Input.GetKey(button) : Input.GetKeyDown(button)))
            {
                return true;
            }
            if (id < 4)
            {
                // Up and right are the positive ends of their axes.
                bool vertical = id < 2;
                int sign = id == 0 || id == 3 ? 1 : -1;
                bool pushed = vertical ? InputIO.JoyStick(1) == sign || InputIO.JoyStick(3) == sign : InputIO.JoyStick(0) == sign || InputIO.JoyStick(2) == sign;
                return pushed && (hold || (vertical ? stickholdy : stickholdx));
            }
        }
        return false;
    }

    /// <summary>
    /// The minigame keys by name: the four directions and Space, the confirm key.
    /// </summary>
    public static bool GetKey(Key key)
    {
        return GetKey((int)key);
    }

    /// <summary>
    /// Whether any key was pressed this frame.
    /// </summary>
    public static bool GetKey()
    {
        return GetKey(-4);
    }
    #endregion
}
