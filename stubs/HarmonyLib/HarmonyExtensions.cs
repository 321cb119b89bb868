// Stand-in for the two members that only BepInEx's own Harmony build has; they hand on to the
// real Lib.Harmony.
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        extension(Harmony)
        {
            /// <summary>Creates a Harmony instance under the id and applies the assembly's patches.</summary>
            public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId)
            {
                var harmony = new Harmony(harmonyInstanceId);
                harmony.PatchAll(assembly);
                return harmony;
            }
        }

        extension(Harmony harmony)
        {
            /// <summary>Removes the patches made under this instance's id only.</summary>
            public void UnpatchSelf() => harmony.UnpatchAll(harmony.Id);
        }
    }
}
