/*
 * Defines delegate types for callbacks that take a string, nothing, or a string array.
 */
namespace unSTUFFgui
{
    public delegate void Callback1(string s);
    public delegate void Callback2();
    public delegate void Callback3(string[] s);
}
