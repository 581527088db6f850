// Stand-in for the player's name for the game's scripts: Unity builds them into "Assembly-CSharp", so type names saved with that assembly name resolve to the game's assembly (Game).
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace StandIn
{
    static class AssemblyCSharp
    {
        [ModuleInitializer]
        internal static void Register() => AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
            new AssemblyName(e.Name).Name == "Assembly-CSharp" ? AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Game") : null;
    }
}
