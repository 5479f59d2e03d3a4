/*
 * Exposes the key and item types of a keyed collection at runtime.
 */
using System;

namespace Carbon.Core.Collections
{
  public interface IBBIKeyedCollection
  {
    Type GetKeyType();

    Type GetItemType();
  }
}
