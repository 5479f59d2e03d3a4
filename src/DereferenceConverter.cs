namespace Carbon.Core
{
  public class DereferenceConverter
  {
    public delegate bool GetElementDelegate(object elementOwner, string path, out object element);

    public delegate System.Type GetElementTypeDelegate(System.Type parentType, string path);

    public GetElementDelegate OnGetElement;
    public GetElementTypeDelegate OnGetElementType;

    private string mPath;

    /// <summary>
    /// Keeps the bracket text and returns the type of the element it names in the declaration type.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public System.Type GenerateDeclarationTypeFromPath(System.Type declarationType, string path)
    {
      mPath = path;
      return OnGetElementType(declarationType, path);
    }

    /// <summary>
    /// Reads the element named by the kept bracket text from its owner.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void ResolveWithInstance(object elementOwner, object[] args, out object element)
    {
      OnGetElement(elementOwner, mPath, out element);
    }
  }
}
