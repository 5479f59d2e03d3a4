namespace Carbon.Core
{
  public class DereferenceConverter
  {
    public delegate bool GetElementDelegate(object elementOwner, string path, out object element);

    public delegate System.Type GetElementTypeDelegate(System.Type parentType, string path);

    public GetElementDelegate OnGetElement;
    public GetElementTypeDelegate OnGetElementType;
  }
}
