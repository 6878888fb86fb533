/*
 * Records how shop strings are built, through concatenation, string.Format or traced StringBuilder
 * calls, as recipe trees keyed by the identity of the resulting string object. A later render can
 * then translate the text piece by piece in another language pack. Builders are traced only when
 * made by Create, and their recipe is stored when Finish or ObjectString turns them into a string.
 * Rendering tries the whole string first, then its parts, format template or term keys. It yields
 * null when any piece has no translation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace CrawlLocalization {
  /// <summary>
  /// Keys are matched by reference, through RuntimeHelpers.GetHashCode and ==, so two equal strings
  /// that are different objects get separate entries; keys are held weakly so tracked strings and
  /// builders can still be collected.
  /// </summary>
  internal sealed class WeakIdentityMap<T> where T : class {
    private sealed class Entry { internal WeakReference Key; internal T Value; }
    private readonly Dictionary<int, List<Entry>> buckets = new Dictionary<int, List<Entry>>();
    private int writes;
    internal T Get(object key) {
      if (key == null) return null;
      lock (buckets) {
        List<Entry> bucket;
        if (!buckets.TryGetValue(RuntimeHelpers.GetHashCode(key), out bucket)) return null;
        foreach (var entry in bucket) if (entry.Key.Target == key) return entry.Value;
        return null;
      }
    }
    internal void Set(object key, T value) {
      if (key == null) return;
      lock (buckets) {
        // Every 128th write (the 128th, 256th, and so on) first sweeps all buckets, dropping
        // entries whose key was collected and removing buckets left empty.
        if (++writes % 128 == 0) {
          foreach (var bucketHash in new List<int>(buckets.Keys)) {
            var items = buckets[bucketHash];
            items.RemoveAll(entry => !entry.Key.IsAlive);
            if (items.Count == 0) buckets.Remove(bucketHash);
          }
        }
        var hash = RuntimeHelpers.GetHashCode(key);
        List<Entry> bucket;
        if (!buckets.TryGetValue(hash, out bucket)) { bucket = new List<Entry>(); buckets.Add(hash, bucket); }
        foreach (var entry in bucket) {
          // A live entry for the same object is overwritten rather than duplicated.
          if (entry.Key.Target == key) { entry.Value = value; return; }
        }
        bucket.Add(new Entry { Key = new WeakReference(key), Value = value });
      }
    }
  }

  /// <summary>
  /// A node is a sequence when parts is set, a format when format is set, and otherwise a leaf
  /// looked up as a term; Source is the text it produced.
  /// </summary>
  internal sealed class ShopTextRecipe {
    internal readonly string Source;
    private readonly ShopTextRecipe[] parts;
    private readonly string format;
    private readonly object[] arguments;
    private readonly CultureInfo culture;

    internal ShopTextRecipe(string source, ShopTextRecipe[] parts, string format, object[] arguments) {
      // Copying gives Source its own string object; holding the caller's string here would keep
      // the weak key reachable through the strongly held value, so the entry would never be swept.
      Source = new string((source ?? "").ToCharArray());
      this.parts = parts;
      this.format = format == null ? null : new string(format.ToCharArray());
      this.arguments = arguments;
      // Format arguments are later rendered with the culture in effect when the recipe was built.
      culture = CultureInfo.CurrentCulture;
    }

    /// <summary>
    /// Matches b, i, size, color and material tags and {n} placeholders, which Term removes before
    /// checking for visible letters.
    /// </summary>
    private static readonly Regex Structural = new Regex(
      @"</?(?:b|i|size|color|material)(?:=[^>]*)?>|\{[0-9]+(?:[^}]*)?\}");
    private static string Term(LanguagePack pack, string source, bool format) {
      string value;
      if (pack.TryTranslate("@shop.il:" + source, out value) ||
          pack.TryTranslate(source, out value)) return value;
      foreach (var prefix in new[] {"@shop.prefix:", "@shop.magic-name:",
                                     "@shop.status:", "@shop.magic:", "@shop.stat:"})
        if (pack.TryTranslate(prefix + source, out value)) return value;
      if (!format && !source.EndsWith(".", StringComparison.Ordinal) &&
          pack.TryTranslate(source + ".", out value)) return value;
      var visible = Structural.Replace(source, "");
      for (var index = 0; index < visible.Length; index++) {
        if (char.IsLetter(visible[index])) return null;
      }
      return source;
    }

    internal string Translate(LanguagePack pack) {
      if (pack.Id == "en") return null;
      // A translated template whose placeholders don't fit the arguments, such as {2} with two
      // arguments, makes string.Format throw; that case also yields null.
      try { return Render(pack); } catch (FormatException) { return null; }
    }

    private string Render(LanguagePack pack) {
      string value;
      if (pack.TryTranslate(Source, out value)) return value;
      if (parts != null) {
        var result = new StringBuilder();
        foreach (var part in parts) {
          var rendered = part.Render(pack);
          // One untranslated part discards the whole result, so no mix of languages is returned.
          if (rendered == null) return null;
          result.Append(rendered);
        }
        return result.ToString();
      }
      if (format != null) {
        var template = Term(pack, format, true);
        if (template == null) return null;
        var arguments = new object[this.arguments.Length];
        for (var index = 0; index < arguments.Length; index++) {
          var nested = this.arguments[index] as ShopTextRecipe;
          // String arguments were stored as recipes and are rendered in the same pack, while
          // scalars pass through to string.Format.
          arguments[index] = nested == null ? this.arguments[index] : nested.Render(pack);
          if (nested != null && arguments[index] == null) return null;
        }
        return string.Format(culture, template, arguments);
      }
      return Term(pack, Source, false);
    }
  }

  internal static class ShopText {
    private static readonly WeakIdentityMap<BuilderTrace> builders =
      new WeakIdentityMap<BuilderTrace>();
    private static readonly WeakIdentityMap<ShopTextRecipe> strings =
      new WeakIdentityMap<ShopTextRecipe>();
    private sealed class BuilderTrace {
      internal readonly List<ShopTextRecipe> Parts = new List<ShopTextRecipe>();
      /// <summary>
      /// Set when an append could not be represented; RecordFinished then stores nothing for that
      /// builder.
      /// </summary>
      internal bool Invalid;
    }

    internal static ShopTextRecipe Capture(string source) {
      // With no recorded recipe for this exact object, the text becomes a leaf translated as a
      // single term.
      return strings.Get(source) ?? new ShopTextRecipe(source, null, null, null);
    }
    private static ShopTextRecipe Sequence(string source, ShopTextRecipe[] parts) {
      var text = new StringBuilder();
      foreach (var part in parts) text.Append(part.Source);
      // The parts must rebuild the source exactly; for example "Iron " and "Sword" match "Iron
      // Sword". Text written to the builder outside these wrappers causes a mismatch, and nothing
      // is remembered.
      if (text.ToString() != source) return null;
      return new ShopTextRecipe(source, parts, null, null);
    }
    private static void Remember(string source, ShopTextRecipe recipe) {
      if (!string.IsNullOrEmpty(source) && recipe != null) strings.Set(source, recipe);
    }
    private static ShopTextRecipe FormatRecipe(string source, string format, object[] args) {
      var copied = new object[args.Length];
      for (var index = 0; index < args.Length; index++) {
        var value = args[index];
        if (value is string) copied[index] = Capture((string)value);
        else if (value == null || value.GetType().IsPrimitive || value is decimal) copied[index] = value;
        else return null;
      }
      return new ShopTextRecipe(source, null, format, copied);
    }
    private static void Add(StringBuilder builder, ShopTextRecipe node) {
      var trace = builders.Get(builder);
      // Builders not made by Create have no trace and are ignored.
      if (trace == null) return;
      if (node == null) trace.Invalid = true;
      else trace.Parts.Add(node);
    }

    internal static StringBuilder Create() {
      var subject = new StringBuilder();
      builders.Set(subject, new BuilderTrace());
      return subject;
    }
    internal static StringBuilder Append(StringBuilder builder, string value) {
      builder.Append(value);
      // The append runs first, so the caller's text is produced even if tracing throws.
      try { Add(builder, Capture(value)); } catch (Exception) { Invalidate(builder); }
      return builder;
    }
    internal static StringBuilder AppendChar(StringBuilder builder, char value) {
      builder.Append(value);
      try { Add(builder, Capture(value.ToString())); } catch (Exception) { Invalidate(builder); }
      return builder;
    }
    private static void Invalidate(StringBuilder builder) {
      var trace = builders.Get(builder);
      if (trace != null) trace.Invalid = true;
    }
    internal static StringBuilder AppendFormatOne(StringBuilder builder, string format, object arg) {
      return AppendFormatMany(builder, format, new object[] { arg });
    }
    internal static StringBuilder AppendFormatTwo(StringBuilder builder, string format, object a, object b) {
      return AppendFormatMany(builder, format, new object[] { a, b });
    }
    internal static StringBuilder AppendFormatMany(StringBuilder builder, string format, object[] args) {
      var start = builder.Length;
      builder.AppendFormat(format, args);
      // Only the text this call added becomes the recipe's source: if the builder held "Cost: " (6
      // chars), then "{0}g" with 5 adds "5g", and ToString(6, 2) returns "5g".
      try { Add(builder, FormatRecipe(builder.ToString(start, builder.Length - start), format, args)); }
      catch (Exception) { Invalidate(builder); }
      return builder;
    }
    internal static string Finish(StringBuilder builder) {
      var text = builder.ToString();
      RecordFinished(builder, text);
      return text;
    }
    internal static string ObjectString(object value) {
      var text = value.ToString();
      var subject = value as StringBuilder;
      // Only StringBuilder values have a trace to record.
      if (subject != null) RecordFinished(subject, text);
      return text;
    }

    private static void RecordFinished(StringBuilder builder, string source) {
      try {
        var trace = builders.Get(builder);
        if (trace != null && !trace.Invalid)
          Remember(source, Sequence(source, trace.Parts.ToArray()));
      } catch (Exception) {}
    }

    internal static string FormatOne(string format, object arg) {
      var source = string.Format(format, arg);
      try { Remember(source, FormatRecipe(source, format, new[] { arg })); }
      catch (Exception) {}
      return source;
    }
    internal static string ConcatTwo(string a, string b) { return Join(a + b, new object[] { a, b }); }
    internal static string ConcatThree(string a, string b, string c) { return Join(a + b + c, new object[] { a, b, c }); }
    internal static string ConcatObjects(object a, object b, object c) { return Join(string.Concat(a, b, c), new[] { a, b, c }); }
    internal static string ConcatArray(object[] args) { return Join(string.Concat(args), args); }
    private static string Join(string source, object[] args) {
      try {
        var parts = new ShopTextRecipe[args.Length];
        for (var index = 0; index < args.Length; index++) {
          var value = args[index];
          // String.Concat's object overload accepts any value and calls its
          // ToString().  Only strings and scalars get a recipe; other values
          // keep the copied text.
          if (value != null && !(value is string) && !value.GetType().IsPrimitive && !(value is decimal)) return source;
          // Converting with the current culture reproduces the text string.Concat produced, such
          // as "3.5" or "3,5", so Sequence's check passes. That letterless leaf then passes
          // through Term unchanged.
          parts[index] = Capture(value == null ? "" :
            Convert.ToString(value, CultureInfo.CurrentCulture));
        }
        Remember(source, Sequence(source, parts));
      } catch (Exception) {}
      return source;
    }
  }
}
