// Stand-in for the Joystick asset's on-screen stick (global class Joystick). Its position is the one the
// host sets with its `stick X Y` command.
using UnityEngine;

public class Joystick : MonoBehaviour
{
    public static Vector2 hostPosition;

    public Vector2 Position => hostPosition;
}
