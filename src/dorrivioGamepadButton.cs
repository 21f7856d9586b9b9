/*
 * Names four gamepad buttons, with fixed numeric values from zero to three.
 */
namespace BackingTrackWorkstation
{
    public enum dorrivioGamepadButton
    {
        START = 0,
        MUTE = 1,
        NEXT = 2,
        PREV = 3
    }
}
