/*
 * Evaluates a function of one, two or three arguments to a single result value.
 */
namespace Carbon.Core.Map
{
  public interface IFunction<TDomain, TRange>
  {
    TRange Evaluate(TDomain x);
  }

  public interface IFunction<TDomain1, TDomain2, TRange>
  {
    TRange Evaluate(TDomain1 x, TDomain2 y);
  }

  public interface IFunction<TDomain1, TDomain2, TDomain3, TRange>
  {
    TRange Evaluate(TDomain1 x, TDomain2 y, TDomain3 z);
  }
}
