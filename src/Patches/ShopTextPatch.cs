/*
 * Rewrites the IL of five weapon and shop text methods so that their calls to StringBuilder
 * members, string.Format, string.Concat and object.ToString go to static methods on ShopText
 * instead. A lookup table, built once when the class initializes, maps each original overload to
 * its ShopText counterpart. The transpiler walks every instruction and swaps the target when the
 * operand is in the table. For the two store display types it also sends TextMesh.text setters and
 * GUIText.SetText to ShopDisplay. Replacements are emitted as static calls, so each one takes the
 * original receiver, if any, as its first argument.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using HarmonyLib;

namespace CrawlLocalization
{
    [HarmonyPatch]
    internal static class ShopTextIlPatch
    {
        private static readonly Dictionary<MethodBase, MethodInfo> replacements = CreateMap();

        /// <summary>
        /// Resolves a public constructor when name is ".ctor", and otherwise a public method with
        /// exactly these parameter types. Dictionary.Add throws on a repeated source, so each
        /// overload may be mapped only once.
        /// </summary>
        private static void Map(Dictionary<MethodBase, MethodInfo> map, Type type, string name, Type[] args, string replacement)
        {
            MethodBase source = name == ".ctor" ? (MethodBase)type.GetConstructor(args) : type.GetMethod(name, args);
            map.Add(source, AccessTools.Method(typeof(ShopText), replacement));
        }

        private static Dictionary<MethodBase, MethodInfo> CreateMap()
        {
            var map = new Dictionary<MethodBase, MethodInfo>();
            Map(map, typeof(StringBuilder), ".ctor", Type.EmptyTypes, "Create");
            Map(map, typeof(StringBuilder), "Append", new[] { typeof(string) }, "Append");
            Map(map, typeof(StringBuilder), "Append", new[] { typeof(char) }, "AppendChar");
            Map(map, typeof(StringBuilder), "AppendFormat", new[] { typeof(string), typeof(object) }, "AppendFormatOne");
            Map(map, typeof(StringBuilder), "AppendFormat", new[] { typeof(string), typeof(object), typeof(object) }, "AppendFormatTwo");
            Map(map, typeof(StringBuilder), "AppendFormat", new[] { typeof(string), typeof(object[]) }, "AppendFormatMany");
            Map(map, typeof(StringBuilder), "ToString", Type.EmptyTypes, "Finish");
            Map(map, typeof(object), "ToString", Type.EmptyTypes, "ObjectString");
            Map(map, typeof(string), "Format", new[] { typeof(string), typeof(object) }, "FormatOne");
            Map(map, typeof(string), "Concat", new[] { typeof(string), typeof(string) }, "ConcatTwo");
            Map(map, typeof(string), "Concat", new[] { typeof(string), typeof(string), typeof(string) }, "ConcatThree");
            Map(map, typeof(string), "Concat", new[] { typeof(object), typeof(object), typeof(object) }, "ConcatObjects");
            Map(map, typeof(string), "Concat", new[] { typeof(object[]) }, "ConcatArray");
            return map;
        }

        /// <summary>
        /// Harmony applies the class's Transpiler to each method yielded here.
        /// </summary>
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(WeaponData), "GetDisplayName");
            yield return AccessTools.Method(typeof(WeaponData), "GetDescription");
            yield return AccessTools.Method(typeof(PropPurchasable), "ShowInfoBox");
            yield return AccessTools.Method(typeof(GUIStore), "Show");
            yield return AccessTools.Method(typeof(GUIStoreStatsDisplay), "Show");
        }

        /// <summary>
        /// Only call, callvirt and newobj operands are looked up, and every other instruction
        /// passes through unchanged. For example, callvirt object.ToString becomes call
        /// ShopText.ObjectString, with the receiver already on the stack as its argument.
        /// </summary>
        internal static IEnumerable<CodeInstruction> Rewrite(IEnumerable<CodeInstruction> instructions, bool display)
        {
            foreach (var instruction in instructions)
            {
                var source = instruction.operand as MethodBase;
                MethodInfo replacement = null;
                if (source != null && (instruction.opcode == System.Reflection.Emit.OpCodes.Call
                    || instruction.opcode == System.Reflection.Emit.OpCodes.Callvirt
                    || instruction.opcode == System.Reflection.Emit.OpCodes.Newobj))
                {
                    replacements.TryGetValue(source, out replacement);
                    // In display mode these checks run after the table lookup, so they take
                    // precedence over any table entry for the same target.
                    if (display && source.Equals(AccessTools.PropertySetter(typeof(UnityEngine.TextMesh), "text")))
                        replacement = AccessTools.Method(typeof(ShopDisplay), "SetText");
                    if (display && source.Equals(AccessTools.Method(typeof(GUIText), "SetText")))
                        replacement = AccessTools.Method(typeof(ShopDisplay), "SetGuiText");
                }
                if (replacement == null) { yield return instruction; continue; }
                // The copy constructor keeps the labels and exception blocks of the original
                // instruction, so branches that target it still land on the replacement.
                var changed = new CodeInstruction(instruction);
                changed.opcode = System.Reflection.Emit.OpCodes.Call;
                changed.operand = replacement;
                yield return changed;
            }
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase __originalMethod)
        {
            // Display mode is on only for GUIStore and GUIStoreStatsDisplay, so the TextMesh
            // writes in the weapon and purchasable methods keep their original targets.
            return Rewrite(instructions, __originalMethod.DeclaringType == typeof(GUIStore) || __originalMethod.DeclaringType == typeof(GUIStoreStatsDisplay));
        }
    }
}
