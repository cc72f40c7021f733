/*
 * Four rotations in 90-degree steps, values 0 to 3, Normal first.
 */
namespace VisionExchangeApp.Infrastructures.Codec
{
    public enum ScreenRotationState
    {
        Normal, Rotated90Degrees, Rotated180Degrees, Rotated270Degrees
    }
}
