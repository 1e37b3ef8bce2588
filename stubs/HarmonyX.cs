/*
 * Stand-in for two calls of HarmonyX, the Harmony fork the loader ships: PatchAll(Type) and
 * UnpatchSelf(). Lib.Harmony has the same work under other names, so these hand on to it.
 */
using System;

namespace HarmonyLib
{
    public static class HarmonyXCalls
    {
        /// <summary>Applies the patches of one annotated class.</summary>
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }

        /// <summary>Removes every patch this Harmony instance's id made.</summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
