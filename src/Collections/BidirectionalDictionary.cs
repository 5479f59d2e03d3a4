using System.Collections;
using System.Collections.Generic;
using Carbon.Core.Pooling;

namespace Carbon.Core.Collections
{
  /// <summary>
  /// An IBiMap is a bi-directional dictionary of sorts. This interface only exposes
  /// pair querying as well as getting types in one-way fashion, i.e. forward and
  /// back dictionaries. The IEnumberableBiMap expands upon this as a fully bi-directional
  /// and discoverable associative structure.
  /// </summary>
  public interface IBiMap<TLeft, TRight>
  {
    TRight this[TLeft keyleft] { get; }

    TLeft this[TRight keyright] { get; }

    int Count { get; }

    void Add(TLeft keyleft, TRight keyright);

    void Remove(TLeft keyleft, TRight keyright);

    bool Contains(TLeft keyleft, TRight keyright);

    void Clear();

    TLeft GetLeft(TRight keyright);

    TRight GetRight(TLeft keyleft);

    bool ContainsLeft(TLeft keyleft);
    bool ContainsRight(TRight keyright);

    bool RemoveLeft(TLeft keyleft);
    bool RemoveRight(TRight keyright);

    bool TryGetLeft(TRight keyright, out TLeft keyleft);
    bool TryGetRight(TLeft keyleft, out TRight keyright);
  }

  /// <summary>
  /// An IBiMap is a bi-directional dictionary of sorts. This interface extends IBiMap
  /// by exposing TLeft and TRight keys as well as exposuring these datasets as
  /// IEnumerable datasets.
  /// </summary>
  public interface IEnumerableBiMap<TLeft, TRight> : IBiMap<TLeft, TRight>, IEnumerable<KeyValuePair<TLeft, TRight>>
  {
    IEnumerable<TLeft> KeysLeft { get; }
    IEnumerable<TRight> KeysRight { get; }
  }
}
