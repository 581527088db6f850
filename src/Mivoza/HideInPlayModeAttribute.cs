using System;

namespace Mivoza
{
    /// <summary>
    /// Hides a field in the inspector while the game is playing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInPlayModeAttribute : Attribute
    {
    }
}
