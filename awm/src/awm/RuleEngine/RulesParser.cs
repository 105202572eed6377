using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using zalnetec.awm.RuleEngine.Interfaces;
using zalnetec.awm.RuleEngine.Helper;
using zalnetec.awm.RuleEngine.Enum;
using Zalnetec.Library.Data;

namespace zalnetec.awm.RuleEngine
{
    /// <summary>
    /// A static class which is able to parse a <see cref="IRuleCondition"/> into a <see cref="Func{T, TResult}"/>
    /// </summary>
    public static class RulesParser
    {
        /// <summary>
        /// Cache of created custom rule implementations, keyed by type name.
        /// </summary>
        public static Dictionary<string, object> CustomRulesCache { get; private set; }

        static RulesParser()
        {
            // The cache is a plain Dictionary and has no locking, so it assumes single-threaded
            // access.
            CustomRulesCache = new Dictionary<string, object>();
        }

        /// <summary>
        /// Compiles a enumerable of <see cref="IRuleCondition"/> objects into a Lambda Expression which returns a boolean value and accepts a value of Type T as parameter.<br>This is used for rules which used as Constraint, after that the collectionPoints gets (always) filtered.</br>
        /// </summary>
        /// <typeparam name="T">Type of the object to compare to.</typeparam>
        /// <param name="conditions">The conditions to build an expression from.</param>
        /// <returns>
        /// Provides a boolean value depending on whether or not the value given as parameter fulfills the conditions.
        /// </returns>
        public static Func<T, bool> CompileRules<T>(IEnumerable<IRuleCondition> conditions)
        {
            List<Expression> predicates = new List<Expression>();
            List<IRuleCondition> conditionList = conditions.ToList();

            ParameterExpression param = Expression.Parameter(typeof(T), "this");
            for (int i = 0; i < conditionList.Count; i++)
            {
                IRuleCondition condition = conditionList[i];
                // Conditions whose Conclusion is not And each form their own OR branch.
                if (condition.Conclusion != ConditionConclusion.And)
                {
                    predicates.Add(BuildExpression<T>(condition, param));
                    continue;
                }

                Expression expression = BuildExpression<T>(condition, param);
                IRuleCondition currentCondition = condition;

                // A run of And-chained conditions is folded into one AndAlso group. The condition
                // that ends the run, the first one not marked And, is included in the group.
                // Example: A(And), B(And), C(Or), D gives (A && B && C) || D.
                while (currentCondition.Conclusion == ConditionConclusion.And)
                {
                    i++;
                    // When the last condition is still marked And, the loop stops without reading
                    // past the end.
                    if (conditionList.Count - 1 < i) break;
                    currentCondition = conditionList[i];
                    Expression nextExpression = BuildExpression<T>(currentCondition, param);
                    expression = Expression.AndAlso(expression, nextExpression);
                }
                predicates.Add(expression);
            }

            // An empty condition list leaves predicates empty and throws here.
            Expression mainExpression = predicates[0];
            for (int i = 1; i < predicates.Count; i++)
            {
                mainExpression = Expression.OrElse(mainExpression, predicates[i]);
            }

            return Expression.Lambda<Func<T, bool>>(mainExpression, param).Compile();
        }

        /// <summary>
        /// Compiles a single <see cref="IRuleCondition"/> object into a Lambda Expression which returns a boolean value and accepts a value of Type T as parameter.<br>This is used for RuleConditions, e.g. order by is applied after the Constraints are applied.</br>
        /// </summary>
        /// <typeparam name="T">Type of the object to compare to.</typeparam>
        /// <param name="condition">The condition to build an expression from.</param>
        /// <returns>
        /// Provides a boolean value depending on whether or not the value given as parameter fulfills the condition.
        /// </returns>
        public static Func<T, bool> CompileRule<T>(IRuleCondition condition)
        {
            ParameterExpression param = Expression.Parameter(typeof(T));
            return Expression.Lambda<Func<T, bool>>(BuildExpression<T>(condition, param), param).Compile();
        }

        /// <summary>
        /// Returns the cached custom rule implementation for the given type name, creating and caching it on first use.
        /// </summary>
        /// <typeparam name="T">Type of the object the rule is applied to.</typeparam>
        /// <param name="typeName">The type name of the implementation.</param>
        /// <returns>The implementation, or null if the type cannot be found or does not implement the interface.</returns>
        public static IRuleImplementation<T> GetCustomRuleImplementation<T>(string typeName)
        {
            // Failed lookups are also cached, as null, so a type that does not match the interface
            // keeps returning null.
            if (CustomRulesCache.ContainsKey(typeName))
            {
                return CustomRulesCache[typeName] as IRuleImplementation<T>;
            }

            // Type.GetType only resolves names in the calling assembly or mscorlib unless an
            // assembly-qualified name is given.
            Type type = Type.GetType(typeName);
            if (type != null)
            {
                // The type needs a public parameterless constructor; the instance is shared by
                // every rule that uses the same name.
                IRuleImplementation<T> ruleImplementation = Activator.CreateInstance(type) as IRuleImplementation<T>;
                CustomRulesCache.Add(typeName, ruleImplementation);
                return ruleImplementation;
            }

            return null;
        }


        /// <summary>
        /// Parses a <see cref="IRuleCondition"/> into a Expression&lt;Func&lt;T, bool&gt;&gt;.
        /// </summary>
        /// <typeparam name="T">Type of the object to compare to.</typeparam>
        /// <param name="condition">The condition to build an expression from.</param>
        /// <param name="param">The type of the object to compare to.</param>
        /// <returns>
        /// Provides a boolean value depending on whether or not the value given as parameter fulfills the condition.
        /// </returns>
        private static Expression BuildExpression<T>(IRuleCondition condition, ParameterExpression param)
        {
            if (!string.IsNullOrWhiteSpace(condition.Implementation))
            {
                IRuleImplementation<T> customRuleImplementation = GetCustomRuleImplementation<T>(condition.Implementation);
                // If the implementation is missing or not an executor, the condition falls back to
                // being evaluated through FieldName.
                if (customRuleImplementation != null)
                {
                    if (customRuleImplementation.IsExecutor)
                    {
                        return GetMethodCallExpression<T>(customRuleImplementation, nameof(IRuleImplementation<T>.ExecuteRule), param, condition);
                    }
                }
            }

            MemberExpression memberExpression = null;
            string fieldName = condition.FieldName;
            string[] names;
            string name;
            do
            {
                // The path is split one segment at a time. For example,
                // "Bin.CollectionPoint.Latitude" becomes three nested property accesses on the
                // parameter.
                names = fieldName.Split(new char[] { '.' }, 2);
                name = names[0];
                fieldName = names.Length > 1 ? names[1] : null;
                memberExpression = Expression.Property((Expression)memberExpression ?? param, name);
            }
            while (!string.IsNullOrWhiteSpace(fieldName));
            Type propertyType = memberExpression.Type;

            // An operator that names an ExpressionType, such as "Equal" or "GreaterThan", becomes
            // a binary expression. Any other operator is treated as a method name. The comparison
            // operators of the rule editor (Operator enum) are named apart from ExpressionType.
            string binaryOperator = condition.Operator switch { "Greater" => "GreaterThan", "GreaterOrEquals" => "GreaterThanOrEqual", "Smaller" => "LessThan", "SmallerOrEquals" => "LessThanOrEqual", _ => condition.Operator };
            if (System.Enum.TryParse(binaryOperator, out ExpressionType expressionType))
            {
                Expression target = CreateExpressionFromTargetValue(condition, propertyType);
                return Expression.MakeBinary(expressionType, memberExpression, target);
            }

            bool isExtensionMethod = false;
            // Instance methods with exactly one parameter are tried first, for example
            // string.Contains(string).
            MethodInfo methodInfo = propertyType.GetMethods().FirstOrDefault(m => m.Name == condition.Operator && m.GetParameters().Length == 1);
            if (methodInfo == null)
            {
                // Static extension methods take the member itself as their first parameter, so
                // they need two parameters here.
                methodInfo = propertyType.GetExtensionMethods().FirstOrDefault(m => m.Name == condition.Operator && m.GetParameters().Length == 2);
                isExtensionMethod = true;
            }

            if (methodInfo == null)
            {
                throw new InvalidOperationException("condition.Operator");
            }

            // Index 0 is the argument only for instance methods. For extension methods it is the
            // extended type, so the argument is read from index 1 instead.
            Type targetType = methodInfo.GetParameters()[isExtensionMethod ? 1 : 0].ParameterType;
            Expression targetExpression = CreateExpressionFromTargetValue(condition, targetType);
            if (!isExtensionMethod)
            {
                return Expression.Call(memberExpression, methodInfo, targetExpression);
            }

            return Expression.Call(methodInfo, memberExpression, targetExpression);
        }

        private static Expression GetMethodCallExpression<T>(IRuleImplementation<T> rule, string method, ParameterExpression param, IRuleCondition ruleCondition)
        {
            ConstantExpression ruleExpression = Expression.Constant(rule);
            MethodInfo mi = rule.GetType().GetMethod(method);

            if (mi == null)
            {
                throw new ArgumentException(nameof(method));
            }

            // The condition is embedded as a constant, so the compiled delegate keeps reading the
            // live object each time it runs.
            ConstantExpression expCondition = Expression.Constant(ruleCondition);

            return Expression.Call(ruleExpression, mi, param, expCondition);
        }

        private static Expression CreateExpressionFromTargetValue(IRuleCondition condition, Type propertyType)
        {
            if (propertyType.IsEnum)
            {
                // Enum targets are parsed from their string form, since Convert.ChangeType cannot
                // produce enums.
                return Expression.Constant(System.Enum.Parse(propertyType, condition.TargetValue.ToString()));
            }

            // Convert.ChangeType throws on a null target when the target type is a value type, and
            // it only converts values that implement IConvertible.
            return Expression.Constant(Convert.ChangeType(condition.TargetValue, propertyType));
        }
    }
}
