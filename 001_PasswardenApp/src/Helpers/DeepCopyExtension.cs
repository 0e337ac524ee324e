/*
 * Copies the value of every public property and public field declared on T from one object to
 * another, using reflection on T rather than on the runtime type. Reference-typed values are
 * assigned as they are, so both objects then share the same instances.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;

namespace Passwarden.App.Helpers
{
  public static class DeepCopyExtension
  {
    public static void CopyAll<T>(T source, T target)
    {
      Type type = typeof(T);
      foreach (var sourceProperty in type.GetProperties())
      {
        var targetProperty = type.GetProperty(sourceProperty.Name);
        targetProperty.SetValue(target, sourceProperty.GetValue(source, null),null);
      }
      foreach (var sourceField in type.GetFields())
      {
        var targetField = type.GetField(sourceField.Name);
        targetField.SetValue(target, sourceField.GetValue(source));
      }
    }
  }
}
