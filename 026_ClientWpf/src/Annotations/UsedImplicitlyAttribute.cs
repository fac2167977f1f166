using System;

namespace Client.Wpf.Annotations
{
  [Flags]
  [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Default is 1 | 2 | 4 = 7. InstantiatedNoFixedConstructorSignature (8) is not part of it.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    /// <summary>Only entity marked with attribute considered used</summary>
    Access = 1,
    /// <summary>Indicates implicit assignment or call</summary>
    Assign = 2,
    /// <summary>
    /// Indicates implicit instantiation of a type with fixed constructor signature.
    /// That means any unused constructor parameters won't be reported as such.
    /// </summary>
    InstantiatedWithFixedConstructorSignature = 4,
    /// <summary>Indicates implicit instantiation of a type</summary>
    InstantiatedNoFixedConstructorSignature = 8
  }

  [Flags]
  [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
  public enum ImplicitUseTargetFlags
  {
    /// <summary>
    /// Default equals Itself (1). WithMembers is 1 | 2 = 3.
    /// </summary>
    Default = Itself,
    Itself = 1,
    /// <summary>Members of entity marked with attribute are considered used</summary>
    Members = 2,
    /// <summary> Entity marked with attribute and all its members considered used </summary>
    WithMembers = Itself | Members
  }
}
