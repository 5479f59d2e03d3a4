using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Algorithms
{
  /// <summary>
  /// Quickly get random elements from a collection where each element has a weight. Outcomes are "statistically desirable" in that
  /// the algorithms attempt to follow the series of average probabilities (sum of all weights / individual weight), while also preventing
  /// "getting some outcomes too soon" or "getting some outcomes too many times since the last occurrence."
  /// 
  /// Let's get semantic: imagine the an average case spinning 5, 20 and 75 point item wheel. When reaching the 20 or bigger item,
  /// it could lead to a succession of big items before knowing smaller weights to be possible ("... last card" syndrome).
  /// We'll limit that scenario by ensuring that only the highest weighted items can recur until removed from the pool.
  /// 
  /// This algorithm separates the data into 2 piles; a "live" pile and a "spent" pile; each value gets
  /// removed from the live pile and enqueued to the spent pile when accessed. This allows repeated selectons of the same values first
  /// followed by a return to weighted selection of random values.
  /// 
  /// Since we're in a fixed-point, discretized space, we can further guarantee that there will be no "same value in selection" if the max
  /// weight is below the maximum achieved for all other weights. This ensures that more statistically improbable events always occur
  /// and that their recurrence is preventable.
  /// 
  /// </summary>
  public sealed class WeightedRandomShuffle<T>
  {
    public void Init(Collection<System.Tuple<T, Real>> contents, int historyLength)
    {
      mHistoryLength = historyLength;
      for (int i = 0; i < contents.Count; ++i)
      {
        mElementsByHighestWeightOrder.Add(new Element(i, contents[i].Item2, contents[i].Item1));
      }

      mElementsByHighestWeightOrder.Sort(sComparer);

      mIndexHistory.Clear();
      mIndexHistory.Capacity = historyLength;
    }

    public void Reset()
    {
      mElementsByHighestWeightOrder.Clear();
      ResetHistory();
    }

    public T NextElement(Random random)
    {
      // Go down the list of weights to pick the first one that is
      // below the sum of all weights outside of the history window
      Real sumOfWeightsOutsideHistoryWindow = CalcSumOfWeightsOutsideHistoryWindow();
      Real weightedRandomSelection = random.Next(Real.One) * sumOfWeightsOutsideHistoryWindow;
      for (int i = 0; i < mElementsByHighestWeightOrder.Count; ++i)
      {
        Element element = mElementsByHighestWeightOrder[i];
        if (mIndexHistory.Contains(element.Index))
        {
          continue;
        }
        if (weightedRandomSelection <= element.Weight)
        {
          if (mHistoryLength > 0)
          {
            while (mIndexHistory.Count >= mHistoryLength)
            {
              mIndexHistory.RemoveAtFast(0);
            }
            mIndexHistory.Add(element.Index);
          }
          return element.Value;
        }

        weightedRandomSelection -= element.Weight;
      }

      return default(T);
    }

    private void ResetHistory()
    {
      mIndexHistory.Clear();
    }

    private Real CalcSumOfWeightsOutsideHistoryWindow()
    {
      Real sum = Real.Zero;
      // Walk through the indices from highest weight to lowest
      for (int i = 0; i < mElementsByHighestWeightOrder.Count; ++i)
      {
        // Cull indices that come after the history length
        bool elementInHistory = false;
        for (int j = 0; j < mIndexHistory.Count; ++j)
        {
          if (j >= mHistoryLength)
          {
            break;
          }
          if (mElementsByHighestWeightOrder[i].Index == mIndexHistory[j])
          {
            elementInHistory = true;
            break;
          }
        }

        if (!elementInHistory)
        {
          sum += mElementsByHighestWeightOrder[i].Weight;
        }
      }
      return sum;
    }

    private class OrderWeightsHighestToLowestComparer : IComparer<Element>
    {
      public int Compare(Element x, Element y) =>
        y.Weight.CompareTo(x.Weight);
    }
    private static readonly OrderWeightsHighestToLowestComparer sComparer = new OrderWeightsHighestToLowestComparer();

    public struct Element
    {
      public readonly int Index;
      public readonly Real Weight;
      public readonly T Value;

      public Element(int index, Real weight, T value)
      {
        Index = index;
        Weight = weight;
        Value = value;
      }
    }

    private Collection<Element> mElementsByHighestWeightOrder = new Collection<Element>();
    private Collection<int> mIndexHistory = new Collection<int>();
    private int mHistoryLength;
  }
}
