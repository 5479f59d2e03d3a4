/*
 * Untyped collection access by object and index, with the element type exposed at runtime for
 * callers that work without generics.
 */
namespace Carbon.Core.Collections
{
  public interface IBBICollection
  {
    int Count { get; }
    System.Collections.IEnumerator GetEnumerator();
    void Clear();
    void AddObject(object o);
    object GetItemAtIndex(int i);
    void SetItemAtIndex(object o, int i);
    void RemoveItemAtIndex(int i);
    System.Type GetElementType();
  }
}
