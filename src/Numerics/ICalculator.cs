using System;

namespace Carbon.Core.Numerics
{
  /// <summary>
  /// Large, but necessary number ocalculator interface - instead of using the current large C api from the static calculator,
  /// we simply make these calls from an instantiated type with this interface. This makes the vulgar ToS, FromS naming convention
  /// unnecessary, but most importantly, allows us to inline expressions and generate least-case numeric calculator statements.
  ///
  /// The long term plan is to move the static calculator over to this interface. Float should also become a member of this interface,
  /// but currently, unit calculations are semantically different to float calculations, which usually do conversion.
  /// </summary>
  public interface ICalculator<TValue>
    where TValue : IEquatable<TValue>
  {
    TValue PI { get; }

    TValue Zero { get; }

    TValue One { get; }

    TValue MinValue { get; }

    TValue MaxValue { get; }

    TValue Add(TValue a, TValue b);

    TValue Subtract(TValue a, TValue b);

    TValue Multiply(TValue a, TValue b);

    TValue Divide(TValue a, TValue b);

    TValue Negate(TValue value);

    bool Equals(TValue a, TValue b);

    bool LessThan(TValue a, TValue b);

    bool GreaterThan(TValue a, TValue b);

    TValue LeftShift(TValue value, int bits);

    TValue RightShift(TValue value, int bits);

    TValue Increment(TValue value);

    TValue Decrement(TValue value);

    TValue Sin(TValue radians);

    TValue Asin(TValue radians);

    TValue Cos(TValue radians);

    TValue Acos(TValue radians);

    TValue Tan(TValue radians);

    TValue Atan2(TValue y, TValue x);

    TValue Pow(TValue value, TValue power);

    TValue Sqrt(TValue value);

    TValue FromInt(int value);

    int ToInt(TValue value);

    float ToFloat(TValue value);

    Q64.Real ToReal(TValue value);

    TValue Min(TValue a, TValue b);

    TValue Max(TValue a, TValue b);
  }
}
