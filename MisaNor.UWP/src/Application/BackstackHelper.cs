/*
 * Extension methods that inspect and prune a UWP navigation back stack in place, matching each
 * entry's SourcePageType against page types; empty or null type input returns early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Application;

public static class BackstackHelper
{
    public static bool ContainsTypes(this IList<PageStackEntry> backstack, IEnumerable<Type> types, bool everyType = false)
    {
        // Reuses an array directly, otherwise copies the sequence once so it can be scanned
        // repeatedly.
        var pTypes = types is Type[] ? (Type[])types : types?.ToArray();

        if (types == null || !pTypes.Any()) return false;

        var found = new List<Type>();
        foreach (var item in backstack)
            if (pTypes.Contains(item.SourcePageType))
                found.Add(item.SourcePageType);

        // With everyType false, one match suffices: types {A, B} and a stack holding only A gives
        // true.
        if (!everyType) return found.Any();

        var result = true;
        // Stops at the first listed type not found, so {A, B} with only A present gives false.
        for (var i = 0; result && i < pTypes.Length; i++)
            result = found.Contains(pTypes[i]);

        return result;
    }

    public static void RemoveViews(this IList<PageStackEntry> backstack, IEnumerable<Type> pages)
    {
        if (pages == null || !pages.Any()) return;

        var remove = backstack.Where(item => pages.Contains(item.SourcePageType)).ToList();
        if (remove == null) return;

        foreach (var item in remove)
        {
            // Repeats IndexOf until no equal entry remains.
            var index = backstack.IndexOf(item);
            while (index >= 0)
            {
                backstack.RemoveAt(index);
                index = backstack.IndexOf(item);
            }
        }
    }

    public static void RemoveLastViewOfType(this IList<PageStackEntry> backstack, Type page, bool hasToBeLast = false)
    {
        if (page == null) return;

        var remove = backstack.LastOrDefault(item => page == item.SourcePageType);
        if (remove == null) return;

        var index = backstack.IndexOf(remove);
        // With hasToBeLast set, the newest match is removed only when it is the stack's final
        // entry.
        var isLast = !hasToBeLast || index == backstack.Count - 1;

        if (isLast) backstack.RemoveAt(index);
    }
}
