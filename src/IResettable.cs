// Moved verbatim from CoreInterfaces.cs, which waits for other areas, so that Checksum builds.
namespace Carbon.Core
{
  public interface IResettable
  {
    void Reset();
  }
}
