/*
 * Turns a lambda such as x => x.Prop into the member name "Prop" so property names can be passed
 * without string literals. Both overloads hand the lambda body to GetMemberName, which walks it
 * recursively. Nested member access produces a dotted path, and a Convert node, which appears when
 * a value-type member is boxed to object, is unwrapped. Every other expression shape throws
 * ArgumentException.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System;
    using System.Linq.Expressions;

    internal static class PropertyName
    {
        public static string For<T>(Expression<Func<T, object>> expression)
        {
            var body = expression.Body;
            return GetMemberName(body);
        }

        public static string For(Expression<Func<object>> expression)
        {
            var body = expression.Body;
            return GetMemberName(body);
        }

        private static string GetMemberName(Expression expression)
        {
            if (ReferenceEquals(expression, null))
            {
                throw new ArgumentNullException("expression");
            }

            if (expression is MemberExpression)
            {
                var memberExpression = (MemberExpression) expression;

                // Each member access whose target is itself a member access adds a segment. For
                // example, f => f.Bar.Baz gives "Bar.Baz", and () => local.Prop on a captured
                // variable gives "local.Prop".
                if (memberExpression.Expression.NodeType == ExpressionType.MemberAccess)
                {
                    return GetMemberName(memberExpression.Expression) + "." + memberExpression.Member.Name;
                }

                return memberExpression.Member.Name;
            }

            if (expression is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression) expression;
                // Only Convert is unwrapped; any other unary node, such as a negation, is
                // rejected.
                if (unaryExpression.NodeType != ExpressionType.Convert)
                {
                    throw new ArgumentException(string.Format("Cannot interpret member from {0}", expression));
                }

                return GetMemberName(unaryExpression.Operand);
            }
            // Method calls, constants and parameters alone reach this point and throw.
            throw new ArgumentException(string.Format("Could not determine member from {0}", expression));
        }
    }
}
