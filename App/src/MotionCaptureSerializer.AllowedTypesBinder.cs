using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

// The binder that the readers of the program's binary files put on their formatter: after the
// renames of the formatter's own binder it lets through only the types that such a file holds
// (arrays and generics of them, primitives and strings) and throws for any other type.
internal static partial class MotionCaptureSerializer
{
  public sealed class AllowedTypesBinder : SerializationBinder
  {
    private readonly SerializationBinder _renames;
    private readonly HashSet<Type> _allowedTypes;

    public AllowedTypesBinder(SerializationBinder renames, params Type[] allowedTypes)
    {
      _renames = renames;
      _allowedTypes = new HashSet<Type>(allowedTypes);
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
      Type type = (_renames == null ? null : _renames.BindToType(assemblyName, typeName))
        ?? Type.GetType(typeName + ", " + assemblyName)
        ?? Type.GetType(typeName + ", " + new AssemblyName(assemblyName).Name);
      if (type == null || !IsAllowed(type))
        throw new SerializationException("The file holds a type that it may not hold: " + typeName + ", " + assemblyName);
      return type;
    }

    private bool IsAllowed(Type type)
    {
      if (type.HasElementType)
        return IsAllowed(type.GetElementType());
      if (type.IsGenericType && !type.IsGenericTypeDefinition)
        return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
      return type.IsPrimitive || type == typeof(string) || _allowedTypes.Contains(type);
    }
  }
}
