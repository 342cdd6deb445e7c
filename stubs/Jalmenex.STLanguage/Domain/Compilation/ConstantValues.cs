// Stand-in for the ST language library: the values of constant expressions and the zero values of types.
using StParser.Expressions;
using StParser.Types;

namespace Jalmenex.STLanguage.Domain.Compilation;

/// <summary>Computes initial values in the language's value formats (BOOL bool, REAL float, UDINT/TIME/DT uint, arrays object[]).</summary>
public static class ConstantValues
{
    /// <summary>The type of names whose declared type is missing or unreadable.</summary>
    public static readonly StType UnknownType = new("?");

    /// <summary>The number of elements of an array: the product of its range lengths.</summary>
    public static int ElementCount(ArrayType arrayType) =>
        (int)Math.Min(int.MaxValue, arrayType.Ranges.Aggregate(1L, (count, range) => count * Math.Max(0, range.End - range.Start + 1)));

    /// <summary>The zero of a type; null for a function block type.</summary>
    public static object? Zero(StType type)
    {
        if (type == StType.Bool) return false;
        if (type == StType.Real) return 0f;
        if (type is ArrayType arrayType)
        {
            return Enumerable.Range(0, Math.Min(ElementCount(arrayType), MaxArrayElements)).Select(_ => Zero(arrayType.ElementType)).ToArray();
        }

        return type is FunctionBlockType ? null : 0u;
    }

    /// <summary>The most elements an array may have.</summary>
    public const int MaxArrayElements = 65536;

    public static object? DefaultValue(StType type, Expression? initialValue)
    {
        if (initialValue is not null && TryEvaluate(initialValue, type, out var value, out _))
        {
            return value;
        }

        return Zero(type);
    }

    /// <summary>
    /// The value of a constant expression (literals, -literal, parentheses, PI, [a, b] for arrays) converted to
    /// <paramref name="target"/>. An array value has every element; those not given are zero.
    /// </summary>
    public static bool TryEvaluate(Expression expression, StType target, out object? value, out string? error)
    {
        value = null;
        error = null;
        switch (expression)
        {
            case ParenthesizedExpression parenthesized:
                return TryEvaluate(parenthesized.Inner, target, out value, out error);
            case ArrayInitializerExpression initializer:
            {
                if (target is not ArrayType arrayType)
                {
                    error = $"A {target} takes one value, not a list";
                    return false;
                }

                var count = ElementCount(arrayType);
                if (initializer.Elements.Count > count)
                {
                    error = $"The array has {count} elements but {initializer.Elements.Count} values are given";
                    return false;
                }

                var elements = (object?[])Zero(arrayType)!;
                for (var i = 0; i < initializer.Elements.Count; i++)
                {
                    if (!TryEvaluate(initializer.Elements[i], arrayType.ElementType, out var element, out error))
                    {
                        return false;
                    }

                    elements[i] = element;
                }

                value = elements;
                return true;
            }
        }

        if (target is ArrayType)
        {
            error = "The initial value of an array is a list [value, value, ...]";
            return false;
        }

        if (!TryScalar(expression, out var raw, out var sourceType, out error))
        {
            return false;
        }

        return Convert(raw, sourceType, target, out value, out error);
    }

    private static bool TryScalar(Expression expression, out object? raw, out StType sourceType, out string? error)
    {
        raw = null;
        sourceType = UnknownType;
        error = null;
        switch (expression)
        {
            case LiteralExpression literal when literal.Value is not null:
                raw = literal.Value;
                sourceType = literal.Type;
                return true;
            case LiteralExpression:
                error = "The literal is not valid";
                return false;
            case ParenthesizedExpression parenthesized:
                return TryScalar(parenthesized.Inner, out raw, out sourceType, out error);
            case VariableExpression { Name: var name } when SystemConstants.Find(name) is SystemFloatConstant constant:
                raw = constant.Value;
                sourceType = StType.Real;
                return true;
            case UnaryExpression { Operator: UnaryOperator.Negate } negate:
                if (!TryScalar(negate.Operand, out raw, out sourceType, out error)) return false;
                switch (raw)
                {
                    case float real:
                        raw = -real;
                        return true;
                    case uint integer when sourceType == StType.AnyNumber:
                        raw = -(float)integer;
                        sourceType = StType.Real;
                        return true;
                }

                error = "Only a number can be negative";
                return false;
            default:
                error = "The initial value must be a constant";
                return false;
        }
    }

    private static bool Convert(object? raw, StType sourceType, StType target, out object? value, out string? error)
    {
        value = null;
        error = null;
        if (target == StType.Bool)
        {
            if (raw is bool) { value = raw; return true; }
            error = "A BOOL value is TRUE or FALSE";
            return false;
        }

        if (target == StType.Real)
        {
            if (raw is float) { value = raw; return true; }
            if (raw is uint integer && sourceType == StType.AnyNumber) { value = (float)integer; return true; }
            error = $"A REAL value is a number, not {Describe(sourceType)}";
            return false;
        }

        if (target == StType.Int || target == StType.AnyNumber || target == StType.Time || target == StType.DateTimeSince2000)
        {
            if (raw is uint && (sourceType == target || sourceType == StType.AnyNumber || sourceType == StType.Int))
            {
                value = raw;
                return true;
            }

            if (raw is float && sourceType == StType.Real && target != StType.Int)
            {
                error = $"A {target} value cannot be a REAL number";
                return false;
            }

            error = sourceType == StType.Real ? "A UDINT value is a whole number that is not negative"
                : $"A {target} value cannot be {Describe(sourceType)}";
            return false;
        }

        error = UnknownType == target ? null : $"A {target} has no value of its own";
        return false;
    }

    private static string Describe(StType type) =>
        type == StType.Bool ? "TRUE or FALSE" : type == StType.AnyNumber ? "a number" : $"a {type} value";
}
