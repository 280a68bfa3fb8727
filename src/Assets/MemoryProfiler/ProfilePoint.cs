/*
 * Holds one snapshot of the object graph as a map from each source object to the set of objects it
 * references, and writes it to a text file. ReferenceComparer keys both the map and each target
 * set on object identity, so distinct objects that compare equal stay separate. A source is either
 * an instance or, for static fields, the declaring Type.
 */
using System.IO;
using System.Text;
using System;
using System.Collections.Generic;
using UnityEngine;

class ReferenceComparer : IEqualityComparer<object>
{
    public static readonly ReferenceComparer Comparer =
        new ReferenceComparer();

    bool IEqualityComparer<object>.Equals(object x, object y)
    {
        return object.ReferenceEquals(x, y);
    }

    int IEqualityComparer<object>.GetHashCode(object obj)
    {
        // Uses the object's own hash, which is always equal for the same reference, so identity
        // lookups still land in the right bucket.
        return obj.GetHashCode();
    }
}

public class ProfilePoint
{
    Dictionary<object,HashSet<object>> relationships;

    internal ProfilePoint()
    {
        relationships = new Dictionary<object, HashSet<object>>(ReferenceComparer.Comparer);
    }

    /// <summary>
    /// Counts every AddRelationship call, including repeats of an edge already in the set; an array
    /// holding one object twice adds 2 here but one target.
    /// </summary>
    public int RelationshipCount { get; private set; }
    public int ObjectsVisited { get; internal set; }

    internal void AddRelationship(object source, object target)
    {
        HashSet<object> targets;

        if (relationships.ContainsKey(source))
            targets = relationships[source];

        else
        {
            targets = new HashSet<object>(ReferenceComparer.Comparer);
            relationships[source] = targets;
        }

        targets.Add(target);


        RelationshipCount++;
    }

    internal void PrintInformation(HashSet<Type> typesToDisplay)
    {
        // FileMode.Create replaces any earlier memoryReflection.txt in the working directory.
        StreamWriter fileWriter = new StreamWriter(File.Open("memoryReflection.txt",
            FileMode.Create));

        StringBuilder formatString = new StringBuilder();

        foreach (var relationshipPair in relationships)
        {
            var source = relationshipPair.Key;

            // A Type source marks static fields, so that Type is used instead of the runtime type
            // of the Type object.
            Type sourceType = (source as Type) ?? source.GetType();

            // A source is written only if at least one target's exact runtime type is in
            // typesToDisplay; the goto jumps past the continue in that case.
            foreach (var rel in relationshipPair.Value)
                if (typesToDisplay.Contains(rel.GetType()))
                    goto PROCESS_RELATIONSHIP;

            continue;

            PROCESS_RELATIONSHIP:

            formatString.Length = 0;

            UnityEngine.Object sourceUnityObject = source as UnityEngine.Object;

            if (sourceUnityObject != null)
            {
                if (sourceType == source)
                    formatString.AppendLine(string.Format("Static {0} | HashCode = {1}" +
                        " | UnityName = {2}" +
                        " | InstanceID = {3}", sourceType.FullName, source.GetHashCode(),
                        sourceUnityObject.name, sourceUnityObject.GetInstanceID()));

                else
                    formatString.AppendLine(string.Format("{0} | HashCode = {1}" +
                        " | UnityName = {2}" +
                        " | InstanceID = {3}", sourceType.FullName, source.GetHashCode(),
                        sourceUnityObject.name, sourceUnityObject.GetInstanceID()));
            }

            else
            {
                // True only for static-field sources, where the source is the Type itself.
                if (sourceType == source)
                    formatString.AppendLine(string.Format("Static {0} | HashCode = {1}",
                        sourceType.FullName, source.GetHashCode()));
                else
                    formatString.AppendLine(string.Format("{0} | HashCode = {1}",
                        sourceType.FullName, source.GetHashCode()));
            }

            HashSet<object> targets = relationshipPair.Value;

            foreach (var target in targets)
            {
                UnityEngine.Object targetUnityObject = target as UnityEngine.Object;

                // Unity objects also get their name and instance ID; other targets get only type
                // and hash code.
                if (targetUnityObject != null)
                    formatString.AppendLine(string.Format("-{0} | HashCode = {1}" +
                        " | UnityName = {2}" +
                        " | InstanceID = {3}", target.GetType().FullName, targetUnityObject.GetHashCode(),
                        targetUnityObject.name, targetUnityObject.GetInstanceID()));

                else
                    formatString.AppendLine(string.Format("-{0} | HashCode = {1}", target.GetType().FullName,
                        target.GetHashCode()));
            }

            fileWriter.Write(formatString.ToString());
            // Flushing after each source puts the output so far on disk.
            fileWriter.Flush();
        }

        fileWriter.Close();
    }

    internal void CreateGraphicRepresentation(HashSet<Type> typesToDisplay = null,
        HashSet<Type> typesToNotDisplay = null)
    {
    }

}
