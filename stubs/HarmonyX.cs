// Stand-in for what HarmonyX adds over Lib.Harmony: [HarmonyWrapSafe] and Harmony.PatchAll(Type), which also
// patches every target of a patch method that names several.
using System.Reflection;
using HarmonyLib;

namespace HarmonyLib
{
    [AttributeUsage(AttributeTargets.Method)]
    public class HarmonyWrapSafe : Attribute { }
}

public static class HarmonyXExtensions
{
    public static void PatchAll(this Harmony harmony, Type type)
    {
        harmony.CreateClassProcessor(type).Patch();

        // Lib.Harmony patches only one target of a method with several [HarmonyPatch] attributes.
        foreach (var method in AccessTools.GetDeclaredMethods(type))
        {
            var targets = method.GetCustomAttributes<HarmonyPatch>().Select(a => a.info).Where(i => i.declaringType != null).ToList();
            if (targets.Count < 2)
                continue;
            var patch = new HarmonyMethod(method);
            foreach (var target in targets)
            {
                var original = AccessTools.Method(target.declaringType, target.methodName);
                var patches = Harmony.GetPatchInfo(original);
                if (patches != null && patches.Prefixes.Concat(patches.Postfixes).Any(p => p.PatchMethod == method))
                    continue;
                harmony.Patch(original, method.IsDefined(typeof(HarmonyPrefix)) ? patch : null, method.IsDefined(typeof(HarmonyPostfix)) ? patch : null);
            }
        }
    }
}
