/*
 * Keeps debug option values as strings keyed by an enum. Callers fill the dictionary through
 * Properties and read single entries back with GetProperty.
 */
namespace Alrinor.Scanning.Measurement
{
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  /// <summary>Class to manage DMS debug options</summary>
  [SuppressMessage("Microsoft.Naming", "CA1711:UseSuffix",
  Justification = "best property nane")]
  public class DebugManager
  {
    public enum DebugProperties
    {
      FieldOriSaveData,
      SaveIntCamRawImage 
    };

    /// <remarks/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public DebugManager()
    {
      // The setter is private, so this dictionary instance stays for the object's life, but its
      // entries can still be changed through Properties.
      Properties = new Dictionary<DebugProperties, string>();
    }

    /// <remarks/>
    public Dictionary<DebugProperties, string> Properties
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }

    /// <remarks/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetProperty(DebugProperties property)
    {
      string value;
      // TryGetValue is used so that a missing option returns null, where the dictionary indexer
      // would throw KeyNotFoundException.
      if (!Properties.TryGetValue(property, out value))
      {
        return null;
      }
      return value;
    }
  }
}
