using System;
using System.Linq;
using System.Linq.Expressions;

namespace PrinterPreferenceCli
{
    /// <summary>
    /// Assigns a property or field chosen by a lambda such as x =&gt; x.Name, and skips the
    /// assignment when the value is null. Each call builds and compiles an expression tree, which
    /// is costly in loops.
    /// </summary>
    public static class SetMember
    {
        /// <summary>
        ///     Sets the value of the entity member if non null
        /// </summary>
        /// <typeparam name="T">The entity type</typeparam>
        /// <typeparam name="TProperty">The property type to set</typeparam>
        /// <param name="entity">The entity whose member value is to be set</param>
        /// <param name="propertyFunc">The expression to which entity's member to be set with the value</param>
        /// <param name="valueToSet">The value to be set if the entity's member value</param>
        public static void SetIfNotNull<T, TProperty>(
            this T entity,
            Expression<Func<T, TProperty>> propertyFunc,
            TProperty valueToSet)
        {
            // The null check applies only to reference types. A value-type default such as 0 is
            // still assigned.
            if (!(typeof(TProperty).IsValueType) && (valueToSet == null))
                return;

            entity.InternalSetIfNotNull(propertyFunc, valueToSet);
        }

        /// <summary>
        ///     Sets the value of an entity member only if the valueToSet is not null.
        /// </summary>
        /// <typeparam name="T">The entity type</typeparam>
        /// <typeparam name="TProperty">The property type to set</typeparam>
        /// <param name="entity">The entity whose value is to be set</param>
        /// <param name="propertyFunc">The expression in the form of "entity => entity.PropertyName"</param>
        /// <param name="valueToSet">The value to set (nullable)</param>
        public static void SetIfNotNull<T, TProperty>(
            this T entity,
            Expression<Func<T, TProperty>> propertyFunc,
            TProperty? valueToSet) where TProperty : struct
        {
            // A nullable value is written into a non-nullable member only when it has a value.
            // Otherwise the member stays unchanged.
            if (!valueToSet.HasValue)
                return;

            entity.InternalSetIfNotNull(propertyFunc, valueToSet.Value);
        }

        /// <summary>
        ///     Sets the value of an entity member only if the valueToSet is not null.
        /// </summary>
        /// <typeparam name="T">The entity type</typeparam>
        /// <typeparam name="TProperty">The property type to set</typeparam>
        /// <param name="entity">The entity whose value is to be set</param>
        /// <param name="propertyFunc">The expression in the form of "entity => entity.PropertyName"</param>
        /// <param name="valueToSet">The value to set (nullable)</param>
        public static void SetIfNotNull<T, TProperty>(
            this T entity,
            Expression<Func<T, TProperty?>> propertyFunc,
            TProperty? valueToSet) where TProperty : struct
        {
            // The member itself is nullable. The unwrapped value converts back to TProperty? so
            // its type matches the member.
            if (!valueToSet.HasValue)
                return;

            entity.InternalSetIfNotNull(propertyFunc, valueToSet.Value);
        }

        private static void InternalSetIfNotNull<T, TProperty>(
            this T entity,
            Expression<Func<T, TProperty>> propertyFunc,
            TProperty valueToSet)
        {
            MemberExpression? memberSelectorExpression;

            // A lambda whose result is converted to TProperty has a Convert node around the member
            // access. Unwrapping it finds the member. If the operand is not a member, nothing is
            // assigned.
            switch (propertyFunc.Body.NodeType)
            {
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                    if (((UnaryExpression) propertyFunc.Body).Operand is MemberExpression temp)
                    {
                        memberSelectorExpression = temp;
                    }
                    else
                    {
                        return;
                    }
                    break;
                default:
                    // A body that is not a member access gives null, which makes the Assign step
                    // below throw InvalidOperationException.
                    memberSelectorExpression = propertyFunc.Body as MemberExpression;
                    break;
            }

            var entityParameter = propertyFunc.Parameters.Single();
            var arg = Expression.Variable(typeof(TProperty), "model");

            // The member must be writable and accept a TProperty value, or Expression.Assign
            // throws.
            var setter = Expression
                .Lambda<Action<T, TProperty>>(
                    Expression.Assign(memberSelectorExpression ?? throw new InvalidOperationException(),
                        arg),
                    entityParameter,
                    arg);

            setter.Compile()(entity, valueToSet);
        }
    }
}
