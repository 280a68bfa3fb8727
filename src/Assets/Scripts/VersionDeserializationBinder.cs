using System.Reflection;
using System.Runtime.Serialization;

public sealed class VersionDeserializationBinder : SerializationBinder
{
    public override System.Type BindToType(string assemblyName, string typeName)
    {
        if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
        {
            // The stored assembly name is ignored, so types resolve against the running assembly
            // whatever its version.
            assemblyName = Assembly.GetExecutingAssembly().FullName;
            // Yields null when typeName isn't found in that assembly.
            var typeToDeserialize = System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));

            // To use a type with a different structure, transform typeName and/or assemblyName to the desired type

            return typeToDeserialize;
        }

        return null;
    }
}
