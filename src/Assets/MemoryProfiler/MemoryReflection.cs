/*
 * Builds a reference graph of live objects by reflection and stores each run as a ProfilePoint.
 * The constructor fixes the ignored types: the caller's list, plus every type in the Unity engine
 * assembly, minus a few renderer, collider, material and audio types. It also finds every
 * non-generic class or struct in the chosen assemblies that declares static fields.
 * SampleApplication queues all Unity objects, reads those static fields, then drains the queue
 * breadth-first, following array elements and instance fields up the base-type chain.
 * visitedObjects prevents revisits, and each edge found goes into the new ProfilePoint.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

public class MemoryReflection
{
    /// <summary>
    /// DeclaredOnly makes each GetFields call return only fields declared on that exact type, so
    /// inherited fields are reached by InspectInstanceFields walking BaseType itself.
    /// </summary>
    const BindingFlags InstanceFieldFlags = BindingFlags.NonPublic |
        BindingFlags.Instance |
        BindingFlags.Public |
        BindingFlags.DeclaredOnly;

    /// <summary>
    /// With DeclaredOnly, static fields are read only from the type that declares them, not from
    /// its subclasses.
    /// </summary>
    const BindingFlags StaticFieldFlags = BindingFlags.NonPublic |
        BindingFlags.Static |
        BindingFlags.Public |
        BindingFlags.DeclaredOnly;

    HashSet<Type> ignoreTypes;
    List<ProfilePoint> profilePoints;
    /// <summary>
    /// Breadth-first work list shared by the Inspect methods; an object may be queued more than
    /// once, and repeats are dropped when dequeued.
    /// </summary>
    Queue<object> objectsToVisit;
    /// <summary>
    /// Keyed on reference identity, so two distinct objects that Equals calls equal are both
    /// visited; cleared after every sample.
    /// </summary>
    HashSet<object> visitedObjects;
    /// <summary>
    /// Filled once in the constructor and reused by every SampleApplication call.
    /// </summary>
    HashSet<Type> staticObjectsToVisit;

    Assembly currentAssembly;
    ProfilePoint currentProfilePoint;

    public MemoryReflection(IEnumerable<Type> ignoreTypes = null,
        IEnumerable<Assembly> assembliesToSearch = null)
    {
        if (ignoreTypes != null)
            this.ignoreTypes = new HashSet<Type>(ignoreTypes);
        else
            this.ignoreTypes = new HashSet<Type>();
        
        objectsToVisit = new Queue<object>(2048);
        visitedObjects = new HashSet<object>(ReferenceComparer.Comparer);
        staticObjectsToVisit = new HashSet<Type>();
        profilePoints = new List<ProfilePoint>();

        // With no assembliesToSearch, only this class's own assembly is scanned for statics; this
        // assembly is also PrintInformation's default filter.
        currentAssembly = Assembly.GetAssembly(typeof(MemoryReflection));

        HashSet<Assembly> assembliesToProfiles;

        if (assembliesToSearch != null)
            assembliesToProfiles = new HashSet<Assembly>(assembliesToSearch);
        else
        {
            assembliesToProfiles = new HashSet<Assembly>();

            assembliesToProfiles.Add(currentAssembly);
        }

        // AddIgnoreTypes must run first because FindStaticObjects skips ignored types.
        AddIgnoreTypes();
        FindStaticObjects(assembliesToProfiles);
    }

    void AddIgnoreTypes()
    {
        ignoreTypes.Add(typeof(MemoryReflection));

        var unityAssembly = Assembly.GetAssembly(typeof(MonoBehaviour));

        // Ignoring the whole engine assembly means Unity components reached through fields are not
        // followed, except the types removed below.
        var unityTypes = unityAssembly.GetTypes();
        
        foreach (var type in unityTypes)
            ignoreTypes.Add(type);

        ignoreTypes.Remove(typeof(Material));
        
        //Remove some classes wich are interesting for what we want to track with graphic representation
        ignoreTypes.Remove(typeof(MeshRenderer));
        ignoreTypes.Remove(typeof(Renderer));
        ignoreTypes.Remove(typeof(MeshCollider));
        ignoreTypes.Remove(typeof(Material));
        ignoreTypes.Remove(typeof(AudioSource));
        
    }

    void FindStaticObjects(HashSet<Assembly> assembliesToSearch)
    {
        foreach (var assembly in assembliesToSearch)
        {
            var types = assembly.GetTypes();

            foreach (var type in types)
            {
                // Open generic types are skipped because their static fields cannot be read
                // without type arguments.
                if (ignoreTypes.Contains(type) || type.ContainsGenericParameters)
                    continue;

                // Interfaces, enums and primitives are dropped; only classes and user-style
                // structs qualify.
                if (!type.IsClass && !IsTypeStruct(type))
                    continue;

                var fields = type.GetFields(StaticFieldFlags);

                if (fields.Length > 0)
                    staticObjectsToVisit.Add(type);
            }
        }
    }
    
    public void SampleApplication()
    {
        //We first add all UnityEngine.Objects
        var objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
        
        foreach (var unityObject in objects)
        {
            // This is an exact runtime-type match, so a subclass of an ignored type is still
            // queued.
            if (ignoreTypes.Contains(unityObject.GetType()))
                continue;

            objectsToVisit.Enqueue(unityObject);
        }

        // Each call creates a new ProfilePoint, so samples accumulate in profilePoints.
        currentProfilePoint = new ProfilePoint();

        // Static fields are read before the queue is drained, so the objects they reference join
        // the same traversal.
        foreach (var staticObjectType in staticObjectsToVisit)
            InspectStaticFields(staticObjectType);

        //We iterate visiting objects
        while (objectsToVisit.Count > 0)
        {
            object curObject = objectsToVisit.Dequeue();
            // Add returns false for an object already seen, which makes duplicate queue entries
            // and reference cycles harmless.
            if (!visitedObjects.Add(curObject))
                continue;
            
            var curObjectType = curObject.GetType();

            if (curObjectType.IsArray)
                InspectArray(curObject as Array);
            else
                InspectInstanceFields(curObject, curObjectType);
        }

        // Counts distinct instances dequeued; Type objects used as static sources are not in
        // visitedObjects.
        currentProfilePoint.ObjectsVisited = visitedObjects.Count;
        profilePoints.Add(currentProfilePoint);
        
        // Clearing lets the next sample start fresh while staticObjectsToVisit and ignoreTypes are
        // kept.
        objectsToVisit.Clear();
        visitedObjects.Clear();

        Debug.Log("Sampling done! " + currentProfilePoint.RelationshipCount
            + " object relationships (" + currentProfilePoint.ObjectsVisited + " objects visited).");
    }

    bool IsTypeValidStruct(Type objectType)
    {
        return IsTypeStruct(objectType);
    }

    static internal bool IsTypeStruct(Type objectType)
    {
        // For example, a struct such as DateTime counts, while int (primitive) and any enum do
        // not.
        return objectType.IsValueType && (!objectType.IsEnum && !objectType.IsPrimitive);
    }

    void InspectArray(Array currentArray)
    {
        if (currentArray.LongLength == 0)
            return;

        foreach (var item in currentArray)
        {
            // Elements are checked one by one at runtime, so in an object[] a boxed int is skipped
            // while a class instance is followed.
            if (item == null || !ValidReference(item.GetType()))
                continue;

            if (!visitedObjects.Contains(item))
                objectsToVisit.Enqueue(item);

            // The edge is recorded even for an already visited item, so the graph keeps every
            // reference while each object is still inspected once.
            currentProfilePoint.AddRelationship(currentArray, item);
        }
    }

    void InspectInstanceFields(object currentObject, Type currentObjectType)
    {
        // The instance is passed with each base type so that type's declared fields are read from
        // the same object.
        var fields = currentObjectType.GetFields(InstanceFieldFlags);

        if (fields.Length > 0)
            InspectFields(fields, currentObject, currentObject);
        
        var baseObjectType = currentObjectType.BaseType;

        // The walk stops at the first ignored base or at System.Object, whose BaseType is null;
        // for a MonoBehaviour subclass it stops below MonoBehaviour.
        if (baseObjectType != null && !ignoreTypes.Contains(baseObjectType))
            InspectInstanceFields(currentObject, currentObjectType.BaseType);
    }
    void InspectStaticFields(Type currentObjectType)
    {
        var fields = currentObjectType.GetFields(StaticFieldFlags);

        if (fields.Length > 0)
            InspectFields(fields, null, currentObjectType);
    }

    void InspectFields(FieldInfo[] fields, object getValueObject, object relationshipSource)
    {
        foreach (var field in fields)
        {
            // The filter uses the declared field type, so a field typed object that holds an
            // ignored type's instance is still followed.
            if (!ValidReference(field.FieldType))
                continue;

            // A struct field's value comes back boxed, so each read gives a new box that is
            // visited as a separate object.
            var curFieldValue = field.GetValue(getValueObject);

            if (curFieldValue != null)
            {
                if (!visitedObjects.Contains(curFieldValue))
                    objectsToVisit.Enqueue(curFieldValue);
                
                currentProfilePoint.AddRelationship(relationshipSource,
                    curFieldValue);
            }
        }
    }

    bool ValidReference(Type referenceType)
    {
        if (ignoreTypes.Contains(referenceType))
            return false;

        // For example, an int field fails, a string field passes unless string is ignored, and
        // pointer types are always excluded.
        bool isValidObject = (referenceType.IsClass || referenceType.IsInterface
            || referenceType.IsArray || IsTypeValidStruct(referenceType))
            && !referenceType.IsPointer;

        return isValidObject;
    }

    public void PrintInformation(HashSet<Type> typesToDisplay = null)
    {
        // With no filter, only types from this class's assembly are shown.
        var searchTypes = typesToDisplay ?? new HashSet<Type>(currentAssembly.GetTypes());

        foreach (var profilePoint in profilePoints)
            profilePoint.PrintInformation(searchTypes);
    }

    public void CreateGraphicRepresentation(HashSet<Type> typesToDisplay = null,
        HashSet<Type> typesToNotDisplay = null)
    {
        //To create a graphic representation view we select the first profiling
        profilePoints[0].CreateGraphicRepresentation(typesToDisplay,
            typesToNotDisplay);
    }
}
